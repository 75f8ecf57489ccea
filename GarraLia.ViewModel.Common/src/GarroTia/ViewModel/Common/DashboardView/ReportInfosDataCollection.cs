/*
 * Observable, serializable list of report view models, built empty or filled from a sequence.
 */
using System.Collections.ObjectModel;

namespace GarroTia.ViewModel.Common.DashboardView
{
	[System.Serializable]
	public class ReportInfosDataCollection : ObservableCollection<ReportInfoData>
	{
		public ReportInfosDataCollection()
			: base()
		{
		}

		public ReportInfosDataCollection(System.Collections.Generic.IEnumerable<ReportInfoData> collection)
			: base(collection)
		{
		}
	}
}
