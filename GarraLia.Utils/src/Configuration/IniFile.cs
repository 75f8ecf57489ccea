using System;
using System.Collections.Generic;
using System.IO;

namespace GarraLia.Utils.Configuration
{
  /// <summary>
  /// Reads an INI file: "[Section]" lines, "key=value" lines, ';' and '#' comment lines.
  /// Unless caseSensitive, section and key names ignore case as Windows INI files do. Keys before
  /// the first section go into the section named "".
  /// </summary>
  public class IniFile
  {
    private readonly StringComparer _comparer;

    public IniFile(string path, bool caseSensitive)
    {
      _comparer = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
      Sections = new Dictionary<string, IDictionary<string, string>>(_comparer);

      IDictionary<string, string> section = null;
      foreach (var rawLine in File.ReadAllLines(path))
      {
        var line = rawLine.Trim();
        if (line.Length == 0 || line[0] == ';' || line[0] == '#')
          continue;

        if (line[0] == '[' && line[line.Length - 1] == ']')
        {
          section = GetOrAddSection(line.Substring(1, line.Length - 2).Trim());
          continue;
        }

        var equals = line.IndexOf('=');
        if (equals < 0)
          continue;
        if (section == null)
          section = GetOrAddSection(string.Empty);
        section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
      }
    }

    public IDictionary<string, IDictionary<string, string>> Sections { get; private set; }

    /// <summary>
    /// The value, or null when the section or the key is missing.
    /// </summary>
    public string this[string section, string key]
    {
      get
      {
        IDictionary<string, string> values;
        string value;
        if (Sections.TryGetValue(section, out values) && values.TryGetValue(key, out value))
          return value;
        return null;
      }
    }

    private IDictionary<string, string> GetOrAddSection(string name)
    {
      IDictionary<string, string> values;
      if (!Sections.TryGetValue(name, out values))
      {
        values = new Dictionary<string, string>(_comparer);
        Sections.Add(name, values);
      }
      return values;
    }
  }
}
