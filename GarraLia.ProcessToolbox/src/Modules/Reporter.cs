/*
 * Records reported items in a report. Each item may update the overall report result, then waits
 * in a buffer that is written as ReportDetail rows in one repository transaction once it holds
 * BackupConfig.MaxSequenceFiles items. End writes whatever remains and then closes the repository
 * session, so it must be the last call.
 */
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using Unity;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.ProcessToolbox.Modules
{
	public class Reporter : IItemSink<ReportFileWorkItem>
	{
		[Dependency]
		public IReportInfo ReportInfo { get; set; }
		[Dependency]
		public IReportInfoRepository ReportInfoRepository { get; set; }
		[Dependency]
		public IReportDetailRepository ReportDetailRepository { get; set; }
		[Dependency]
		public ILogService Log { get; set; }
		[Dependency]
		public BackupConfig BackupConfig { get; set; }

		#region IItemSink<ReportFileWorkItem> Members

		/// <summary>
		/// Shared by AddToPending and SavePendingItems; with MaxSequenceFiles at 3, the third
		/// Process call writes three rows and empties the buffer.
		/// </summary>
		private readonly List<ReportFileWorkItem> _pendingItems;

		public Reporter()
		{
			_pendingItems = new List<ReportFileWorkItem>();
		}

		public void Process(ReportFileWorkItem item)
		{
			// A warning only changes a result that is still Success, while an error state sets the
			// matching errors result whatever the current one is.
			UpdateReportResult(item);
			AddToPending(item);
		}

		public void Abort(ReportFileWorkItem item)
		{
		}

		public void Init()
		{
		}

		public void End()
		{
			// Items below the threshold are written only here, before the session is closed.
			SavePendingItems();
			ReportInfoRepository.CloseSession();
			Log.Info("Report process stopped");
		}

		#endregion

		/// <summary>
		/// Add an item to be saved
		/// </summary>
		/// <param name="item">file item to save</param>
		private void AddToPending(ReportFileWorkItem item)
		{
			_pendingItems.Add(item);
			if (_pendingItems.Count >= BackupConfig.MaxSequenceFiles)
				SavePendingItems();
		}

		/// <summary>
		/// Save a sequence of files
		/// </summary>
		private void SavePendingItems()
		{
			try
			{
				using (IRepositoryTransaction transaction = ReportInfoRepository.CreateDbTransaction())
				{
					_pendingItems.ForEach(item =>
					{
						// Items without FileInfo get size and time 0; time is stored as ticks and
						// a null error message as an empty string.
						var detail = new ReportDetail
							{
								ReportId = ReportInfo.Id,
								ItemId = item.ItemId,
								Path = item.Path,
								State = item.State,
								Size = item.FileInfo != null ? item.FileInfo.Size : 0,
								Time = item.FileInfo != null ? item.FileInfo.ModificationDate.Ticks : 0,
								Memo = item.ErrorMessage ?? "",
								DeletionReason = item.DeletionReason,
								ErrorCode = item.ErrorCode
							};
						ReportDetailRepository.CreateReportDetail(detail, transaction.Transaction);
					});
					// If a row fails, the transaction is disposed without this commit, and the
					// finally block still clears the buffer, so that batch is not written again.
					transaction.Commit();
				}
			}
			finally
			{
				_pendingItems.Clear();
			}
		}

		/// <summary>
		/// Update report result after analysing item
		/// </summary>
		/// <param name="item">current file item</param>
		private void UpdateReportResult(ReportFileWorkItem item)
		{
			// set result on the first encountered warning
			if (ReportInfo.Result == ReportResult.Success && FileStateHelper.IsWarning(item.State))
				ReportInfo.Result = ReportInfo.ReportOperationType == ReportOperationType.Backup ?
                    ReportResult.BackupSuccessWithWarnings : ReportResult.RestoreSuccessWithWarnings;
			else
				// check if it's an error
				if (FileStateHelper.IsError(item.State))
					ReportInfo.Result = ReportInfo.ReportOperationType == ReportOperationType.Backup ?
                        ReportResult.BackupSuccessWithErrors : ReportResult.RestoreSuccessWithErrors;
		}
	}
}
