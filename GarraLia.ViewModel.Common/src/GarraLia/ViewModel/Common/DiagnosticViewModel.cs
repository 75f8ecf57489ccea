namespace GarraLia.ViewModel.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using GarraLia.Common.Service;
    using GarraLia.Common.Utils.Win32;
    using GarraLia.Utils.Extensions.Core;
    using RemotingSharedLib;
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Preferences;
    using RemotingSharedLib.Business.SaveSetContent;
    using RemotingSharedLib.Remoting;
    using DashboardView;

    // ReSharper disable once UnusedMember.Global
    public class DiagnosticViewModel : TransfersBaseViewModel
    {
        /// <summary>Small file name</summary>
        private const string SmallFileName = "Small sample.dat";

        /// <summary>Large file name</summary>
        private const string LargeFileName = "Large sample.dat";

        /// <summary>Small file size</summary>
        private const int SmallFileSize = 1024;

        /// <summary>Large file size</summary>
        private const int LargeFileSize = 1024 * 1024 * 20;

        /// <summary>Save Set name</summary>
        public const string SaveSetName = "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}";

        #region Fields
        /// <summary>Model selector</summary>
        private readonly IViewModelSelector _modelSelector;

        /// <summary>Temporary source Save Set</summary>
        private SaveSetViewModelBase _saveSet;

        /// <summary>Remoting Save Set</summary>
        private IRemotingSaveSet _remotingSaveSet;

        /// <summary>Random</summary>
        private readonly Random _rnd;

        /// <summary>Wait event</summary>
        private readonly AutoResetEvent _waitEvent;

        /// <summary>Backup path</summary>
        private readonly string _backupPath = Path.Combine(Path.GetTempPath(), @"GarroTia Test\Sample");

        /// <summary>Restore path</summary>
        private readonly string _restorePath = Path.Combine(Path.GetTempPath(), @"GarroTia Test\Copy");

        /// <summary>Global progress of the test</summary>
        private int _globalProgress;

        #region Commands

        /// <summary>Command for canceling current test</summary>
        private GarroTiaCommandDelegate _stopTestCommand;

        /// <summary>Command for leaving view</summary>
        private GarroTiaCommandDelegate _cancelCommand;

        /// <summary>Command for running quick test</summary>
        private GarroTiaCommandDelegate _quickTestCommand;

        /// <summary>Command for running complete test</summary>
        private GarroTiaCommandDelegate _completeTestCommand;

        #endregion

        #region Diagnostic steps

        /// <summary>Display at first launch</summary>
        private bool _displayNotice;

        /// <summary>Diagnostic steps for currently selected test</summary>
        private ObservableCollection<DiagnosticStepViewModel> _currentSteps;

        /// <summary>Diagnostic steps for quick test</summary>
        private readonly ObservableCollection<DiagnosticStepViewModel> _quickTestSteps;

        /// <summary>Diagnostic steps for complete test</summary>
        private readonly ObservableCollection<DiagnosticStepViewModel> _completeTestSteps;

        #endregion

        #region Diagnostic statuses

        /// <summary>True if a test is in progress</summary>
        private bool _inProgress;

        /// <summary>True if teh view was canceled</summary>
        private bool _isCanceled;

        /// <summary>True if the user canceled current test</summary>
        private bool _cancelTest;

        /// <summary>Previous report</summary>
        private ReportInfoData _previousReport;

        #endregion

        #region Mtu step

        /// <summary>Negotiated MTU value</summary>
        private int _mtuValue;

        /// <summary>User defined MTU value</summary>
        private int _userMtuValue;

        /// <summary>Test MTU diagnostic step</summary>
        private readonly DiagnosticStepViewModel _mtuDiagnosticStepViewModel;

        #endregion

        #endregion
        /// <summary>Occurs when the test is completed</summary>
        private event EventHandler TestCompleted;

        /// <summary>Initialization</summary>
        /// <param name="modelSelector">Model selector</param>
        public DiagnosticViewModel(IViewModelSelector modelSelector)
            : base(modelSelector, OperationType.Diagnostic)
        {
            _modelSelector = modelSelector;
            // The fixed seed makes every run write the same sample bytes; comparison only needs
            // the restored copy to match the source, not unpredictable data.
            _rnd = new Random(-54218);
            // Auto-reset so each Set releases exactly one WaitOne in BackupFile or RestoreFiles;
            // both call Reset first to discard a signal left from an earlier operation.
            _waitEvent = new AutoResetEvent(false);
            _quickTestSteps = new ObservableCollection<DiagnosticStepViewModel>();
            _completeTestSteps = new ObservableCollection<DiagnosticStepViewModel>();

            DisplayNotice = true;

            // Kept in a field because SetMtuDiagnosticStep and DisplayResults read its status
            // after the run, and the same instance is shared by both step lists.
            _mtuDiagnosticStepViewModel = new DiagnosticStepViewModel { Name = Strings.backuptest_Mtu, Description = Strings.backuptest_Mtu_desc, StepFunc = MtuCheck, Group = StepGroup.Mtu, Operation = StepOperation.MtuCheck, Mandatory = true };

            _quickTestSteps.Add(new DiagnosticStepViewModel { Name = Strings.backuptest_createSaveSet, Description = Strings.backuptest_createSaveSet_desc, StepFunc = CreateTestSaveSet, Group = StepGroup.InitAndCleanup, Operation = StepOperation.Init });
            _quickTestSteps.Add(new DiagnosticStepViewModel { Name = Strings.backuptest_backupSmallFile, Description = Strings.backuptest_backupFile_desc, StepFunc = () => BackupFile(SmallFileName, SmallFileSize), Group = StepGroup.SmallFile, Operation = StepOperation.Backup });
            _quickTestSteps.Add(new DiagnosticStepViewModel { Name = Strings.backuptest_restoreSmallFile, Description = Strings.backuptest_restoreFile_desc, StepFunc = RestoreFiles, Group = StepGroup.SmallFile, Operation = StepOperation.Restore });
            _quickTestSteps.Add(new DiagnosticStepViewModel { Name = Strings.backuptest_compareSmallFile, Description = Strings.backuptest_compareFile_desc, StepFunc = () => CompareRestoredFile(SmallFileName), Group = StepGroup.SmallFile, Operation = StepOperation.FileCheck });
            // Captured before the MTU step is added, so the large-file steps are inserted after
            // the small-file comparison and before the MTU check and cleanup.
            var completeInsertionIndex = _quickTestSteps.Count;
            _quickTestSteps.Add(_mtuDiagnosticStepViewModel);
            // Cleanup is mandatory so the temporary save set and folders are removed even after
            // the user cancels.
            _quickTestSteps.Add(new DiagnosticStepViewModel { Name = Strings.backuptest_deleteSaveSet, Description = Strings.backuptest_deleteSaveSet_desc, StepFunc = () => Cleanup(false), Group = StepGroup.InitAndCleanup, Operation = StepOperation.Cleanup, Mandatory = true });

            // Copies the quick list so inserting the large-file steps leaves the quick test
            // untouched; the step objects themselves are shared, so their status is reset by
            // RunTests.
            _completeTestSteps = new ObservableCollection<DiagnosticStepViewModel>(_quickTestSteps);
            // With the quick list holding six steps the insertion index is 4, giving init, small
            // backup, restore, compare, large backup, restore, compare, MTU, cleanup.
            _completeTestSteps.Insert(completeInsertionIndex, new DiagnosticStepViewModel { Name = Strings.backuptest_backupLargeFile, Description = Strings.backuptest_backupFile_desc, StepFunc = () => BackupFile(LargeFileName, LargeFileSize), Group = StepGroup.LargeFile, Operation = StepOperation.Backup });
            _completeTestSteps.Insert(completeInsertionIndex + 1, new DiagnosticStepViewModel { Name = Strings.backuptest_restoreLargeFile, Description = Strings.backuptest_restoreFile_desc, StepFunc = RestoreFiles, Group = StepGroup.LargeFile, Operation = StepOperation.Restore });
            _completeTestSteps.Insert(completeInsertionIndex + 2, new DiagnosticStepViewModel { Name = Strings.backuptest_compareLargeFile, Description = Strings.backuptest_compareFile_desc, StepFunc = () => CompareRestoredFile(LargeFileName), Group = StepGroup.LargeFile, Operation = StepOperation.FileCheck });

            // Removed again in CloseView so a closed view no longer reacts when a test finishes.
            TestCompleted += DiagnosticCompleted;
        }

        #region Properties

        /// <summary>Gets or sets the value indicating whether the notice to be displayed at the first launch</summary>
        public bool DisplayNotice
        {
            get
            {
                return _displayNotice;
            }
            set
            {
                _displayNotice = value;
                OnPropertyChanged("DisplayNotice");
            }
        }

        /// <summary>Gets or sets the current steps</summary>
        public ObservableCollection<DiagnosticStepViewModel> Steps
        {
            get
            {
                return _currentSteps;
            }
            set
            {
                _currentSteps = value;
                // Choosing any test set hides the first-launch notice.
                DisplayNotice = false;
                OnPropertyChanged("Steps");
            }
        }

        /// <summary>Gets the global progress</summary>
        public override int GlobalProgress 
        {
            get
            {
                return _globalProgress;
            }
        }

        /// <summary>Sets global progress</summary>
        private void SetGlobalProgress(double value)
        {
            // Truncates toward zero, so 2 of 6 steps (33.33) shows as 33.
            _globalProgress = (int)value;
            OnPropertyChanged("GlobalProgress");
        }

        /// <summary>Gets the title of the view</summary>
        public override string Title
        {
            get
            {
                return Strings.backuptest_title;
            }
        }

        /// <summary>Gets or sets the current transfer</summary>
        public override ProgressionViewModel CurrentTransfer { get; set; }

        /// <summary>Gets a value indicating whether a test is in progress</summary>
        public override bool InProgress
        {
            get
            {
                return _inProgress;
            }
        }

        /// <summary>Sets the in progress state and refreshes the commands</summary>
        private void SetInProgress(bool value)
        {
            _inProgress = value;
            OnPropertyChanged("InProgress");
            // Command availability depends on InProgress; requery is forced on the UI thread
            // because this is also called from the worker thread.
            Application.Current.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
        }

        /// <summary>Gets the report of the current step</summary>
        public ReportInfoData CurrentStepReport
        {
            get
            {
                // Returns null while the first backup report is still the one captured before the
                // current step started, so a step is never credited with an older report.
                var report = _saveSet?.BackupsInfos.FirstOrDefault();
                if (report == _previousReport)
                    return null;
                return report;
            }
        }

        /// <summary>Gets a value indicating whether CurrentTransfer is Diagnostic</summary>
        public override bool IsDiagnostics
        {
            get { return true; }
        }

        #region Commands

        /// <summary>Gets the product name</summary>
        public string ProductName
        {
            get
            {
                return _modelSelector.ProductName;
            }
        }

        /// <summary>Gets the command for sopping current test</summary>
        public ICommand StopTestCommand
        {
            get
            {
                if (_stopTestCommand == null)
                {
                    _stopTestCommand = new GarroTiaCommandDelegate(HistoryCommand.CancelBackup.ToString());
                    _stopTestCommand.CanExecuteTargets += () => InProgress;
                    _stopTestCommand.ExecuteTargets += StopTest;
                }
                return _stopTestCommand;
            }
        }

        /// <summary>Stops currently implemented diagnostic test</summary>
        private void StopTest()
        {
            _cancelTest = true;
            LogUserAction(DiagnosticAction.Cancel);
            // Both are requested because the running step may be either a backup or a restore; the
            // null check covers a stop before the save set exists.
            _remotingSaveSet?.CancelBackup();
            _remotingSaveSet?.CancelRestore();
        }

        /// <summary>Gets the command for left diagnostic</summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new GarroTiaCommandDelegate(HistoryCommand.FilterTransfersAll.ToString());
                    _cancelCommand.ExecuteTargets += Cancel;
                }
                return _cancelCommand;
            }
        }

        /// <summary>Cancel current test and return to previous page</summary>
        private void Cancel()
        {
            if (!InProgress)
            {
                CloseView();
                return;
            }
            // The view is closed from DiagnosticCompleted once the worker finishes, not here, so
            // the mandatory cleanup still runs.
            _isCanceled = true;
            StopTest();
        }

        /// <summary>Gets the command for quick test</summary>
        public ICommand QuickTestCommand
        {
            get
            {
                if (_quickTestCommand == null)
                {
                    _quickTestCommand = new GarroTiaCommandDelegate(HistoryCommand.ResetFilters.ToString());
                    _quickTestCommand.CanExecuteTargets += () => !InProgress;
                    _quickTestCommand.ExecuteTargets += RunQuickTest;
                }
                return _quickTestCommand;
            }
        }

        /// <summary>Runs quick test</summary>
        private void RunQuickTest()
        {
            RunTests(_quickTestSteps);
            LogUserAction(DiagnosticAction.RunQuickTest);
        }

        /// <summary>Gets the command for complete test</summary>
        public ICommand CompleteTestCommand
        {
            get
            {
                if (_completeTestCommand == null)
                {
                    _completeTestCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowLogFile.ToString());
                    _completeTestCommand.CanExecuteTargets += () => !InProgress;
                    _completeTestCommand.ExecuteTargets += RunCompleteTest;
                }
                return _completeTestCommand;
            }
        }

        /// <summary>Runs complete test</summary>
        private void RunCompleteTest()
        {
            RunTests(_completeTestSteps);
            LogUserAction(DiagnosticAction.RunCompleteTest);
        }

        #endregion

        #endregion

        /// <summary>Runs diagnostic test</summary>
        private void RunTests(ObservableCollection<DiagnosticStepViewModel> testSteps)
        {
            // Setting Steps before starting ensures the worker thread snapshots the right list.
            Steps = testSteps;
            _cancelTest = false;
            SetInProgress(true);
            foreach (var testStep in testSteps)
            {
                testStep.Status = StepStatus.Waiting;
                testStep.Successful = false;
            }
            // Runs off the UI thread because each step blocks on _waitEvent until the remote
            // operation ends.
            ThreadPool.QueueUserWorkItem(state => RunTestsThread());
        }

        #region Executed tests

        /// <summary>Occurs at the end of a test</summary>
        private void DiagnosticCompleted(object sender, EventArgs e)
        {
            if (_isCanceled)
                CloseView();
        }

        /// <summary>Closes the view</summary>
        private void CloseView()
        {
            ClearDiagnosticFirstRun();
            TestCompleted -= DiagnosticCompleted;
            // Only clears the selector if it still points at this view, so a view shown since is
            // not removed.
            if (_modelSelector.TransfersViewModel == this)
                _modelSelector.TransfersViewModel = null;
        }

        /// <summary>Clear IsDiagnosticFirstRun preference</summary>
        private void ClearDiagnosticFirstRun()
        {
            if (_modelSelector.RemotingClientInstance.LocalApplicationPref.IsDiagnosticFirstRun)
            {
                _modelSelector.RemotingClientInstance.SetPreferencesDiagnosticFirstRun(false);
            }
        }

        #region Remoting events

        /// <summary>Register remoting events</summary>
        private void RegisterRemotingEvents()
        {
            _modelSelector.RemotingClientInstance.onUIBackupEnded += RemotingClientInstanceOnUiBackupEnded;
            _modelSelector.RemotingClientInstance.onUIRestoreEnded += RemotingClientInstanceOnUiRestoreEnded;
        }

        /// <summary>Unregister remoting events</summary>
        private void UnRegisterRemotingEvents()
        {
            _modelSelector.RemotingClientInstance.onUIBackupEnded -= RemotingClientInstanceOnUiBackupEnded;
            _modelSelector.RemotingClientInstance.onUIRestoreEnded -= RemotingClientInstanceOnUiRestoreEnded;
        }

        /// <summary>Occurs at the end of a restore operation</summary>
        /// <param name="e">Event arguments</param>
        private void RemotingClientInstanceOnUiRestoreEnded(ProgressTransferArgs e)
        {
            // Events for other save sets are ignored so a concurrent transfer cannot release the
            // wait.
            if (e.SaveSetName == SaveSetName)
                _waitEvent.Set();
        }

        /// <summary>Occurs at the end of a backup operation</summary>
        /// <param name="e">Event arguments</param>
        private void RemotingClientInstanceOnUiBackupEnded(ProgressTransferArgs e)
        {
            if (e.SaveSetName == SaveSetName)
                _waitEvent.Set();
        }

        #endregion

        /// <summary>Thread main method</summary>
        private void RunTestsThread()
        {
            // Clone array to check if could change while loop at the same time
            var currentSteps = Steps.ToArray();
            // Counts every step, including skipped ones, so progress still reaches 100 after a
            // cancel.
            var done = 0;

            // Registered before the first step so no end event of the test save set can be missed.
            RegisterRemotingEvents();
            foreach (var step in currentSteps)
            {
                try
                {
                    // Allows to run mandatory when test is canceled
                    if (!_cancelTest || step.Mandatory)
                    {
                        // Snapshot of the latest report so CurrentStepReport can tell whether this
                        // step produced a new one.
                        _previousReport = _saveSet?.BackupsInfos.FirstOrDefault();
                        step.Start();
                        step.Successful = step.StepFunc();
                    }
                }
                catch (Exception ex)
                {
                    step.Successful = false;
                    step.ErrorMessage = ex.Message;
                }

                // A step skipped by cancellation keeps Successful false and shows Failed until
                // overridden just below.
                step.Status = step.Successful ? StepStatus.Succeeded : StepStatus.Failed;
                step.Report = CurrentStepReport;

                // Display Canceled report
                if (_cancelTest && !step.Mandatory)
                    step.Status = StepStatus.Canceled;

                done++;
                // Divides by Steps.Count, which matches the array length because the same list is
                // the source of the copy.
                SetGlobalProgress(done * 100.0 / Steps.Count);
            }
            // Runs after all steps so the MTU status can reflect backup and restore results.
            SetMtuDiagnosticStep(currentSteps);
            UnRegisterRemotingEvents();
            AnalyzeResults(currentSteps);
            SetGlobalProgress(0);
            SetInProgress(false);
            // Raised last so CloseView happens only after the results have been handled.
            TestCompleted?.Invoke(this, null);
        }

        /// <summary>Set MTU diagnostic step.</summary>
        /// <param name="testSteps">Diagnostic steps of current test(s)</param>
        private void SetMtuDiagnosticStep(IEnumerable<DiagnosticStepViewModel> testSteps)
        {
            // Done in the case this step fails
            if (!_mtuDiagnosticStepViewModel.Successful)
                return;

            // A connected adapter MTU above the preferred value with all transfers passing only
            // warns; with any failure the next check marks the step failed.
            if (testSteps.Where(step => step.Operation.In(StepOperation.Backup, StepOperation.Restore)).All(step => step.Successful) && (_userMtuValue > _mtuValue))
            {
                // No error in backup and restore tests. Custom MTU limit has been detected. 
                _mtuDiagnosticStepViewModel.Status = StepStatus.Warning;
            }
            if (testSteps.Where(step => step.Operation.In(StepOperation.Backup, StepOperation.Restore)).Any(step => !step.Successful) && (_userMtuValue > _mtuValue))
            {
                // Error in backup or restore test(s). Custom MTU limit has been detected. 
                _mtuDiagnosticStepViewModel.Status = StepStatus.Failed;
            }
        }

        /// <summary>Gets the test result</summary>
        /// <param name="testSteps">Diagnostic steps of current test(s)</param>
        private void AnalyzeResults(IEnumerable<DiagnosticStepViewModel> testSteps)
        {
            var testSucceeded = true;
            // Always false since upload limit is no longer used
            var uploadLimit = false;

            // A test succeeds only when every step in every group succeeded; a group with no steps
            // in this test counts as passed.
            foreach (StepGroup currentGroup in Enum.GetValues(typeof(StepGroup)))
            {
                var groupResult = testSteps.Where(s => s.Group == currentGroup);
                testSucceeded = testSucceeded && groupResult.All(step => step.Successful);
            }

            // Cancelled runs show no result dialog.
            if (!_cancelTest)
                DisplayResults(testSucceeded, uploadLimit);
        }

        /// <summary>Show the test result</summary>
        /// <param name="testSucceeded">True if tests have succeeded</param>
        /// <param name="uploadLimit">True if upload limit has been detected</param>
        private void DisplayResults(bool testSucceeded, bool uploadLimit)
        {
            // Called from the worker thread; the dialog and navigation must run on the UI
            // dispatcher.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => DisplayResults(testSucceeded, uploadLimit));
                return;
            }

            _modelSelector.GotoView(this, MenuItems.TransfersView);
            if (testSucceeded)
            {
                // Any MTU status other than Succeeded here means the Warning set when the adapter
                // MTU exceeds the preferred one.
                if (_mtuDiagnosticStepViewModel.Status == StepStatus.Succeeded)
                {
                    // No MTU problem detected
                    GetService<IDialogService>().ShowMessage(Strings.backup_test_Success, Strings.backuptest_title, MessageBoxButton.OK, MessageType.Information);
                    return;
                }
                // Custom MTU limit
                var confirmationMessage = string.Format(Strings.backup_test_Success_Warning, _userMtuValue, _mtuValue);
                // Values are passed as current adapter MTU then preferred MTU, in that order, into
                // the message format.
                if (GetService<IDialogService>().ShowMessage(confirmationMessage, Strings.backuptest_title, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.Yes)
                    _modelSelector.RemotingClientInstance.SetConnectedAdapterMtu(_mtuValue);
            }
            else
            {
                // Equal values mean the failure is not tied to MTU, so no change is offered.
                if (_mtuValue == _userMtuValue)
                {
                    // No custom MTU limit
                    var messageType = uploadLimit ? Strings.backup_test_Fail2 : Strings.backup_test_Fail1;
                    GetService<IDialogService>().ShowMessage(messageType, Strings.backuptest_title, MessageBoxButton.OK, MessageType.Error);
                    return;
                }
                // Custom MTU limit
                var confirmationMessage = string.Format(Strings.backup_test_Success_Fail, _userMtuValue, _mtuValue );
                if (GetService<IDialogService>().ShowMessage(confirmationMessage, Strings.backuptest_title, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.Yes)
                    _modelSelector.RemotingClientInstance.SetConnectedAdapterMtu(_mtuValue);
            }
        }

        /// <summary>Clean up test environmental variables.</summary>
        /// <param name="createTempFolder">If true, the temporary folder will be created</param>
        /// <returns>True if operations have succeeded</returns>
        private bool Cleanup(bool createTempFolder)
        {
            bool result;
            try
            {
                // Folders are removed before the save set so no stale sample or restored file
                // remains for a new run.
                if (Directory.Exists(_backupPath))
                    Directory.Delete(_backupPath, true);
                if (Directory.Exists(_restorePath))
                    Directory.Delete(_restorePath, true);
                result = DeleteTestSaveSet();
                if (createTempFolder)
                    Directory.CreateDirectory(_backupPath);
            }
            catch
            {
                // Any I/O or remoting error makes the cleanup step report failure instead of
                // stopping the run.
                result = false;
            }
            return result;
        }

        /// <summary>Creates a test Save Set</summary>
        /// <returns>True if the Save Set has been created</returns>
        private bool CreateTestSaveSet()
        {
            // Removes leftovers of an interrupted earlier run, including a save set with the same
            // fixed name, and recreates the empty source folder.
            Cleanup(true);
            _saveSet = _modelSelector.SaveSetList.AddSaveSet(SaveSetName, false, SaveSetStorageType.Online, string.Empty, SaveSetType.DEFAULT);
            if (_saveSet != null)
            {
                // Preferences are read, changed and assigned back before saving, so the change is
                // applied to the save set.
                var prefs = _saveSet.RemotingSaveSet.SaveSetPreferences;
                prefs.SaveOpenFiles = false;
                _saveSet.RemotingSaveSet.SaveSetPreferences = prefs;
                _saveSet.RemotingSaveSet.SavePreferences();
                _remotingSaveSet = _saveSet.RemotingSaveSet;
            }
            // Returns true even if the save set was not created; later steps then fail when they
            // use it.
            return true;
        }

        /// <summary>Sets the source files</summary>
        /// <param name="filePath">File path</param>
        private void SetSaveSetSelection(string filePath)
        {
            var selection = new List<ISelectionItem> { new SelectionItem(filePath, FileAttributeType.AnyFile) };
            _remotingSaveSet.SetBackupSelection(selection);
        }

        /// <summary>Deletes the test Save Set</summary>
        /// <returns>True if the Save Set has been deleted, or if it does not exist</returns>
        private bool DeleteTestSaveSet()
        {
            // Looked up by the fixed name so a save set left by an earlier session is found too.
            var testSaveSet = _modelSelector.RemotingClientInstance.GetSaveSets(true).FirstOrDefault(s => s.Name == SaveSetName);
            if (testSaveSet != null)
            {
                try
                {
                    _modelSelector.RemotingClientInstance.DeleteSaveSet(testSaveSet.Id, testSaveSet.Name);
                    _saveSet = null;
                    if (Directory.Exists(_backupPath))
                        Directory.Delete(_backupPath, true);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Backup file</summary>
        /// <param name="fileName">File name</param>
        /// <param name="size">Size</param>
        /// <returns>True if the operation has succeeded</returns>
        private bool BackupFile(string fileName, int size)
        {
            var saveSetFile = Path.Combine(_backupPath, fileName);
            // Each backup adds a new file to the same folder, so the selection is reset to just
            // this file.
            CreateFile(saveSetFile, size, _rnd);
            SetSaveSetSelection(saveSetFile);

            _waitEvent.Reset();
            _remotingSaveSet.Backup(SharedConstants.ManualTaskId);
            // Blocks until the end event for the test save set; cancelling the backup also ends
            // it.
            _waitEvent.WaitOne();
            _saveSet.Refresh();
            // Reads the report only after Refresh so the new backup result is visible.
            return CurrentStepReport != null && CurrentStepReport.Succeeded;
        }

        /// <summary>Restore last snapshot</summary>
        /// <returns>True if the operation has succeeded</returns>
        private bool RestoreFiles()
        {
            var snapshot = _remotingSaveSet.GetLastSnapshot();
            if (snapshot == null)
                throw new InvalidOperationException("No snapshot found");

            var restoreOptions = new RestoreOptions
            {
                IsManualPath = false,
                RestoreRule = RestoreRule.Normal,
                SnapshotId = snapshot.Id,
                SnapshotHash = snapshot.Hash,
                Selection = _remotingSaveSet.GetSelectionsWithFilters()
            };
            // The source folder is moved away so the restore, which does not use a manual path,
            // recreates the files at their original location for comparison.
            if (Directory.Exists(_restorePath))
                Directory.Delete(_restorePath, true);
            // After the move the backed-up original lives under _restorePath and the restored copy
            // under _backupPath.
            Directory.Move(_backupPath, _restorePath);

            _waitEvent.Reset();
            _remotingSaveSet.Restore("", restoreOptions);
            _waitEvent.WaitOne();
            _saveSet.Refresh();
            return CurrentStepReport != null && CurrentStepReport.Succeeded;
        }

        /// <summary>Compare files</summary>
        /// <param name="fileName">File name</param>
        private bool CompareRestoredFile(string fileName)
        {
            var saveSetFile = Path.Combine(_backupPath, fileName);
            var restoreFile = Path.Combine(_restorePath, fileName);
            // Throwing lets RunTestsThread record the message on the step as its error.
            if (!File.Exists(restoreFile))
                throw new InvalidOperationException("Restored file not found");
            if (!File.Exists(saveSetFile))
                throw new InvalidOperationException("Source file not found");

            return FileEquals(saveSetFile, restoreFile);
        }

        /// <summary> Mtu negociation check </summary>
        /// <returns>True if the operation has succeeded</returns>
        private bool MtuCheck()
        {
            // Both values are read in the same step so later comparisons use a consistent pair.
            _mtuValue = _modelSelector.RemotingClientInstance.GetPreferredMtu();
            _userMtuValue = _modelSelector.RemotingClientInstance.GetConnectedAdapterMtu();
            return true;
        }
        #endregion

        #region Utils
        /// <summary>Returns true if the two files are equal</summary>
        /// <param name="fileName1">File 1</param>
        /// <param name="fileName2">File 2</param>
        /// <returns>true if the contents of the file 1 is equal to the one of the file 2</returns>
        private static bool FileEquals(string fileName1, string fileName2)
        {
            // Both files are opened with default sharing; the files must not be held open by
            // another writer.
            using (var file1 = new FileStream(fileName1, FileMode.Open))
                using (var file2 = new FileStream(fileName2, FileMode.Open))
                return StreamEquals(file1, file2);
        }

        /// <summary>Returns true if the two streams are equal</summary>
        /// <param name="stream1">Steam 1</param>
        /// <param name="stream2">Stream 2</param>
        /// <returns>True if the contents of the two streams are equal</returns>
        private static bool StreamEquals(Stream stream1, Stream stream2)
        {
            var buffer = new byte[SmallFileSize*2];
            var buffer1 = new byte[SmallFileSize * 2];

            while (true)
            {
                // Reads up to 2048 bytes per pass; differing counts are treated as unequal even
                // though a short read could occur on equal data.
                var count = stream1.Read(buffer, 0, SmallFileSize*2);
                var count1 = stream2.Read(buffer1, 0, SmallFileSize*2);

                if (count != count1)
                    return false;

                // Both streams ended at the same time after all previous chunks matched.
                if (count == 0)
                    return true;

                if (!buffer.Take(count).SequenceEqual(buffer1.Take(count1)))
                    return false;
            }
        }

        /// <summary>Create a new file with random content</summary>
        /// <param name="filename">File name</param>
        /// <param name="size">File size</param>
        /// <param name="rnd">Generator of random numbers</param>
        private static void CreateFile(string filename, int size, Random rnd)
        {
            using (var fs = File.Create(filename))
                WriteRandomBytes(rnd, size, fs);
        }

        /// <summary>Writes random bytes in a stream</summary>
        /// <param name="rnd">Generator of random numbers</param>
        /// <param name="size">Size to write</param>
        /// <param name="fs">Stream for random bytes</param>
        private static void WriteRandomBytes(Random rnd, int size, Stream fs)
        {
            var buffer = new byte[SmallFileSize];
            while (size > 0)
            {
                // The last chunk is trimmed: a 1024-byte file writes one full buffer, a 20 MB file
                // writes 20480 buffers.
                var currentSize = Math.Min(buffer.GetLength(0), size);
                rnd.NextBytes(buffer);
                fs.Write(buffer, 0, currentSize);
                size -= currentSize;
            }
        }

        /// <summary>Occurs when the view leaves the page</summary>
        public override void OnExit()
        {
            // During a run or a pending cancel the worker closes the view itself when the test
            // ends.
            if (!_inProgress && !_isCanceled && _modelSelector.CurrentViewModel == this)
            {
                CloseView();
            }
        }

        /// <summary>Logs user actions into History</summary>
        /// <param name="action">User action</param>
        private void LogUserAction(DiagnosticAction action)
        {
            object parameters = new { Action = action };
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.History, parameters);
        }

        /// <summary>User action in diagnostic</summary>
        private enum DiagnosticAction
        {
            /// <summary>Quick test has been run</summary>
            RunQuickTest,
            /// <summary>Complete test has been run</summary>
            RunCompleteTest,
            /// <summary>View has been cancelled</summary>
            Cancel
        }
        #endregion
    }
}
