/*
 * Marks a property with an exportable flag that code reading the attribute can query; the flag can
 * only be set when the attribute is constructed.
 */
using System;
using System.Xml.Serialization;

namespace GarraLia.RemotingSharedLib.Business
{
	/// <summary>
	///     Attribute Exportable for properties serialization
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ExportableAttribute : Attribute
	{
		/// <summary>
		/// A bare [Exportable] means true.
		/// </summary>
		public ExportableAttribute()
		{
			Exportable = true;
		}

		public ExportableAttribute(bool exportable)
		{
			Exportable = exportable;
		}

		[XmlIgnore]
		public bool Exportable { get; private set; }
	}
}
