/*
 * Writes an XML report that records a manual deletion from a named save set for a given user and
 * product. The constructor sets the language from the registry. GenerateReport uses that language
 * for the localized texts and to choose which XSL stylesheet the document links to.
 */
using System;
using System.Xml.Linq;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Utils;

namespace GarroTia.Business.SaveSetContent.Report
{
	public class ReportBuilder
	{
		private readonly string _userId;
		private readonly string _productName;

		public ReportBuilder(string productName, string userId)
		{
			_userId = userId;
			_productName = productName;
			LanguageHelper.SetLanguageFromRegistry();
		}

		public void GenerateReport(string saveSetName, IUserInfo userInfos, System.IO.TextWriter writer)
		{
			string language = LanguageHelper.Current.TwoLetterISOLanguageName;
			string version = SoftwareInfo.SoftwareVersion + "." + SoftwareInfo.SoftwareRevision;
			var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
			// One local timestamp is used as both start and stop time below, so the operation has
			// no span and its duration is written empty.
			string lastModified = FormatHelper.GetFormattedDateTime(TimeService.Now.ToLocalTime());

			// Links a per-language stylesheet: language en yields report_en.xsl, an href resolved
			// relative to the report's location.
			doc.Add(new XProcessingInstruction("xml-stylesheet",
				String.Format("type=\"text/xsl\" href=\"report_{0}.xsl\"", language)));

			// The tree holds a new GUID for each report, the caller's user id and save-set name,
			// and localized operation texts. No outcome is passed in, so the result stat and code
			// are always written as 0.
			doc.Add(
				new XElement("raltezo",
					new XElement("garrotia",
						new XElement("report",
							new XElement("language", new XAttribute("language", language)),
							new XElement("title", new XAttribute("title", _productName)),
							new XElement("version", new XAttribute("version", version)),
							new XElement("uuid", new XAttribute("uuid", Guid.NewGuid().ToString())),

							new XElement("head",
							             new XElement("user", new XAttribute("user", _userId)),
							             new XElement("task", new XAttribute("task", saveSetName))
								),

							new XElement("oper",
							             new XElement("type", new XAttribute("type", LocalizedStrings.Instance.delete_method)),
							             new XElement("method", new XAttribute("method", LocalizedStrings.Instance.method_manual)),
							             new XElement("time",
							                          new XAttribute("started", lastModified),
							                          new XAttribute("stopped", lastModified),
							                          new XAttribute("duration", String.Empty)
								),
							             new XElement("result",
							                          new XAttribute("result", LocalizedStrings.Instance.oper_deletion_Result),
							                          new XAttribute("stat", 0),
							                          new XAttribute("code", 0)
								)
								)
							))));

			// Saving leaves the caller's writer open.
			doc.Save(writer);
		}
	}
}
