using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace GarraLia.Utils.Extensions.Core
{
  public static class StringExtensions
  {
    private static readonly char[] DirectorySeparators = { '\\', '/' };

    private static readonly Regex EmailRegex =
      new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Paths compare like the file system of the running OS: ignoring case on Windows, exactly
    /// elsewhere.
    /// </summary>
    public static StringComparison OsPathStringComparison
    {
      get { return IsWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal; }
    }

    public static StringComparer OsPathStringComparer
    {
      get { return IsWindows ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal; }
    }

    private static bool IsWindows
    {
      get { return Path.DirectorySeparatorChar == '\\'; }
    }

    public static bool IsNullOrEmpty(this string value)
    {
      return string.IsNullOrEmpty(value);
    }

    public static bool IsNullOrWhiteSpace(this string value)
    {
      return string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// The items joined with the separator between them.
    /// </summary>
    public static string Join(this IEnumerable<string> values, string separator)
    {
      return string.Join(separator, values);
    }

    public static bool Contains(this string value, string substring, StringComparison comparisonType)
    {
      return value.IndexOf(substring, comparisonType) >= 0;
    }

    /// <summary>
    /// Adds the directory separator the path already uses ('\' or '/', else the OS one) unless
    /// the path ends with one; null and empty stay as they are.
    /// </summary>
    public static string NormalizePath(this string path)
    {
      if (string.IsNullOrEmpty(path) || DirectorySeparators.Contains(path[path.Length - 1]))
        return path;

      var lastSeparator = path.LastIndexOfAny(DirectorySeparators);
      return path + (lastSeparator >= 0 ? path[lastSeparator] : Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Trailing separators are ignored, so "C:\Data" equals "C:\Data\"; two nulls are equal.
    /// </summary>
    public static bool PathEquals(this string path, string other)
    {
      if (path == null || other == null)
        return path == other;
      return string.Equals(TrimEndSeparators(path), TrimEndSeparators(other), OsPathStringComparison);
    }

    /// <summary>
    /// A plain prefix test; callers that want a whole-folder match normalize the prefix first.
    /// </summary>
    public static bool PathStartsWith(this string path, string prefix)
    {
      return path != null && prefix != null && path.StartsWith(prefix, OsPathStringComparison);
    }

    public static bool PathEndsWith(this string path, string suffix)
    {
      return path != null && suffix != null && path.EndsWith(suffix, OsPathStringComparison);
    }

    public static bool PathContains(this string path, string value)
    {
      return path != null && value != null && path.IndexOf(value, OsPathStringComparison) >= 0;
    }

    public static int PathCompare(string path, string other)
    {
      return string.Compare(path, other, OsPathStringComparison);
    }

    /// <summary>
    /// The parent folder with its trailing separator, e.g. "C:\Data\" for "C:\Data\File.txt" or
    /// "C:\Data\Sub\"; null when the path has no parent.
    /// </summary>
    public static string GetParentDirectory(this string path)
    {
      if (path == null)
        return null;
      var trimmed = TrimEndSeparators(path);
      var lastSeparator = trimmed.LastIndexOfAny(DirectorySeparators);
      return lastSeparator < 0 ? null : trimmed.Substring(0, lastSeparator + 1);
    }

    /// <summary>
    /// The last name of a folder path, trailing separator ignored: "Sub" for "C:\Data\Sub\",
    /// "C:" for "C:\".
    /// </summary>
    public static string GetDirectoryName(this string path)
    {
      if (path == null)
        return null;
      var trimmed = TrimEndSeparators(path);
      return trimmed.Substring(trimmed.LastIndexOfAny(DirectorySeparators) + 1);
    }

    /// <summary>
    /// The content file that goes with a header file of a local store: "header_5" gives
    /// "content_5", "header_5.tmp" gives "content_5.tmp"; only the file name is changed.
    /// </summary>
    public static string GetContentFileName(this string headerFile)
    {
      var nameStart = headerFile.LastIndexOfAny(DirectorySeparators) + 1;
      return headerFile.Substring(0, nameStart) + headerFile.Substring(nameStart).Replace("header_", "content_");
    }

    /// <summary>
    /// The parts between separators ('\' and '/'), empty parts dropped.
    /// </summary>
    public static string[] SplitDirectorySeparatorChar(this string path)
    {
      return path.Split(DirectorySeparators, StringSplitOptions.RemoveEmptyEntries);
    }

    public static string EnsureEndsWith(this string value, string suffix)
    {
      if (value == null || value.EndsWith(suffix, StringComparison.Ordinal))
        return value;
      return value + suffix;
    }

    public static string EnsureEndsWith(this string value, char suffix)
    {
      if (value == null || (value.Length > 0 && value[value.Length - 1] == suffix))
        return value;
      return value + suffix;
    }

    /// <summary>
    /// Whole-string match where '*' stands for any run of characters and '?' for one character.
    /// </summary>
    public static bool MatchesWildcard(this string value, string pattern, bool ignoreCase = false)
    {
      var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
      return Regex.IsMatch(value, regex, RegexOptions.Singleline | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
    }

    /// <summary>
    /// Regular expression search: the pattern matches when it is found anywhere in the value
    /// unless it anchors itself.
    /// </summary>
    public static bool MatchesRegEx(this string value, string pattern, bool ignoreCase = false)
    {
      return Regex.IsMatch(value, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
    }

    public static string Capitalize(this string value)
    {
      if (string.IsNullOrEmpty(value))
        return value;
      return char.ToUpper(value[0]) + value.Substring(1);
    }

    public static bool IsValidEmailAdress(this string value)
    {
      return !string.IsNullOrEmpty(value) && EmailRegex.IsMatch(value);
    }

    public static string Truncate(this string value, int maxLength)
    {
      return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }

    /// <summary>
    /// Cuts the value into parts of the given length; the last part may be shorter.
    /// </summary>
    public static IEnumerable<string> SplitEvery(this string value, int length)
    {
      for (var i = 0; i < value.Length; i += length)
        yield return value.Substring(i, Math.Min(length, value.Length - i));
    }

    /// <summary>
    /// SHA-1 of the UTF-8 bytes, as hex (see ToHex).
    /// </summary>
    public static string ToSha1(this string value)
    {
      using (var sha1 = SHA1.Create())
        return sha1.ComputeHash(Encoding.UTF8.GetBytes(value)).ToHex();
    }

    /// <summary>
    /// Reads two hex digits (either case) per byte.
    /// </summary>
    public static byte[] FromHex(this string hex)
    {
      if (hex.Length % 2 != 0)
        throw new ArgumentException("Hex string has an odd length", nameof(hex));
      var bytes = new byte[hex.Length / 2];
      for (var i = 0; i < bytes.Length; i++)
        bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
      return bytes;
    }

    private static string TrimEndSeparators(string path)
    {
      return path.TrimEnd(DirectorySeparators);
    }
  }
}
