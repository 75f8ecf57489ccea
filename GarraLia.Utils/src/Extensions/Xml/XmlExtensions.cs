/*
 * Serializes an XML node to a string with character checking turned off.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace GarraLia.Utils.Extensions.Xml
{
  public static class XmlExtensions
  {
    public static string SafeToString(this XNode node)
    {
      using (var textWriter = new StringWriter())
      {
        // Lets characters that are invalid in XML be written rather than rejected.
        var settings = new XmlWriterSettings {CheckCharacters = false};
        // Disposing the XmlWriter before reading flushes its buffered output into the
        // StringWriter.
        using (var xmlTextWriter = XmlWriter.Create(textWriter, settings))
          node.WriteTo(xmlTextWriter);

        return textWriter.ToString();
      }
    }
  }
}
