/*
 * Records a user action as an XML string on an IRemotingConfig. AddUserAction builds an Action
 * element stamped with the action type and current UTC time, then reflects over the input object's
 * public non-indexed properties. Simple values become attributes, arrays become a wrapper element
 * with one child per item, and other objects recurse through ToXml into nested elements. The
 * finished element is turned into a string and passed to the config's own AddUserAction.
 */
using System.Xml;
using GarroTia.RemotingSharedLib;
using GarroTia.Utils.Extensions.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GarroTia.Utils;

namespace GarroTia.ViewModel.Common
{
    public static class UserActionSerializer
    {
        /// <summary>
        /// Extra types treated as simple besides primitives; enum types are caught by IsEnum in
        /// IsSimpleType, since Contains only matches typeof(Enum) itself.
        /// </summary>
        private static readonly Type[] WriteTypes =
        {
            typeof (string),
            typeof (DateTime), typeof (DateTime?),
            typeof (TimeSpan), typeof (TimeSpan?),
            typeof (Enum), typeof (decimal), typeof (Guid)
        };

        /// <summary>
        /// The u format gives a sortable UTC timestamp ending in Z.
        /// </summary>
        public static void AddUserAction(this IRemotingConfig remotingConfig, UserActionType actionType, object input)
        {
            var rootElement = new XElement("Action",
                                           new XAttribute("Type", actionType.ToString()),
                                           new XAttribute("Date", DateTime.UtcNow.ToString("u"))
                );
            // A null input adds nothing, leaving only the Type and Date attributes.
            SerializeProperties(input, rootElement);

            // A string argument resolves to the interface's own AddUserAction, not back to this
            // extension, because instance members take precedence over extension methods.
            remotingConfig.AddUserAction(rootElement.SafeToString());
        }

        private static XElement ToXml(object input, string name)
        {
            // EncodeName escapes any characters that are invalid in XML names.
            var rootTag = XmlConvert.EncodeName(name);
            var root = new XElement(rootTag);
            SerializeProperties(input, root);

            return root;
        }

        private static void SerializeProperties(object input, XElement root)
        {
            if (input != null)
            {
                var type = input.GetType();
                // Indexers are skipped because GetValue with null index arguments cannot read
                // them.
                var properties = type.GetProperties().Where(p => p.GetIndexParameters().Length == 0);

                var query1 = from prop in properties
                             select new {prop, name = XmlConvert.EncodeName(prop.Name)};

                var query2 = from item in query1
                             select new {item, val = item.prop.GetValue(input, null)};

                // Order of tests: a non-null array goes to GetArrayElement. Otherwise a non-simple
                // declared type recurses through ToXml, even when the value is null, which yields
                // an empty element. Otherwise a null simple value is dropped and a non-null one
                // becomes an attribute.
                var query3 = from item in query2
                             let element = (item.val != null && item.val.GetType().IsArray)
                                               ? GetArrayElement(item.item.prop, (Array) item.item.prop.GetValue(input, null))
                                               : (!IsSimpleType(item.item.prop.PropertyType)
                                                      ? (XObject) ToXml(item.val, item.item.name)
                                                      : (item.val == null
                                                             ? null
                                                             : new XAttribute(item.item.name, FormatValue(item.val))))
                             select new {item, value = element};

                // Nulls, from dropped simple values or empty arrays, are removed before adding to
                // root.
                var query4 = from item in query3
                             where item.value != null
                             select item.value;

                root.Add(query4);
            }
        }

        private static string FormatValue(object value)
        {
            // A nullable DateTime with a value boxes to DateTime, so it takes this path too.
            if (value is DateTime)
            {
                return ((DateTime) value).ToString("u");
            }

            // A boxed TimeSpan matches this test; ToString gives the constant format, e.g. 90
            // minutes becomes 01:30:00.
            if (value is TimeSpan?)
            {
                var ts = value as TimeSpan?;
                return ts.Value.ToString();
            }

            // Other values, including enums and Guid, use their own ToString.
            return value == null ? string.Empty : value.ToString();
        }

        private static XElement GetArrayElement(PropertyInfo info, Array input)
        {
            // Null or empty arrays return null, so no empty list element is written.
            if (input == null || input.GetLength(0) == 0)
            {
                return null;
            }

            var name = XmlConvert.EncodeName(info.Name);
            // For a property Tags, the wrapper is TagsList; simple items become TagsChild elements
            // and complex items become elements named Tags.
            var root = new XElement(name + "List");

            var length = input.GetLength(0);
            for (var i = 0; i < length; i++)
            {
                var value = input.GetValue(i);
                // Null items are skipped rather than written as empty children.
                if (value == null)
                {
                    continue;
                }
                root.Add(IsSimpleType(value.GetType()) ? new XElement(name + "Child", value) : ToXml(value, name));
            }

            return root;
        }

        private static bool IsSimpleType(Type type)
        {
            // Unwrapping Nullable lets int? or DateTime? count as simple, like their underlying
            // types.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || WriteTypes.Contains(type) || type.IsEnum;
        }
    }
}
