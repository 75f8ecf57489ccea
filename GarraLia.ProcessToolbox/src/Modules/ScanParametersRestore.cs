using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ProcessToolbox.Modules
{
	/// <summary>
	/// Holds the parameters that decide which saved items a restore scans and where they are
	/// written.
	/// </summary>
	public class ScanParametersRestore
	{
		/// <summary>
		/// Is this a studio restore selection
		/// </summary>
		public bool IsRestoreSelection { get; set; }
		/// <summary>
		/// List of accetable items
		/// </summary>
		public IList<ISelectionItem> Selection { get; set; }
		/// <summary>
		/// Path where to restore item
		/// </summary>
		public string RestorePath { get; set; }
		/// <summary>
		/// List of ids to restore
		/// </summary>
		public IList<long> ItemIds { get; set; }
		/// <summary>
		/// Is there a filter for each selection item
		/// </summary>
		public IList<ISelectionFilter> Filters { get; set; }
		/// <summary>
		/// Selection list for Studio restore
		/// </summary>
		public IDictionary<ISelectionItem, bool> RestoreSelection { get; set; }
	}
}
