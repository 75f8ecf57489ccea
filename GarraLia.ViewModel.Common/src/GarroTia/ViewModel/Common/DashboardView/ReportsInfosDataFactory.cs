/*
 * Builds the dashboard collections for one remote save set: report entries for its backups and
 * restores, and its snapshots for a drive.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.ViewModel.Common.DashboardView
{
	public class ReportsInfosDataFactory
	{
		/// <summary>
		/// Backups are added before restores, and each entry gets the save set's name, storage type
		/// and save set type. All entries are then sorted newest first by BeginTime. The sort is
		/// stable, so a backup and a restore with equal start times keep the backup first.
		/// </summary>
		public static ReportInfosDataCollection GetInfosDataCollection(IViewModelSelector modelSelector, string savesetName, IRemotingSaveSet remotingSaveSet)
		{
			var backupRinfos = remotingSaveSet.GetBackupsInfos();
			var restoreRinfos = remotingSaveSet.GetRestorationsInfos();

			var rinfos = new System.Collections.Generic.List<ReportInfoData>();

			foreach (IReportInfo iri in backupRinfos)
			{
				var bi = new ReportInfoData(modelSelector) { ReportInfo = iri, SaveSetName = savesetName };
				bi.StorageType = remotingSaveSet.StorageType;
				bi.SaveSetType = remotingSaveSet.SaveSetType;
				rinfos.Add(bi);
			}

			foreach (IReportInfo iri in restoreRinfos)
			{
				var bi = new ReportInfoData(modelSelector) { ReportInfo = iri, SaveSetName = savesetName };
				bi.StorageType = remotingSaveSet.StorageType;
				bi.SaveSetType = remotingSaveSet.SaveSetType;
				rinfos.Add(bi);
			}

			return new ReportInfosDataCollection(rinfos.OrderByDescending(bi => bi.BeginTime));
		}

		public static ObservableCollection<SnapshotElement> GetSnapshotsInfosDataCollection(IViewModelSelector modelSelector, IRemotingSaveSet remotingSaveSet, string letterDrive)
		{
			// Snapshots come back newest first by CreationDate; any failure while fetching them
			// yields an empty collection instead of an exception.
			try
			{
				var infos = remotingSaveSet.GetSnapshotList(letterDrive);
				var obsSnap = new ObservableCollection<SnapshotElement>(infos.OrderByDescending(bi => bi.CreationDate));
				return obsSnap;
			}
			catch (Exception)
			{
				return new ObservableCollection<SnapshotElement>();
			}
		}
	}
}
