/*
 * Records a user action by turning an object into XML and passing it to the remoting client as one
 * string. AddUserAction builds an Action root with Type and UTC Date attributes.
 * SerializeProperties then walks the input's public properties: simple values become attributes,
 * arrays go through GetArrayElement, and other objects become child elements through ToXml, which
 * recurses back into SerializeProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using GarraLia.Utils.Extensions.Xml;

namespace GarraLia.RemotingSharedLib.Business
{
	public static class UserActionSerializer
	{
		#region Fields

		/// <summary>
		/// Leaf types besides primitives and enums; IsSimpleType writes these as attribute text
		/// instead of nested elements.
		/// </summary>
		private static readonly Type[] WriteTypes =
			{
				typeof (String),
				typeof (DateTime),
				typeof (TimeSpan),
				typeof (Enum),
				typeof (Decimal),
				typeof (Guid)
			};

		#endregion

		#region Methods

		public static void AddUserAction(this IRemotingClient remotingClient, UserActionType actionType, object input)
		{
			// The date uses UTC time in the "u" format, which appends Z.
			var rootNode = new XElement("Action", new XAttribute("Type", actionType.ToString()),
				new XAttribute("Date", DateTime.UtcNow.ToString("u")));

			SerializeProperties(input, rootNode);

			remotingClient.AddUserAction(rootNode.SafeToString());
		}

		private static XElement ToXml(object input, string name)
		{
			var rootNode = new XElement(XmlConvert.EncodeName(name));
			SerializeProperties(input, rootNode);

			return rootNode;
		}

		private static void SerializeProperties(object input, XElement root)
		{
			if (input == null)
			{
				return;
			}

			// Indexed properties are skipped. A null simple value yields nothing and is filtered
			// out, while a null non-simple value still yields an empty element from ToXml.
			IEnumerable<XObject> properties = (from prop in input.GetType().GetProperties()
				where prop.GetIndexParameters().Length == 0
				let propName = XmlConvert.EncodeName(prop.Name)
				select new
					   {
						   prop,
						   propName,
						   value = prop.GetValue(input, null)
					   }
				into entry
				let node = entry.value != null && entry.value.GetType().IsArray
					? GetArrayElement(entry.prop, (Array)entry.prop.GetValue(input, null))
					: !IsSimpleType(entry.prop.PropertyType)
					? ToXml(entry.value, entry.propName)
					: entry.value == null
					? null
					: (XObject)new XAttribute(entry.propName, FormatValue(entry.value))
				select new
					   {
						   entry,
						   value = node
					   }
				into result
				where result.value != null
				select result.value);

			root.Add(properties);
		}

		private static string FormatValue(object value)
		{
			if (value is DateTime)
			{
				return ((DateTime)value).ToString("u");
			}

			// A boxed TimeSpan matches this test and is written in its default form, e.g.
			// 01:30:00.
			if (value is TimeSpan?)
			{
				return ((TimeSpan?)value).Value.ToString();
			}

			return (value != null ? (value.ToString()) : null) ?? String.Empty;
		}

		private static XElement GetArrayElement(PropertyInfo info, Array input)
		{
			// Returning null lets SerializeProperties drop empty arrays; only the first dimension
			// is read.
			if (input == null || input.GetLength(0) == 0)
			{
				return null;
			}

			// For a property "Tags" this gives <TagsList> holding <TagsChild> items. Null array
			// items are left out.
			string childName = XmlConvert.EncodeName(info.Name);
			var output = new XElement(childName + "List");

			int length = input.GetLength(0);
			for (int i = 0; i < length; i++)
			{
				object record = input.GetValue(i);
				if (record == null)
				{
					continue;
				}
				// Non-simple items become elements named after the property itself, filled by
				// ToXml.
				XElement item = IsSimpleType(record.GetType()) ? new XElement(childName + "Child", record) : ToXml(record, childName);
				output.Add(item);
			}

			return output;
		}

		private static bool IsSimpleType(Type type)
		{
			// Unwrapping Nullable lets int? or DateTime? count as simple, just like int or
			// DateTime.
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || WriteTypes.Contains(type) || type.IsEnum;
		}

		#endregion
	}
}
