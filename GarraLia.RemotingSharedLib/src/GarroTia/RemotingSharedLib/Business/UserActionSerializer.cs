/*
 * Records a user action by turning an arbitrary object into an XML "Action" element and passing
 * its text to IRemotingConfig.AddUserAction. Properties are walked by reflection: simple values
 * become attributes, arrays become a list element with one child per item, and any other object
 * becomes a nested element built the same way.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GarroTia.Localization;
using GarroTia.Utils.Extensions.Xml;

namespace GarroTia.RemotingSharedLib.Business
{
    public static class UserActionSerializer
    {       
        public static void AddUserAction(this IRemotingConfig remotingConfig, UserActionType actionType, object input)
        {
            // The date uses the "u" format, which writes UTC time with a trailing Z.
            XElement element = new XElement("Action", new XAttribute("Type", actionType.ToString()),
                                                      new XAttribute("Date", DateTime.UtcNow.ToString("u")));
            // Input attributes are added after Type and Date, so the input must not have a simple
            // property named Type or Date, which would be a duplicate attribute that XElement
            // rejects.
            SerializeProperties(input, element);

            remotingConfig.AddUserAction(element.SafeToString());
        }

        /// <summary>
        /// Non-primitive types that are still written as attributes; primitives and enums are
        /// caught separately in IsSimpleType.
        /// </summary>
        private static readonly Type[] WriteTypes = new[] { typeof(string), 
                                                            typeof(DateTime) , typeof(DateTime?),
                                                            typeof(TimeSpan), typeof(TimeSpan?),
                                                            typeof(Enum), 
                                                            typeof(decimal), typeof(Guid)};

        private static XElement ToXml(object input, string name)
        {
            XElement element = new XElement(XmlConvert.EncodeName(name));
            SerializeProperties(input, element);
            return element;
        }

        private static void SerializeProperties(object input, XElement root)
        {
            if (input != null)
            {
                // Only properties without index parameters are read, because indexers cannot be
                // read with a null index list.
                var childs = from prop in input.GetType().GetProperties()
                             where prop.GetIndexParameters().Length == 0
                             select new { prop, name = XmlConvert.EncodeName(prop.Name) } into c
                             select new { bd = c, val = c.prop.GetValue(input, null) } into c
                             select new
                             {
                                 // Null simple values are dropped, while a null complex value
                                 // still yields an empty element named after the property, because
                                 // ToXml adds nothing for null.
                                 bd = c,
                                 value = c.val != null && c.val.GetType().IsArray ?
                                         GetArrayElement(c.bd.prop, (Array)c.bd.prop.GetValue(input, null)) : 
                                         IsSimpleType(c.bd.prop.PropertyType) ? (c.val == null ? (XObject) null : new XAttribute(c.bd.name, FormatValue(c.val))) : 
                                         ToXml(c.val, c.bd.name)
                             } into c 
                             where c.value != null 
                             select c.value;
                             
                root.Add(childs);
            }
        }

        /// <summary>
        /// A DateTime uses the "u" pattern without time-zone conversion, a TimeSpan uses its
        /// default text such as "01:30:00", and anything else uses ToString, with null becoming an
        /// empty string.
        /// </summary>
        private static string FormatValue(object value)
        {
            return value is DateTime
                       ? ((DateTime) value).ToString("u")
                       : value is TimeSpan?
                             // ReSharper disable RedundantCast
                            (((TimeSpan?) value).Value).ToString()
                             // ReSharper restore RedundantCast
                            : (value != null ? value.ToString() : null) ?? string.Empty;
        }

        private static XElement GetArrayElement(System.Reflection.PropertyInfo info, Array input)
        {
            // A null or empty array produces no element, and the caller filters it out.
            if (input == null || input.GetLength(0) == 0)
                return null;

            string childName = XmlConvert.EncodeName(info.Name);
            
            // Example: a property Tags holding two strings becomes a TagsList element with two
            // TagsChild elements; complex items become elements named Tags.
            XElement root = new XElement(childName + "List");
            for (int i = 0, length = input.GetLength(0); i < length; ++i)
            {
                object value = input.GetValue(i);
                
                // A null item is left out.
                if (value == null)
                    continue;
                // Simple items become element text through XElement's own conversion rather than
                // FormatValue, so their text can differ from the same value written as an
                // attribute.
                XElement child = IsSimpleType(value.GetType()) ?
                                    new XElement(childName + "Child", value) : 
                                    ToXml(value, childName);

                root.Add(child);
            }
            return root;
        }

        private static bool IsSimpleType(Type type)
        {
            // Nullable wrappers are unwrapped first, so int? and DateTime? count as simple, just
            // like int and DateTime.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || WriteTypes.Contains(type) || type.IsEnum;
        }
    }

}
