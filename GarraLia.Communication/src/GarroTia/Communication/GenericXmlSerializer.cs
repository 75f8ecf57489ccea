/*
 * Writes the current object as indented UTF-8 XML text under a root element name chosen by the
 * caller, with no namespace declarations.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace GarroTia.Communication
{
    /// <summary>
    /// Serialises any object, which is rooted by single xml element
    /// </summary>
    public class GenericXmlSerializer<T>
    {
        public string SerialiseObject(string root)
        {
            // The given root name overrides T's own root name, and serialization needs this object
            // to be an instance of T.
            XmlSerializer ser = new XmlSerializer(typeof(T), new XmlRootAttribute(root));

            using (MemoryStream memStm = new MemoryStream())
            {
                var settings = new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 };
                using (XmlWriter xmlWriter = XmlWriter.Create(memStm, settings))
                {
                    var ns = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace keeps xsi and xsd
                    // declarations off the root.
                    ns.Add(string.Empty, string.Empty);
                    ser.Serialize(xmlWriter, this, ns);
                    return settings.Encoding.GetString(memStm.ToArray());
                }
            }
        }
    }
}
