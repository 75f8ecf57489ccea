/*
 * Reports the progress of a backup, restore or sync by filling one shared ProgressTransferArgs
 * instance and passing it to the caller's ProgressHandler each time something changes. The owning
 * operation drives the phase through RaiseNewStep and the other Raise methods. StartNotification
 * adds a background thread that polls an ICountingService every 200 ms and pushes the live
 * counters into the same args. Once the Executing step begins, a one-second timer estimates the
 * remaining time from the average transfer rate, and the Restore and Sync threads copy that
 * estimate into each event. Dispose stops the timer and then the notification thread.
 */
using System;
using System.Threading;

using NLog;

using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Services;

using GarraLia.Utils.Extensions.Core;
using Math = System.Math;

namespace GarraLia.Business
{
	public class ProgressEventHelper : IProgressEvent, IDisposable
	{
		private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Polling interval of the notification threads, in milliseconds, passed to WaitOne.
		/// </summary>
		private const int NotificationFrequency = 200;

		private readonly object _sender;

		private readonly ISaveSet _saveSet;

		private readonly ProgressHandler _progressHandler;

		/// <summary>
		/// The single args object that is mutated by the caller thread and the notification thread
		/// and handed to the handler on every event, so handlers see whatever state the last writer
		/// left.
		/// </summary>
		private readonly ProgressTransferArgs _args;

		/// <summary>
		/// Tick count of the last time Throttle returned true. It starts at construction, so a
		/// Throttle call within 200 ms of creation returns false.
		/// </summary>
		private long _lastThrottleTic;

		private Timer _timer;
		private Thread _notificationThread;
		private readonly AutoResetEvent _stopEvent;
		private readonly DateTime _startDate;
		private DateTime _startProcessingDate;
		/// <summary>
		/// Seconds left, written by the timer callback and read by the Restore and Sync
		/// notification threads.
		/// </summary>
		private long _remainingTime;

		public ProgressEventHelper(ISaveSet saveSet, OperationType operationType, ProgressHandler progressHandler)
		{
			_saveSet = saveSet;
			_progressHandler = progressHandler;
			_lastThrottleTic = TimeService.Now.Ticks;

			_startDate = TimeService.Now;
			_stopEvent = new AutoResetEvent(false);

			_args = new ProgressTransferArgs(string.Empty, 0, 0, -1, 0, 0, -1) 
			{ 
				Operation = operationType, 
				EventProgressState = ProgressState.NoEvent, 
				TargetName = string.Empty,
				SaveSetName = saveSet?.SaveSetName
			};

		}

		/// <summary>
		/// Has no save set, so SaveSetName is empty and SaveSetStatus stays null in every event.
		/// </summary>
		public ProgressEventHelper(object sender, OperationType operationType, ProgressHandler progressHandler)
		{
			_sender = sender;
			_progressHandler = progressHandler;
			_lastThrottleTic = TimeService.Now.Ticks;

			_startDate = TimeService.Now;
			_stopEvent = new AutoResetEvent(false);

			_args = new ProgressTransferArgs(string.Empty, 0, 0, -1, 0, 0, -1)
			{
				Operation = operationType,
				EventProgressState = ProgressState.NoEvent,
				TargetName = string.Empty,
				SaveSetName = string.Empty
			};
		}

		public void RaiseNewStep(ProgressSteps newStep)
		{
			// The phase name is computed before the switch, so on Canceling_task it comes from the
			// operation type, and later steps get the cancel text because IsCanceled is then set.
			_args.PhaseName = GetPhaseName(newStep);
			_args.CurrentStep = newStep;

			switch (newStep)
			{
				case ProgressSteps.Executing:
					StartProcessing();
					break;
				case ProgressSteps.Canceling_task:
					_args.IsCanceled = true;
					break;
				default:
					break;
			}

			RaiseEvent(_args);
		}

		private void StartProcessing()
		{
			_args.TransferStarted = true;
			// Due time 0 with a one-second period, so the first remaining-time estimate runs at
			// once, before _startProcessingDate is assigned below.
			_timer = new Timer(OnTimerCallback, this, 0, 1000);
			_startProcessingDate = TimeService.Now;
		}

