using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace GarraLia.RemotingSharedLib.Business
{
	/// <summary>
	/// 	Extensions méthodes for Enum, Value shouldn't be attached to the method
	/// </summary>
	public static class EnumEx
	{
		/// <summary>
		///     Provide description as string to enum pass is just processed
		///     e.g.
		///     var type =0x10;
		///     type.ToEnumDescription();
		///     return "Data"
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="en"></param>
		/// <returns></returns>
		public static string ToEnumDescription<T>(this T en)
		{
			// Looks up the member by its name, so a value with no named member (a combined flag or
			// an out-of-range number) finds nothing and falls back to ToString.
			var memInfo = en.GetType().GetMember(en.ToString());

			if (memInfo.Length > 0)
			{
				var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

				if (attrs.Length > 0)
				{
					return ((DescriptionAttribute)attrs[0]).Description;
				}
			}

			// Without a Description attribute the plain enum name or number is returned, never
			// null.
			return en.ToString();
		}

		public static string ToEnumString<T>(this T type)
		{
			var enumType = typeof(T);
			var name = Enum.GetName(enumType, type);
			// Throws when the value has no named member (GetName gives null) or when the member
			// lacks exactly one EnumMember attribute.
			var enumMemberAttribute = ((EnumMemberAttribute[])enumType.GetField(name).GetCustomAttributes(typeof(EnumMemberAttribute), true)).Single();

			return enumMemberAttribute.Value;
		}

		public static T ToEnum<T>(this string str)
		{
			var enumType = typeof(T);
			foreach (var name in Enum.GetNames(enumType))
			{
				var enumMemberAttribute = ((EnumMemberAttribute[])enumType.GetField(name).GetCustomAttributes(typeof(EnumMemberAttribute), true)).Single();
				// Matching is exact and case-sensitive; every member must carry one EnumMember
				// attribute or Single throws.
				if (enumMemberAttribute.Value == str) return (T)Enum.Parse(enumType, name);
			}

			// An unmatched string gives the enum's default, usually its zero value, rather than an
			// error.
			return default(T);
		}
	}
}
