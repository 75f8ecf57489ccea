/*
 * Declares the progress notifier for one operation: it raises step, scan, transfer, message and
 * cancel events, answers throttle checks, and is disposable.
 */
namespace GarraLia.ServiceCommon.Services
{
	using System;
	using RemotingSharedLib.Business;

	public interface IProgressEvent : IDisposable
	{
		void RaiseNewStep(ProgressSteps newStep);
		void RaiseScanProgress(string folderName, long fileScanned, long filesModified, long filesNew);
		void RaiseScanResult(int fileCounter, int filesToTransfer, long bytesToTransfer);
		void RaiseTransferEnded();
		void RaiseMessage(string message, bool isHeader);
		bool Throttle();
		void RaiseProgress(string fileName, long processedRemainingTransaction, long totalRemainingTransaction);
		/// <summary>
		/// Binds an ICountingService and operation type to the notifier; StopNotification is the
		/// matching call to end it.
		/// </summary>
		void StartNotification(ICountingService countingService, OperationType opType);
		void StopNotification();
		void RaiseCancelUpdate();
	}
}