		public void RaiseScanProgress(string fileName, long fileScanned, long filesModified, long filesNew)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				_args.TargetName = "";
				_args.Name = "";
				_args.FilesSent = 0;
			}
			else
			{
				_args.TargetName = fileName;
				_args.Name = _args.TargetName;
				// With a file name FilesSent is set to -1, and with no file name it is reset to 0.
				_args.FilesSent = -1;
			}

			_args.PhaseName = LocalizedStrings.Instance.scanFileToTransfert;
			// Narrowed to int, so a count above int.MaxValue does not fit.
			_args.ScannedFilesCount = (int)fileScanned;
			_args.FilesModified = filesModified;
			_args.FilesNew = filesNew;

			RaiseEvent(_args);
		}

		private LocalizedStrings Strings => LocalizedStrings.Instance;

		public void RaiseTransferEnded()
		{
			_args.TargetName = "";
			_args.Processed = 100;
			_args.Target = 100;
			// Picks the finish text by operation. Any operation other than Backup or Restore gets
			// the sync text.
			_args.PhaseName = (_args.Operation == OperationType.Backup ? Strings.saveSet_saveFinish :
				(_args.Operation == OperationType.Restore ? Strings.saveSet_restoreFinish : Strings.saveSet_synchroFinish));
			_args.FilesCount = 0;
			_args.FilesSent = 0;
			_args.Finished = true;
			// Clearing ContinueRunning and setting Finished makes RaiseEvent mark this as the last
			// event.
			_args.ContinueRunning = false;

			RaiseEvent(_args);
		}

		public void RaiseCancelUpdate()
		{
			_args.TargetName = "";
			_args.Processed = 100;
			_args.Target = 100;
			_args.FilesCount = 0;
			_args.FilesSent = 0;
			// Finished stays false here, so this event is marked last only if ContinueRunning was
			// already false.
			_args.Finished = false;
			_args.IsCanceled = true;

			RaiseEvent(_args);
		}

		public void RaiseMessage(string message, bool isHeader)
		{
			if (isHeader)
			{
				_args.PhaseName = message;
			}
			else
			{
				_args.Name = message;
			}

			RaiseEvent(_args);
		}

		/// <summary>
		/// Raises no event. The totals go out with the next event, and FilesTotalSize feeds the
		/// timer's remaining-time estimate.
		/// </summary>
		public void RaiseScanResult(int fileCounter, int totalFilesCount, long totalFilesSize)
		{
			_args.ScannedFilesCount = fileCounter;
			_args.FilesCount = totalFilesCount;
			_args.FilesTotalSize = totalFilesSize;
		}

		/// <summary>
		/// Returns true at most once per 200 ms window and restarts the window when it does. For
		/// example, calls at 150 ms and 250 ms after the last true give false, then true.
		/// </summary>
		public bool Throttle()
		{
			if (TimeService.Now.Ticks - _lastThrottleTic < 200 * TimeSpan.TicksPerMillisecond)
			{
				return false;
			}
			_lastThrottleTic = TimeService.Now.Ticks;
			return true;
		}

		public void RaiseProgress(string targetName, long processed, long target)
		{
			_args.Name = targetName;
			_args.TargetName = targetName;
			_args.FilesSent = 0;

			_args.Processed = processed;
			_args.Target = target;
			_args.TotalProcessed = 0;
			_args.SaveSetStatus = _saveSet?.Status;

			RaiseEvent(_args);
		}

		/// <summary>
		/// The counting service is passed as the thread parameter. The thread method matching the
		/// operation type reads it until StopNotification signals the stop event.
		/// </summary>
		public void StartNotification(ICountingService countingService, OperationType opType)
		{
			switch (opType)
			{
				case OperationType.Backup:
					_notificationThread = ThreadHelper.CreateThread(BackupNotificationThread);
					break;
				case OperationType.Restore:
					_notificationThread = ThreadHelper.CreateThread(RestoreNotificationThread);
					break;
				case OperationType.Sync:
					_notificationThread = ThreadHelper.CreateThread(SyncNotificationThread);
					break;
			}

			_notificationThread.Start(countingService);
		}

		public void StopNotification()
		{
			if (_notificationThread == null)
				return;

			_stopEvent.Set();

			// Waits up to five seconds for the polling loop to see the stop event before ending
			// the thread forcibly.
			if (!_notificationThread.Join(TimeSpan.FromSeconds(5)))
			{
				_notificationThread.Abort(57005);
			}
			_notificationThread = null;
		}

		/// <summary>
		/// Maps a step to localized text for the operation type. An unknown step throws, and
		/// Scanning or Terminating with an operation other than the three listed yields an empty
		/// string.
		/// </summary>
		private string GetPhaseName(ProgressSteps step)
		{
			string name = string.Empty;
			switch (step)
			{
				case ProgressSteps.Scanning:
					switch (_args.Operation)
					{
						case OperationType.Backup:
							name = Strings.Initialize_Backup;
							break;
						case OperationType.Restore:
							name = Strings.Initialize_Restore;
							break;
						case OperationType.Sync:
							name = Strings.Initialize_Sync;
							break;
					}
					break;
				case ProgressSteps.Executing:
					name = Strings.scanFileToTransfert;
					break;
				case ProgressSteps.Canceling_task:
					name = GetCancelString();
					break;
				case ProgressSteps.Reporting:
					name = Strings.synchronisation_reports;
					break;
				case ProgressSteps.Terminating:
					switch (_args.Operation)
					{
						case OperationType.Backup:
							name = Strings.backup_finalisation;
							break;
						case OperationType.Restore:
							name = Strings.restore_finalisation;
							break;
						case OperationType.Sync:
							name = Strings.sync_finalisation;
							break;
					}
					break;
				case ProgressSteps.Optimisation:
					name = Strings.backup_optimisingStorageSpace;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(step));
			}

			// Once a cancel has been recorded, every later step reports the cancel text instead of
			// its own name.
			if (_args.IsCanceled) name = GetCancelString();

			return name;
		}

		private string GetCancelString()
		{
			switch (_args.Operation)
			{
				case OperationType.Backup:
					return Strings.saveSet_saveCancel;
				case OperationType.Restore:
					return Strings.saveSet_restoreCancel;
				case OperationType.Sync:
					return Strings.saveSet_syncCancel;
				default:
					return Strings.saveSet_saveCancel;
			}
		}

		/// <summary>
		/// Single exit point for all events. It stamps the save-set status and the whole seconds
		/// since construction before calling the handler.
		/// </summary>
		private void RaiseEvent(ProgressTransferArgs args)
		{
			args.SaveSetStatus = _saveSet?.Status;
			args.ElapsedTime = (long)(TimeService.Now - _startDate).TotalSeconds;

			if (!args.ContinueRunning || args.Finished)
			{
				args.EventProgressState = ProgressState.LastEventToTriggered;
			}

			try
			{
				_progressHandler?.Invoke(args);
			}
			catch (Exception)
			{
			}
		}

		protected void OnTimerCallback(object state)
		{
			try
			{
				// Elapsed time counts from the Executing step, not from construction, so scanning
				// time does not lower the transfer rate.
				double elapsedTime = (TimeService.Now - _startProcessingDate).TotalSeconds;
				if (elapsedTime == 0)
					return;

				double averageVelocity = _args.GlobalTransferredSize / elapsedTime;
				if (averageVelocity == 0)
					return;

				// Example: 50 MB transferred in 10 s gives 5 MB/s. With a 200 MB total, (200 − 50)
				// / 5 = 30 s remain. A negative result, when more than the total has been sent, is
				// clamped to 0.
				double remainingTime = (_args.FilesTotalSize - _args.GlobalTransferredSize) / averageVelocity;

				_remainingTime = Math.Max(0, (long)remainingTime);
			}
			catch (OverflowException)
			{
			}
		}

		private void BackupNotificationThread(object parameter)
		{
			var counter = parameter as ICountingService;

			if (counter != null)
			{
				// WaitOne returns false on timeout, so the loop runs every 200 ms until the stop
				// event is set.
				while (!_stopEvent.WaitOne(NotificationFrequency))
				{
					// While the phase reports a lost connection, no counters are pushed, so that
					// message is not overwritten.
					if (_args.PhaseName.StartsWith(Strings.connection_lost))
						continue;

					var currentFile = counter.CurrentProcessedFile;
					if (_args.CurrentStep == ProgressSteps.Scanning)
					{
						var lostDirectory = counter.GetCounter(RemotingSharedLib.Business.SaveSetContent.FileState.Removed);
						var unmodified = counter.GetCounter(RemotingSharedLib.Business.SaveSetContent.FileState.Specified);
						var fileScanned = counter.GetCounter(RemotingSharedLib.Business.SaveSetContent.FileState.ContentAdded);
						
						// Passes Specified + ContentAdded as the scanned count, ContentAdded −
						// Removed as modified, and Removed as new. For example, 10, 4 and 1 give
						// 14, 3 and 1.
						RaiseScanProgress(currentFile, unmodified + fileScanned, fileScanned - lostDirectory, lostDirectory);
					}
					else if (_args.CurrentStep == ProgressSteps.Executing)
					{
						_args.Name = currentFile;
						_args.TargetName = currentFile;
						_args.FilesSent = counter.CurrentIndex;
						_args.BlocksSent = counter.BlockIndex;
						_args.Processed = counter.TransferCurrentSize;
						_args.Target = counter.TransferTargetSize;
						_args.TotalProcessed = counter.TotalProcessed;
						_args.GlobalTransferredSize = counter.GlobalTransferredSize;

						// Unlike the Restore and Sync threads, RemainingTime is not copied here,
						// so backup events carry whatever value the args already hold.
						_args.PhaseName = Strings.saveSet_Backup;

						RaiseEvent(_args);
					}
				}
			}
		}

		private void RestoreNotificationThread(object parameter)
		{
			var counter = parameter as ICountingService;

			if (counter != null)
			{
				while (!_stopEvent.WaitOne(NotificationFrequency))
				{
					if (_args.PhaseName.StartsWith(Strings.connection_lost))
						continue;

					if (_args.CurrentStep == ProgressSteps.Scanning)
					{
						var fileScanned = counter.GetCounter(RemotingSharedLib.Business.SaveSetContent.FileState.EnumerableFile);
						// Restore reports the current directory as the name, with modified and new
						// counts set to zero.
						RaiseScanProgress(counter.CurrentScannedDirectory, fileScanned, 0, 0);
					}
					else if (_args.CurrentStep == ProgressSteps.Executing)
					{
						_args.BlocksSent = counter.BlockIndex;
						_args.Name = counter.CurrentProcessedFile;
						_args.TargetName = counter.CurrentProcessedFile;
						_args.FilesSent = counter.CurrentIndex;

						_args.Processed = counter.TransferCurrentSize;
						_args.Target = counter.TransferTargetSize;
						_args.TotalProcessed = counter.TotalProcessed;
						_args.GlobalTransferredSize = counter.GlobalTransferredSize;

						_args.PhaseName = Strings.saveSet_Restore;
						_args.RemainingTime = _remainingTime;

						RaiseEvent(_args);
					}
				}
			}
		}

		private void SyncNotificationThread(object parameter)
		{
			var counter = parameter as ICountingService;

			if (counter != null)
			{
				while (!_stopEvent.WaitOne(NotificationFrequency))
				{
					if (_args.PhaseName.StartsWith(Strings.connection_lost))
						continue;

					if (_args.CurrentStep == ProgressSteps.Scanning)
					{
						var fileScanned = counter.GetCounter(RemotingSharedLib.Business.SaveSetContent.FileState.EnumerableFile);
						RaiseScanProgress(counter.CurrentScannedDirectory, fileScanned, 0, 0);
					}
					else if (_args.CurrentStep.In(ProgressSteps.Executing, ProgressSteps.Reporting))
					{
						_args.BlocksSent = counter.BlockIndex;
						_args.Name = counter.CurrentProcessedFile;
						_args.TargetName = counter.CurrentProcessedFile;
						_args.FilesSent = counter.CurrentIndex;

						_args.Processed = counter.TransferCurrentSize;
						_args.Target = counter.TransferTargetSize;
						_args.TotalProcessed = counter.TotalProcessed;
						_args.GlobalTransferredSize = counter.GlobalTransferredSize;

						_args.PhaseName = Strings.saveSet_Sync;
						_args.RemainingTime = _remainingTime;

						RaiseEvent(_args);
					}
				}
			}
		}



		/// <summary>
		/// The timer is disposed before the notification thread is stopped. StopNotification
		/// returns at once if no thread was started.
		/// </summary>
		public void Dispose()
		{
			_timer?.Dispose();
			_timer = null;

			StopNotification();
		}
	}
}
