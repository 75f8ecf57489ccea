using System;
using System.Collections.Generic;
using System.Linq;

namespace GarraLia.Utils
{
  /// <summary>
  /// A UriBuilder whose query is kept as name/value pairs. The pairs start from the query of the
  /// given address; Uri writes them back, escaped, in the order they were added.
  /// </summary>
  public class UriBuilderEx : UriBuilder
  {
    public UriBuilderEx(string uri)
      : base(uri)
    {
      QueryParameters = new Dictionary<string, string>();
      foreach (var pair in Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
      {
        var equals = pair.IndexOf('=');
        var name = equals < 0 ? pair : pair.Substring(0, equals);
        var value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
        QueryParameters[Uri.UnescapeDataString(name)] = Uri.UnescapeDataString(value);
      }
    }

    public IDictionary<string, string> QueryParameters { get; private set; }

    public new Uri Uri
    {
      get
      {
        Query = string.Join("&", QueryParameters.Select(p =>
          Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
        return base.Uri;
      }
    }
  }
}
