/*
 * Shows the live progress of one backup, restore or sync operation in a dialog, and lets the user
 * pause, continue, stop or reconnect it. The constructor attaches RemotingClientOnProgress to the
 * remoting client's progress event for the operation type and starts a one-second timer. Each
 * progress event copies its fields into bindable properties. A finished event, or one with
 * ContinueRunning false, calls HideView, which raises CloseRequested. OnClose must run after that
 * to detach the same handler and stop the timer. Every assignment of IsPaused reads the server's
 * paused flag instead of toggling a local value, and the dialog refuses to close until Finished is
 * set.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GarraLia.ViewModel.Common.FeaturePermission;
using GarraLia.Common;
using GarraLia.Common.Service;
using GarraLia.Common.Utils.Extensions;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Remoting;
using Windows7Taskbar = GarraLia.Common.Utils.Win32.Windows7Taskbar;

#endregion

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Acts as a holdable view model, as a dialog content and as its own window controller. The
    /// controller members further down fix the window as non-closable, non-resizable and
    /// auto-sized.
    /// </summary>
    public class ProgressionViewModel : ViewModelBase, IHoldedViewModel, IDialogViewModel, IDialogWindowController
    {
        private GarroTiaCommandDelegate _stopTransferCommand;
        private GarroTiaCommandDelegate _pauseTransferCommand;
        private GarroTiaCommandDelegate _reconnectCommand;
        private readonly IViewModelSelector _viewModelSelector;
        /// <summary>
        /// A fresh GUID per instance, returned by ToString, so two views for the same save set
        /// still give distinct strings.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString();
        private readonly string _saveSetName;
        private readonly DispatcherTimer _timer;
        private bool _isPaused;
        private HolderWindowViewModel _holderWindow;
        /// <summary>
        /// A value of -1 means no global progress has been reported yet.
        /// </summary>
        private int _globalProgress = -1;
        private bool _globalIndeterminate;
        private long _elapsedTime;
        private int _itemProgress;
        private string _phaseName;
        private string _fileName;
        private int _totalFilesScanned;
        private long _filesNew;
        private long _filesModified;
        /// <summary>
        /// Holds the formatted block status text shown under the file name, not a numeric index.
        /// </summary>
        private string _currentBlockIndex;
        private int _currentFileIndex;
        private int _totalFiles;
        private long _totalBytesProcessed;
        private long _filesTotalSize;
        private bool _transferStarted;
        private string _hideText;
        private string _cancelText;
        private string _pauseText;
        private string _reconnectText;
        private bool _finished;
        private OperationType _operationType;
        private bool _canReconnect;
        private ProgressSteps _currentStep;

        /// <summary>
        /// Only Backup, Restore and Sync subscribe to a progress event and get a cancel label; the
        /// same three cases are handled again in OnClose and StopView.
        /// </summary>
        public ProgressionViewModel(IViewModelSelector viewModelSelector, string saveSetName, OperationType operationType, string phaseName)
        {
            _viewModelSelector = viewModelSelector;
            _saveSetName = saveSetName;
            _operationType = operationType;
            _itemProgress = -1;
            _globalProgress = -1;
            _globalIndeterminate = true;
            PhaseName = phaseName;
            // A value of -1 marks the file count and total size as unknown until the first
            // progress event. The handler raises the size to 0 once the transfer has started.
            TotalFiles = -1;
            FilesTotalSize = -1;
            _currentFileIndex = 0;
            // The starting paused state comes from the server, not from a default.
            IsPaused = _viewModelSelector.RemotingClientInstance.IsServerPaused;
            PauseText = Strings.transfere_pause;
            switch (_operationType)
            {
                case OperationType.Backup:
                    CancelText = Strings.dashboard_stopSave;
                    _viewModelSelector.RemotingClientInstance.onUIBackupProgress += RemotingClientOnProgress;
                    break;

                case OperationType.Restore:
                    CancelText = Strings.dashboard_stopRestore;
                    _viewModelSelector.RemotingClientInstance.onUIRestoreProgress += RemotingClientOnProgress;
                    break;

                case OperationType.Sync:
                    _viewModelSelector.RemotingClientInstance.onUISyncProgress += RemotingClientOnProgress;
                    CancelText = Strings.dashboard_stopSync;
                    break;
            }
            HideText = Strings.progression_hide;
            ReconnectText = Strings.progression_reconnect;
            // Passes false here; HideView later passes true for the same operation type.
            _viewModelSelector.ShowTrayIconAnimation(OperationType, false);
            // Ticks every second on the application dispatcher. UpdateElapsedTime only re-raises
            // ElapsedTime so bindings refresh between events; the value itself changes only in the
            // progress handler.
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, UpdateElapsedTime, Application.Current.Dispatcher);
            _timer.Start();
        }

        public override string ToString()
        {
            return _id;
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                // The change test reads the field before dispatching. The field update, both
                // notifications and the PauseText switch then run through InvokeIfNeeded on the
                // application dispatcher. CurrentOperation is raised too because its text depends
                // on IsPaused.
                if (_isPaused != value)
                {
                    Application.Current.Dispatcher.InvokeIfNeeded(() =>
                    {
                        _isPaused = value;
                        OnPropertyChanged("IsPaused");
                        OnPropertyChanged("CurrentOperation");
                        // When paused, the label becomes the operation-specific continue text. Any
                        // other operation type keeps the previous label.
                        if (_isPaused)
                        {
                            switch (OperationType)
                            {
                                case OperationType.Backup:
                                    PauseText = Strings.transfere_continuebackup;
                                    break;

                                case OperationType.Restore:
                                    PauseText = Strings.transfere_continuerestore;
                                    break;

                                case OperationType.Sync:
                                    PauseText = Strings.transfere_continuesync;
                                    break;
                            }
                        }
                        else
                        {
                            PauseText = Strings.transfere_pause;
                        }
                    });
                }
            }
        }

        public HolderWindowViewModel HolderWindow
        {
            get { return _holderWindow; }
            set { _holderWindow = value; }
        }

        public int GlobalProgress
        {
            get { return _globalProgress; }
            set
            {
                // The taskbar is updated only when the value actually changes, with 100 as the
                // maximum, so GlobalProgress is read as a percentage.
                if (SetProperty(ref _globalProgress, value, "GlobalProgress"))
                {
                    Windows7Taskbar.SetProgressValue(HwndMainWindows, (ulong) value, 100);
                }
            }
        }

        /// <summary>
        /// Derived value, for example ItemProgress 40 with GlobalIndeterminate false gives false,
        /// while the initial ItemProgress of -1 gives true.
        /// </summary>
        public bool ItemIndeterminate => _globalIndeterminate || ItemProgress < 0;

        public bool GlobalIndeterminate
        {
            get { return _globalIndeterminate; }
            // Also raises ItemIndeterminate because that property is derived from this one.
            set { SetProperty(ref _globalIndeterminate, value, "GlobalIndeterminate", "ItemIndeterminate"); }
        }

        public long ElapsedTime
        {
            get { return _elapsedTime; }
            set { SetProperty(ref _elapsedTime, value, "ElapsedTime"); }
        }

        public int ItemProgress
        {
            get { return _itemProgress; }
            // Raises ItemIndeterminate as well, since a negative item progress makes the item bar
            // indeterminate.
            set { SetProperty(ref _itemProgress, value, "ItemIndeterminate", "ItemProgress"); }
        }

        public string PhaseName
        {
            get { return _phaseName; }
            set
            {
                if (SetProperty(ref _phaseName, value, "PhaseName"))
                {
                    // The reconnect button depends on the phase text containing the localized
                    // connection-lost string. It is recomputed only when the phase name changes.
                    CanReconnect = _phaseName.Contains(Strings.connection_lost);
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set { SetProperty(ref _fileName, value, "FileName"); }
        }

        public int TotalFilesScanned
        {
            get { return _totalFilesScanned; }
            set { SetProperty(ref _totalFilesScanned, value, "TotalFilesScanned"); }
        }

        public long FilesNew
        {
            get { return _filesNew; }
            set { SetProperty(ref _filesNew, value, "FilesNew"); }
        }

        public long FilesModified
        {
            get { return _filesModified; }
            set { SetProperty(ref _filesModified, value, "FilesModified"); }
        }

        public string CurrentBlockIndex
        {
            get { return _currentBlockIndex; }
            set { SetProperty(ref _currentBlockIndex, value, "CurrentBlockIndex"); }
        }

        public int CurrentFileIndex
        {
            get { return _currentFileIndex; }
            set { SetProperty(ref _currentFileIndex, value, "CurrentFileIndex"); }
        }

        public int TotalFiles
        {
            get { return _totalFiles; }
            set { SetProperty(ref _totalFiles, value, "TotalFiles"); }
        }

        public long TotalBytesProcessed
        {
            get { return _totalBytesProcessed; }
            set { SetProperty(ref _totalBytesProcessed, value, "TotalBytesProcessed"); }
        }

        public long FilesTotalSize
        {
            get { return _filesTotalSize; }
            set { SetProperty(ref _filesTotalSize, value, "FilesTotalSize"); }
        }

        public bool TransferStarted
        {
            get { return _transferStarted; }
            set { SetProperty(ref _transferStarted, value, "TransferStarted"); }
        }

        public string HideText
        {
            get { return _hideText; }
            set { SetProperty(ref _hideText, value, "HideText"); }
        }

        public string CancelText
        {
            // The cancel, pause and reconnect labels are stored in their original case and
            // upper-cased with the current culture each time they are read.
            get { return _cancelText.ToUpper(); }
            set { SetProperty(ref _cancelText, value, "CancelText"); }
        }

        public string PauseText
        {
            get { return _pauseText.ToUpper(); }
            set { SetProperty(ref _pauseText, value, "PauseText"); }
        }

        public string ReconnectText
        {
            get { return _reconnectText.ToUpper(); }
            set { SetProperty(ref _reconnectText, value, "ReconnectText"); }
        }

        public bool Finished
        {
            get { return _finished; }
            set { SetProperty(ref _finished, value, "Finished"); }
        }

        public OperationType OperationType
        {
            get { return _operationType; }
            // Also raises DialogTitle, whose format is chosen by the operation type.
            set { SetProperty(ref _operationType, value, "OperationType", "DialogTitle"); }
        }

        public bool CanReconnect
        {
            get { return _canReconnect; }
            set { SetProperty(ref _canReconnect, value, "CanReconnect"); }
        }

        public ProgressSteps CurrentStep
        {
            get { return _currentStep; }
            set { SetProperty(ref _currentStep, value, "CurrentStep"); }
        }

        public string SaveSetName => _saveSetName;

        /// <summary>
        /// Created on first read and cached. Both stop and pause are gated on
        /// PermissionProvider.CanBackup, whatever the operation type.
        /// </summary>
        public ICommand StopTransferCommand
        {
            get
            {
                if (_stopTransferCommand == null)
                {
                    _stopTransferCommand = new GarroTiaCommandDelegate(HistoryCommand.StopTransfer.ToString());
                    _stopTransferCommand.ExecuteTargets += StopView;
                    _stopTransferCommand.CanExecuteTargets += () => PermissionProvider.CanBackup;
                }
                return _stopTransferCommand;
            }
        }

        public ICommand PauseTransferCommand
        {
            get
            {
                if (_pauseTransferCommand == null)
                {
                    _pauseTransferCommand = new GarroTiaCommandDelegate(HistoryCommand.PauseTransfer.ToString());
                    _pauseTransferCommand.ExecuteTargets += PauseView;
                    _pauseTransferCommand.CanExecuteTargets += () => PermissionProvider.CanBackup;
                }
                return _pauseTransferCommand;
            }
        }

        /// <summary>
        /// Unlike stop and pause, no CanExecute target is attached to this command.
        /// </summary>
        public ICommand ReconnectCommand
        {
            get
            {
                if (_reconnectCommand == null)
                {
                    _reconnectCommand = new GarroTiaCommandDelegate(HistoryCommand.Reconnect.ToString());
                    _reconnectCommand.ExecuteTargets += Reconnect;
                }
                return _reconnectCommand;
            }
        }

        /// <summary>
        /// Chooses the direction from the current IsPaused. Continuing resumes the server and the
        /// tray animation and logs UnPauseTransfer; pausing does the opposite and logs
        /// PauseTransfer. Afterwards IsPaused is re-read from the server, so the view shows the
        /// server's state even if the call had no effect.
        /// </summary>
        public void PauseView()
        {
            if (IsPaused)
            {
                _viewModelSelector.RemotingClientInstance.ContinueServer();
                this.GetService<INotifyIconService>().TrayIconAnimate(OperationType);
                UserActionSerializer.AddUserAction(_viewModelSelector.RemotingClientInstance, UserActionType.UnPauseTransfer, GetActionContext());
            }
            else
            {
                _viewModelSelector.RemotingClientInstance.PauseServer();
                this.GetService<INotifyIconService>().PauseAnimation(OperationType);
                UserActionSerializer.AddUserAction(_viewModelSelector.RemotingClientInstance, UserActionType.PauseTransfer, GetActionContext());
            }
            IsPaused = _viewModelSelector.RemotingClientInstance.IsServerPaused;
        }

        /// <summary>
        /// The message and title start with the backup texts, so operation types other than the
        /// three listed get the backup confirmation.
        /// </summary>
        public void StopView()
        {
            string message = Strings.confirm_abort_backup;
            string operationName = Strings.backup;
            switch (OperationType)
            {
                case OperationType.Backup:
                    message = Strings.confirm_abort_backup;
                    operationName = Strings.backup;
                    break;
                case OperationType.Restore:
                    message = Strings.confirm_abort_restore;
                    operationName = Strings.restoration;
                    break;
                case OperationType.Sync:
                    message = Strings.confirm_abort_sync;
                    operationName = Strings.ApplicationEventType_Synchro;
                    break;
            }
            // Any answer other than Yes leaves the transfer running, with nothing changed or
            // logged.
            if (this.GetService<IDialogService>().ShowMessage(message, operationName, MessageBoxButton.YesNo, MessageType.Warning) !=
                MessageBoxResult.Yes)
            {
                return;
            }
            // A paused transfer is continued, and UnPauseTransfer logged, before the cancel call
            // is made.
            if (IsPaused)
            {
                _viewModelSelector.RemotingClientInstance.ContinueServer();
                UserActionSerializer.AddUserAction(_viewModelSelector.RemotingClientInstance, UserActionType.UnPauseTransfer, GetActionContext());
                IsPaused = _viewModelSelector.RemotingClientInstance.IsServerPaused;
            }
            // If the save set can't be found, the method returns without cancelling or logging
            // StopTransfer, although the continue step above has already run.
            IRemotingSaveSet saveSet = _viewModelSelector.RemotingClientInstance.FindSaveSet(_saveSetName);
            if (saveSet == null)
            {
                return;
            }
            switch (OperationType)
            {
                case OperationType.Backup:
                    saveSet.CancelBackup();
                    break;
                case OperationType.Restore:
                    saveSet.CancelRestore();
                    break;
                case OperationType.Sync:
                    saveSet.CancelSynchronisation();
                    break;
            }
            UserActionSerializer.AddUserAction(_viewModelSelector.RemotingClientInstance, UserActionType.StopTransfer, GetActionContext());
        }

        /// <summary>
        /// True for Backup and Sync alike, so CurrentOperation shows the backup titles during a
        /// sync.
        /// </summary>
        public bool IsBackup => OperationType != OperationType.Restore;

        /// <summary>
        /// Raises CloseRequested with a true result and switches the tray animation. It does not
        /// detach the progress handler itself; OnClose does that.
        /// </summary>
        public void HideView()
        {
            OnCloseRequested(true);
            _viewModelSelector.ShowTrayIconAnimation(OperationType, true);
        }

        /// <summary>
        /// Does nothing when no save set matches the name.
        /// </summary>
        public void Reconnect()
        {
            IRemotingSaveSet saveSet = _viewModelSelector.RemotingClientInstance.FindSaveSet(_saveSetName);
            saveSet?.Reconnect();
        }

        #region UI

        /// <summary>
        /// Finished is set first so OnClosing allows the close that HideView triggers. On a
        /// finished event, none of the other fields are copied.
        /// </summary>
        private void RemotingClientOnProgress(ProgressTransferArgs e)
        {
            Finished = e.Finished;
            if (e.Finished)
            {
                HideView();
                return;
            }
            CurrentStep = e.CurrentStep;
            IsPaused = _viewModelSelector.RemotingClientInstance.IsServerPaused;
            IsCanceled = e.IsCanceled;
            TotalFilesScanned = e.ScannedFilesCount;
            FilesModified = e.FilesModified;
            FilesNew = e.FilesNew;
            ElapsedTime = e.ElapsedTime;
            TotalFiles = e.FilesCount;
            CurrentFileIndex = e.FilesSent;
            // Cleared on every event, and filled again only by the File and SaveReport steps
            // below.
            CurrentBlockIndex = string.Empty;
            GlobalProgress = e.GlobalProgress;
            ItemProgress = Convert.ToInt32(e.PercentComplete);
            // Suppose GlobalProgress is 35, ItemProgress is 0, the operation is not Restore and
            // BlocksSent is 2. The preparation text is then shown with 3, the next block.
            // Otherwise, BlocksSent 2 with PercentComplete 12 shows the sending text with 2, or
            // the downloading text for a restore, and BlocksSent 0 leaves the text empty.
            if (CurrentStep == ProgressSteps.File)
            {
                if (GlobalProgress > 0 && ItemProgress == 0 && e.Operation != OperationType.Restore)
                    CurrentBlockIndex = string.Format(Strings.preparation_trame, e.BlocksSent + 1);
                else
                    CurrentBlockIndex = e.BlocksSent > 0 && e.PercentComplete > 0
                        ? string.Format(e.Operation != OperationType.Restore ? Strings.sending_trame : Strings.downloading_trame, e.BlocksSent)
                        : string.Empty;
            }
            // Checked after the File step, so the reports text applies only in the SaveReport
            // step.
            if (CurrentStep == ProgressSteps.SaveReport)
            {
                CurrentBlockIndex = Strings.synchronisation_reports;
            }
            // File and phase names change only on events that carry a phase. If Name is set and
            // the transfer has neither started nor been cancelled, it is shown as is. Otherwise it
            // is shown while GlobalProgress is below 100, so a started transfer at 60 shows Name
            // and one at 100 shows nothing.
            if (e.PhaseName != null)
            {
                FileName = !string.IsNullOrEmpty(e.Name) && !e.TransferStarted && !e.IsCanceled ? e.Name : GlobalProgress < 100 ? e.Name : string.Empty;
                PhaseName = e.PhaseName;
            }
            TotalBytesProcessed = e.TotalProcessed;
            FilesTotalSize = e.FilesTotalSize;
            TransferStarted = e.TransferStarted;
            // An unknown size of -1 is shown as 0 once the transfer has started.
            if (TransferStarted && FilesTotalSize < 0)
                FilesTotalSize = 0;
            // The global bar's mode changes only for a started transfer with a name.
            // TotalProcessed -1 forces indeterminate; otherwise the bar is indeterminate exactly
            // when Target is -1. In every other case it keeps its previous mode, which starts as
            // true.
            if (e.TransferStarted && !string.IsNullOrEmpty(e.Name))
            {
                if (e.TotalProcessed == -1)
                {
                    GlobalIndeterminate = true;
                }
                else
                {
                    GlobalIndeterminate = e.Target == -1;
                }
            }
            // Unlike the Finished path, this close happens after all fields of the event have been
            // copied.
            if (!e.ContinueRunning)
            {
                Finished = true;
                HideView();
            }
        }

        /// <summary>
        /// The handle is stored in a static field, so all instances share it once found. It is
        /// looked up synchronously on the dispatcher. While there is no main window it stays Zero,
        /// and the lookup is repeated on the next read.
        /// </summary>
        protected static IntPtr HwndMainWindows
        {
            get
            {
                if (_hwndMainWindows == IntPtr.Zero)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            _hwndMainWindows = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
                        }
                    });
                }
                return _hwndMainWindows;
            }
        }

        private void UpdateElapsedTime(object sender, EventArgs e)
        {
            OnPropertyChanged("ElapsedTime");
        }

        #endregion

        #region IDialogViewModel

        /// <summary>
        /// Starts from the backup format for other operation types. Inserts the save set name when
        /// IsProVersion is true, and the generic localized name otherwise.
        /// </summary>
        public string DialogTitle
        {
            get
            {
                string format = Strings.backup_title_format;
                switch (OperationType)
                {
                    case OperationType.Backup:
                        format = Strings.backup_title_format;
                        break;
                    case OperationType.Restore:
                        format = Strings.restore_title_format;
                        break;
                    case OperationType.Sync:
                        format = Strings.Sync_title_format;
                        break;
                }
                return string.Format(format, _viewModelSelector.IsProVersion ? _saveSetName : Strings.saveSet_name);
            }
        }

        /// <summary>
        /// The dialog shows no buttons of its own; pause, stop, reconnect and hide are exposed as
        /// commands.
        /// </summary>
        public IEnumerable<object> Buttons { get; } = Enumerable.Empty<object>();

        public void OnShow()
        {
        }

        /// <summary>
        /// Clears the taskbar progress, detaches from the event that matches the current
        /// OperationType, and stops the timer. The detached event is the one attached in the
        /// constructor only if OperationType has not been reassigned since.
        /// </summary>
        public void OnClose(bool? result)
        {
            Windows7Taskbar.SetProgressState(HwndMainWindows, Windows7Taskbar.ThumbnailProgressState.NoProgress);
            if (OperationType == OperationType.Backup)
            {
                _viewModelSelector.RemotingClientInstance.onUIBackupProgress -= RemotingClientOnProgress;
            }
            if (OperationType == OperationType.Restore)
            {
                _viewModelSelector.RemotingClientInstance.onUIRestoreProgress -= RemotingClientOnProgress;
            }
            if (OperationType == OperationType.Sync)
            {
                _viewModelSelector.RemotingClientInstance.onUISyncProgress -= RemotingClientOnProgress;
            }
            _timer.Stop();
        }

        /// <summary>
        /// Every close is cancelled until Finished is true. The progress handler sets it before
        /// each of its HideView calls.
        /// </summary>
        public void OnClosing(CancelEventArgs e, bool? result)
        {
            if (!Finished)
            {
                e.Cancel = true;
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #endregion

        #region IDialogWindowController

        /// <summary>
        /// The window can't be closed, maximised, minimised or resized by the user.
        /// </summary>
        public bool CanClose => false;

        public bool CanMaximize => false;

        public bool CanMinimize => false;

        public bool CanResize => false;

        /// <summary>
        /// NaN is WPF's automatic size, and assignments are ignored, so the window always sizes to
        /// its content.
        /// </summary>
        public double Width
        {
            get { return double.NaN; }
            set { }
        }

        public double Height
        {
            get { return double.NaN; }
            set { }
        }

        public double MinWidth => 0;

        public double MaxWidth => double.PositiveInfinity;

        public double MinHeight => 0;

        public double MaxHeight => double.PositiveInfinity;

        /// <summary>
        /// Paused takes priority over cancelled, and cancelled over running. For example, a
        /// cancelled sync that is also paused shows the backup-paused title, because IsBackup is
        /// true for Sync.
        /// </summary>
        public string CurrentOperation
        {
            get
            {
                if (IsPaused)
                {
                    if (IsBackup)
                        return Strings.backup_paused_title;
                    return Strings.restore_paused_title;
                }
                if (IsCanceled)
                    return Strings.cancel_title;
                if (IsBackup)
                    return Strings.backup_in_progress_title;
                return Strings.restore_in_progress_title;
            }
        }

        private bool _isCanceled;
        /// <summary>
        /// Shared by all instances and filled lazily by HwndMainWindows.
        /// </summary>
        private static IntPtr _hwndMainWindows;

        public bool IsCanceled
        {
            get { return _isCanceled; }
            // Also raises CurrentOperation, whose text depends on the cancelled state.
            set { SetProperty(ref _isCanceled, value, "IsCanceled", "CurrentOperation"); }
        }

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        #endregion

        /// <summary>
        /// The save set name and operation type are attached to each user action logged by
        /// PauseView and StopView.
        /// </summary>
        public override object GetActionContext()
        {
            return new { BackupSetName = _saveSetName, BackupSetType = OperationType };
        }
    }
}
