/*
 * Runs a self-contained backup and restore diagnostic through the remoting client and reports the
 * outcome. The constructor builds two ordered step lists, and the quick or complete command hands
 * one of them to RunTests. RunTests queues a thread-pool worker that runs each step's function in
 * turn. Backup and restore steps block on an AutoResetEvent until the remoting client reports that
 * the test save set has finished. The steps share the test save set, two temp folders and the MTU
 * readings, so they must run in list order. At the end the results are written to XML, shown in
 * dialogs on the UI thread and sent to the remoting client.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using GarroTia.Common;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Information;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Core;
using GarroTia.Utils.Network.JramEncrypter;
using GarroTia.ViewModel.Common.BackupSets;
using GarroTia.ViewModel.Common.Dashboard;
using GarroTia.ViewModel.Common.DashboardView;
using Microsoft.Practices.ServiceLocation;
using GarraLia.Localization;
using OperatingSystem = GarroTia.RemotingSharedLib.Business.Information.OperatingSystem;

// ReSharper disable once CheckNamespace
namespace GarroTia.ViewModel.Common
{
    public class DiagnosticViewModel : TransfersBaseViewModel
    {
        /// <summary>
        /// Actions recorded through LogUserAction when the user starts a test or cancels one.
        /// </summary>
        private enum DiagnosticAction
        {
            RunQuickTest,
            RunCompleteTest,
            Cancel
        }

        private const string SmallFileName = "Small sample.dat";
        private const string LargeFileName = "Large sample.dat";
        /// <summary>
        /// Size in bytes of the quick-test sample, written as a single 1024-byte buffer.
        /// </summary>
        private const int SmallFileSize = 1024;
        /// <summary>
        /// Size in bytes of the complete-test sample: 20 × 1024 × 1024, which WriteRandomBytes
        /// writes as 20480 buffers.
        /// </summary>
        private const int LargeFileSize = 20971520;
        /// <summary>
        /// Name of the temporary save set. It is used to filter the remoting end events and to find
        /// the save set again when deleting it.
        /// </summary>
        public const string SaveSetName = "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}";
        /// <summary>
        /// The sample files are written to this folder and backed up from it. Before a restore,
        /// RestoreFiles moves the whole folder to the copy folder.
        /// </summary>
        private readonly string _backupPath = Path.Combine(Path.GetTempPath(), @"GarroTia Test\Sample");
        private readonly string _restorePath = Path.Combine(Path.GetTempPath(), @"GarroTia Test\Copy");
        private readonly IViewModelSelector _modelSelector;
        private SaveSetViewModelBase _saveSet;
        private IRemotingSaveSet _remotingSaveSet;
        /// <summary>
        /// The seed is fixed, so each instance generates the same sequence of sample bytes.
        /// </summary>
        private readonly Random _rnd;
        /// <summary>
        /// Set by the remoting backup-ended and restore-ended handlers. The worker thread waits on
        /// it, and each signal releases exactly one wait.
        /// </summary>
        private readonly AutoResetEvent _waitEvent;
        private int _globalProgress;
        private GarroTiaCommandDelegate _stopTestCommand;
        private GarroTiaCommandDelegate _cancelCommand;
        private GarroTiaCommandDelegate _quickTestCommand;
        private GarroTiaCommandDelegate _completeTestCommand;
        private event EventHandler TestCompleted;
        private ObservableCollection<DiagnosticStepViewModel> _currentSteps;
        private readonly ObservableCollection<DiagnosticStepViewModel> _quickTestSteps;
        private readonly ObservableCollection<DiagnosticStepViewModel> _completeTestSteps;
        private bool _inProgress;
        private bool _isCanceled;
        private bool _cancelTest;
        /// <summary>
        /// The report that was first in BackupsInfos before the current step ran. CurrentStepReport
        /// uses it to tell whether the step produced a new report.
        /// </summary>
        private ReportInfoData _previousReport;
        private bool _displayNotice;
        /// <summary>
        /// _mtuValue holds the preferred MTU and _userMtuValue holds the connected adapter's MTU.
        /// Both are filled by MtuCheck and compared once all steps have run.
        /// </summary>
        private int _mtuValue;
        private int _userMtuValue;
        private readonly DiagnosticStepViewModel _mtuDiagnosticStepViewModel;

        public DiagnosticViewModel(IViewModelSelector modelSelector)
            : base(modelSelector, OperationType.Diagnostic)
        {
            _modelSelector = modelSelector;
            _rnd = new Random(-54218);
            _waitEvent = new AutoResetEvent(false);

            _quickTestSteps = new ObservableCollection<DiagnosticStepViewModel>();
            _completeTestSteps = new ObservableCollection<DiagnosticStepViewModel>();

            DisplayNotice = true;

            // This one step instance is kept in a field because SetMtuDiagnosticStep and
            // DisplayResults read its state after the run, whether or not it is in the step lists.
            _mtuDiagnosticStepViewModel =
                new DiagnosticStepViewModel
                {
                    Name = Strings.backuptest_Mtu,
                    Description = Strings.backuptest_Mtu_desc,
                    StepFunc = MtuCheck,
                    Group = StepGroup.Mtu,
                    Operation = StepOperation.MtuCheck,
                    Mandatory = true
                };

            _quickTestSteps.Add(new DiagnosticStepViewModel
            {
                Name = Strings.backuptest_createSaveSet,
                Description = Strings.backuptest_createSaveSet_desc,
                StepFunc = CreateTestSaveSet,
                Group = StepGroup.InitAndCleanup,
                Operation = StepOperation.Init
            });
            _quickTestSteps.Add(new DiagnosticStepViewModel
            {
                Name = Strings.backuptest_backupSmallFile,
                Description = Strings.backuptest_backupFile_desc,
                StepFunc = () => BackupFile(SmallFileName, SmallFileSize),
                Group = StepGroup.SmallFile,
                Operation = StepOperation.Backup
            });
            _quickTestSteps.Add(new DiagnosticStepViewModel
            {
                Name = Strings.backuptest_restoreSmallFile,
                Description = Strings.backuptest_restoreFile_desc,
                StepFunc = RestoreFiles,
                Group = StepGroup.SmallFile,
                Operation = StepOperation.Restore
            });
            _quickTestSteps.Add(new DiagnosticStepViewModel
            {
                Name = Strings.backuptest_compareSmallFile,
                Description = Strings.backuptest_compareFile_desc,
                StepFunc = () => CompareRestoredFile(SmallFileName),
                Group = StepGroup.SmallFile,
                Operation = StepOperation.FileCheck
            });

            // Marks the position right after the small-file compare step. With four steps added so
            // far, index is 4, and the complete test inserts its large-file steps at positions 4,
            // 5 and 6.
            var index = _quickTestSteps.Count;

            // On Server 2012 R2 and Windows 8.1 the MTU step is left out and marked Succeeded in
            // advance. MtuCheck then never runs, both MTU values stay equal, and DisplayResults
            // shows only the plain success or failure message.
            if (!OSHelperProxy.SystemVersion.In(OperatingSystem.Server2012R2, OperatingSystem.Win81))
            {
                _quickTestSteps.Add(_mtuDiagnosticStepViewModel);
            }
            else
            {
                _mtuDiagnosticStepViewModel.Status = StepStatus.Succeeded;
            }

            _quickTestSteps.Add(new DiagnosticStepViewModel
            {
                Name = Strings.backuptest_deleteSaveSet,
                Description = Strings.backuptest_deleteSaveSet_desc,
                StepFunc = () => Cleanup(false),
                Group = StepGroup.InitAndCleanup,
                Operation = StepOperation.Cleanup,
                Mandatory = true
            });

            // The copy shares the same step instances as the quick list. Running either test
            // therefore resets and updates the common steps in both lists.
            _completeTestSteps = new ObservableCollection<DiagnosticStepViewModel>(_quickTestSteps);
            // Complete order: create, small backup/restore/compare, large backup/restore/compare,
            // then the MTU step if added, then cleanup last.
            _completeTestSteps.Insert(index, new DiagnosticStepViewModel
            {
                Name = Strings.backuptest_backupLargeFile,
                Description = Strings.backuptest_backupFile_desc,
                StepFunc = () => BackupFile(LargeFileName, LargeFileSize),
                Group = StepGroup.LargeFile,
                Operation = StepOperation.Backup
            });
            _completeTestSteps.Insert(index + 1, new DiagnosticStepViewModel
            {
                Name = Strings.backuptest_restoreLargeFile,
                Description = Strings.backuptest_restoreFile_desc,
                StepFunc = RestoreFiles,
                Group = StepGroup.LargeFile,
                Operation = StepOperation.Restore
            });
            _completeTestSteps.Insert(index + 2, new DiagnosticStepViewModel
            {
                Name = Strings.backuptest_compareLargeFile,
                Description = Strings.backuptest_compareFile_desc,
                StepFunc = () => CompareRestoredFile(LargeFileName),
                Group = StepGroup.LargeFile,
                Operation = StepOperation.FileCheck
            });

            // Detached again in CloseView, so a test that finishes after the view has closed does
            // not trigger a second close.
            TestCompleted += DiagnosticCompleted;
        }

        public bool DisplayNotice
        {
            get { return _displayNotice; }
            set
            {
                _displayNotice = value;
                OnPropertyChanged("DisplayNotice");
            }
        }

        /// <summary>
        /// Assigning a step list hides the opening notice, because a test is about to run.
        /// </summary>
        public ObservableCollection<DiagnosticStepViewModel> Steps
        {
            get { return _currentSteps; }
            set
            {
                _currentSteps = value;
                DisplayNotice = false;
                OnPropertyChanged("Steps");
            }
        }

        public override int GlobalProgress
        {
            get { return _globalProgress; }
        }

        /// <summary>
        /// The value is truncated to an int. For example, 33.33 percent is shown as 33.
        /// </summary>
        private void SetGlobalProgress(double value)
        {
            _globalProgress = (int)value;
            OnPropertyChanged("GlobalProgress");
        }

        public override string Title { get { return Strings.backuptest_title; } }

        public override ProgressionViewModel CurrentTransfer { get; set; }

        public override bool InProgress
        {
            get { return _inProgress; }
        }

        /// <summary>
        /// This is also called from the worker thread, so the command re-query is pushed to the UI
        /// dispatcher. That lets the start and stop commands refresh their enabled state.
        /// </summary>
        private void SetInProgress(bool value)
        {
            _inProgress = value;
            OnPropertyChanged("InProgress");
            Application.Current.Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
        }

        /// <summary>
        /// Returns the first entry of BackupsInfos, or null when that entry equals the one captured
        /// before the current step. A step that produced no new report therefore reads as having
        /// none.
        /// </summary>
        public ReportInfoData CurrentStepReport
        {
            get
            {
                var report = _saveSet?.BackupsInfos.FirstOrDefault();

                return report == _previousReport ? null : report;
            }
        }

        public override bool IsDiagnostics { get { return true; } }

        public string ProductName
        {
            get { return _modelSelector.ProductName; }
        }

        /// <summary>
        /// Created lazily on first access. It can execute only while a test is running.
        /// </summary>
        public ICommand StopTestCommand
        {
            get
            {
                if (_stopTestCommand == null)
                {
                    _stopTestCommand = new GarroTiaCommandDelegate(HistoryCommand.StopSave.ToString());
                    _stopTestCommand.CanExecuteTargets += () => InProgress;
                    _stopTestCommand.ExecuteTargets += StopTest;
                }
                return _stopTestCommand;
            }
        }

        /// <summary>
        /// Setting _cancelTest makes the worker skip every remaining non-mandatory step. Cancelling
        /// both the backup and the restore covers whichever operation is currently in flight.
        /// </summary>
        private void StopTest()
        {
            _cancelTest = true;

            LogUserAction(DiagnosticAction.Cancel);

            if (_remotingSaveSet != null)
            {
                _remotingSaveSet.CancelBackup();
                _remotingSaveSet.CancelRestore();
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new GarroTiaCommandDelegate(HistoryCommand.Cancel.ToString());
                    _cancelCommand.ExecuteTargets += Cancel;
                }
                return _cancelCommand;
            }
        }

        /// <summary>
        /// When no test is running, the view closes at once. During a run, the test is only
        /// stopped, and DiagnosticCompleted closes the view after the worker finishes.
        /// </summary>
        private void Cancel()
        {
            if (!InProgress)
            {
                CloseView();
            }
            else
            {
                _isCanceled = true;
                StopTest();
            }
        }

        /// <summary>
        /// Quick and complete tests can be started only while no test is running.
        /// </summary>
        public ICommand QuickTestCommand
        {
            get
            {
                if (_quickTestCommand == null)
                {
                    _quickTestCommand = new GarroTiaCommandDelegate(HistoryCommand.StartSave.ToString());
                    _quickTestCommand.CanExecuteTargets += () => !InProgress;
                    _quickTestCommand.ExecuteTargets += RunQuickTest;
                }
                return _quickTestCommand;
            }
        }

        private void RunQuickTest()
        {
            RunTests(_quickTestSteps);
            LogUserAction(DiagnosticAction.RunQuickTest);
        }

        public ICommand CompleteTestCommand
        {
            get
            {
                if (_completeTestCommand == null)
                {
                    _completeTestCommand = new GarroTiaCommandDelegate(HistoryCommand.StartRestore.ToString());
                    _completeTestCommand.CanExecuteTargets += () => !InProgress;
                    _completeTestCommand.ExecuteTargets += RunCompleteTest;
                }
                return _completeTestCommand;
            }
        }

        private void RunCompleteTest()
        {
            RunTests(_completeTestSteps);
            LogUserAction(DiagnosticAction.RunCompleteTest);
        }

        /// <summary>
        /// Every step in the chosen list is reset to Waiting and unsuccessful before the worker is
        /// queued. This keeps results from an earlier run from leaking into the new one.
        /// </summary>
        private void RunTests(ObservableCollection<DiagnosticStepViewModel> testSteps)
        {
            Steps = testSteps;
            _cancelTest = false;
            SetInProgress(true);
            foreach (var step in testSteps)
            {
                step.Status = StepStatus.Waiting;
                step.Successful = false;
            }
            ThreadPool.QueueUserWorkItem(state => RunTestsThread());
        }

        private void DiagnosticCompleted(object sender, EventArgs e)
        {
            if (_isCanceled)
            {
                CloseView();
            }
        }

        /// <summary>
        /// Clears the first-run flag, detaches the completion handler, and releases the selector's
        /// transfers view only if it still points to this instance.
        /// </summary>
        private void CloseView()
        {
            ClearDiagnosticFirstRun();

            TestCompleted -= DiagnosticCompleted;
            if (_modelSelector.TransfersViewModel == this)
            {
                _modelSelector.TransfersViewModel = null;
            }
        }

        /// <summary>
        /// The preferences are saved only when the flag actually changes.
        /// </summary>
        private void ClearDiagnosticFirstRun()
        {
            if (_modelSelector.RemotingClientInstance.ApplicationPreferences.Local.IsDiagnosticFirstRun)
            {
                _modelSelector.RemotingClientInstance.ApplicationPreferences.Local.IsDiagnosticFirstRun = false;
                _modelSelector.RemotingClientInstance.SavePreferences();
            }
        }

        private void RegisterRemotingEvents()
        {
            _modelSelector.RemotingClientInstance.onUIBackupEnded += RemotingClientInstanceOnUiBackupEnded;
            _modelSelector.RemotingClientInstance.onUIRestoreEnded += RemotingClientInstanceOnUiRestoreEnded;
        }

        private void UnRegisterRemotingEvents()
        {
            _modelSelector.RemotingClientInstance.onUIBackupEnded -= RemotingClientInstanceOnUiBackupEnded;
            _modelSelector.RemotingClientInstance.onUIRestoreEnded -= RemotingClientInstanceOnUiRestoreEnded;
        }

        /// <summary>
        /// The remoting client raises this event for every save set. Only the diagnostic save set
        /// releases the waiting worker.
        /// </summary>
        private void RemotingClientInstanceOnUiRestoreEnded(object sender, EventArgs e)
        {
            var savesetLog = sender as ISaveSet;
            if (savesetLog != null && savesetLog.SaveSetName == SaveSetName)
            {
                _waitEvent.Set();
            }
        }

        private void RemotingClientInstanceOnUiBackupEnded(object sender, EventArgs e)
        {
            var savesetLog = sender as ISaveSet;
            if (savesetLog != null && savesetLog.SaveSetName == SaveSetName)
            {
                _waitEvent.Set();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It works on a snapshot array of the steps and keeps the
        /// remoting end events registered for the whole run.
        /// </summary>
        private void RunTestsThread()
        {
            var steps = Steps.ToArray();
            var count = 0;
            RegisterRemotingEvents();
            foreach (var step in steps)
            {
                try
                {
                    // After a cancel, only mandatory steps still run: the MTU step and the final
                    // cleanup. This ensures the test save set and temp folders are still removed.
                    if (!_cancelTest || step.Mandatory)
                    {
                        _previousReport = _saveSet?.BackupsInfos.FirstOrDefault();
                        step.Start();
                        // An exception from a step function does not stop the run. The step is
                        // recorded as failed with the exception message, and the loop continues.
                        step.Successful = step.StepFunc();
                    }
                }
                catch (Exception ex)
                {
                    step.Successful = false;
                    step.ErrorMessage = ex.Message;
                }
                step.Status = (step.Successful ? StepStatus.Succeeded : StepStatus.Failed);
                step.Report = CurrentStepReport;
                // A skipped step keeps the Successful = false set by RunTests. It is first marked
                // Failed, and that status is then replaced by Canceled here.
                if (_cancelTest && !step.Mandatory)
                {
                    step.Status = StepStatus.Canceled;
                }
                count++;
                // For example, with nine steps the progress after the third step is 3 × 100 / 9 =
                // 33.3, which is shown as 33.
                SetGlobalProgress(count * 100.0 / Steps.Count);
            }

            // This runs after all backup and restore steps, because the MTU verdict depends on
            // their outcome.
            SetMtuDiagnosticStep(steps);

            UnRegisterRemotingEvents();
            AnalyzeResults(steps);
            SetGlobalProgress(0);
            SetInProgress(false);
            TestCompleted?.Invoke(this, null);
        }

        /// <summary>
        /// The MTU status changes only when the check ran successfully and the adapter MTU exceeds
        /// the preferred one. For example, with an adapter at 1500 and a preferred value of 1400,
        /// the status becomes Warning if every backup and restore succeeded, and Failed if any of
        /// them failed.
        /// </summary>
        private void SetMtuDiagnosticStep(IEnumerable<DiagnosticStepViewModel> testSteps)
        {
            if (!_mtuDiagnosticStepViewModel.Successful)
            {
                return;
            }
            
            if (testSteps.Where(step => step.Operation.In(StepOperation.Backup, StepOperation.Restore)).All(step => step.Successful)
                && _userMtuValue > _mtuValue)
            {
                _mtuDiagnosticStepViewModel.Status = StepStatus.Warning;
            }

            if (testSteps.Where(step => step.Operation.In(StepOperation.Backup, StepOperation.Restore)).Any(step => !step.Successful)
                && _userMtuValue > _mtuValue)
            {
                _mtuDiagnosticStepViewModel.Status = StepStatus.Failed;
            }
        }

        /// <summary>
        /// Writes one group element for every StepGroup value, even groups with no steps. Each step
        /// becomes a child element carrying its operation, status, transaction state and error
        /// text. The overall result is the AND of Successful across all steps.
        /// </summary>
        private void AnalyzeResults(IEnumerable<DiagnosticStepViewModel> testSteps)
        {
            var document = new XDocument(new XDeclaration("1.0", "utf-16", "yes"), new XElement("compatibilityresult"));
            bool testSucceeded = true;
            bool uploadLimitEnabled = false;
            foreach (StepGroup group in Enum.GetValues(typeof(StepGroup)))
            {
                var groupElement = new XElement("group", new XAttribute("type", group));
                var currentGroup = group;
                var stepsInGroup = testSteps.Where(s => s.Group == currentGroup);
                foreach (DiagnosticStepViewModel step in stepsInGroup)
                {
                    groupElement.Add(new XElement("step",
                        new XAttribute("operation", step.Operation),
                        new XAttribute("status", step.Status),
                        new XAttribute("transactionstate", step.TransactionState),
                        new XAttribute("errormessage", (!string.IsNullOrEmpty(step.ErrorMessage)) ? step.ErrorMessage : "")                        
                        ));
                    testSucceeded &= step.Successful;
                }
                if (document.Root != null)
                {
                    document.Root.Add(groupElement);
                }
            }

            // A cancelled run ends here: no dialog is shown and no report is sent.
            if (_cancelTest)
            {
                return;
            }

            DisplayResults(testSucceeded, uploadLimitEnabled, document);
        }

        private void DisplayResults(bool testSucceeded, bool uploadLimit, XDocument document)
        {
            // When called from the worker thread, the method re-runs itself synchronously on the
            // UI dispatcher and then returns.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => DisplayResults(testSucceeded, uploadLimit, document));
                return;
            }

            _modelSelector.GotoView(this, MenuItems.TransfersView);
            if (testSucceeded)
            {
                // On success, any MTU status other than Succeeded means SetMtuDiagnosticStep
                // flagged the adapter MTU. The user is then offered the chance to set the adapter
                // to the preferred value.
                if (_mtuDiagnosticStepViewModel.Status == StepStatus.Succeeded)
                {
                    this.GetService<IDialogService>().ShowMessage(Strings.backup_test_Success, Strings.backuptest_title, MessageBoxButton.OK, MessageType.Confirmation);
                }
                else
                {
                    var message = string.Format(Strings.backup_test_Success_Warning, _userMtuValue, _mtuValue);
                    if (this.GetService<IDialogService>().ShowMessage(message, Strings.backuptest_title,
                        MessageBoxButton.YesNo, MessageType.Warning) == MessageBoxResult.Yes)
                    {
                        _modelSelector.RemotingClientInstance.SetConnectedAdapterMtu(_mtuValue);
                    }
                }
            }
            else
            {
                // Equal MTU values mean the MTU is not the explanation for the failure, so a plain
                // error is shown. Otherwise the failure message offers to apply the preferred MTU.
                if (_mtuValue == _userMtuValue)
                {
                    var message = (uploadLimit) ? Strings.backup_test_Fail2 : Strings.backup_test_Fail1;
                    this.GetService<IDialogService>().ShowMessage(message, Strings.backuptest_title,
                        MessageBoxButton.OK, MessageType.Error);
                }
                else
                {
                    var message = string.Format(Strings.backup_test_Success_Fail, _userMtuValue, _mtuValue);
                    if (this.GetService<IDialogService>().ShowMessage(message, Strings.backuptest_title,
                        MessageBoxButton.YesNo, MessageType.Warning) == MessageBoxResult.Yes)
                    {
                        _modelSelector.RemotingClientInstance.SetConnectedAdapterMtu(_mtuValue);
                    }
                }
                
                
            }
            var remotingClient = _modelSelector.RemotingClientInstance;

            using (var stream = new MemoryStream())
            using (var writer = new StreamWriter(stream))
            {
                document.Save(writer);
                // The position is rewound so the reader starts at the beginning of the XML that
                // was just written. Any error while sending the report is swallowed.
                stream.Position = 0;
                try
                {
                    remotingClient.SaveDiagnosticTestReport(new StreamReader(stream).ReadToEnd());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Deletes both temp folders and the test save set, and optionally recreates an empty
        /// sample folder. The result comes from deleting the save set, and any exception yields
        /// false.
        /// </summary>
        private bool Cleanup(bool createTempFolder)
        {
            try
            {
                if (Directory.Exists(_backupPath))
                {
                    Directory.Delete(_backupPath, true);
                }
                if (Directory.Exists(_restorePath))
                {
                    Directory.Delete(_restorePath, true);
                }
                var result = DeleteTestSaveSet();
                if (createTempFolder)
                {
                    Directory.CreateDirectory(_backupPath);
                }
                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes leftovers from an earlier run before adding the save set. Open-file saving is
        /// turned off in the save set's preferences, and those preferences are saved back. The
        /// later backup and restore steps use _remotingSaveSet.
        /// </summary>
        private bool CreateTestSaveSet()
        {
            Cleanup(true);
            _saveSet = _modelSelector.SaveSetList.AddSaveSet(SaveSetName, false, SaveSetStorageType.AutoLocalEncrypted, 
                string.Empty, SaveSetType.Default);
            if (_saveSet != null)
            {
                var preferences = _saveSet.RemotingSaveSet.SaveSetPreferences;
                preferences.SaveOpenFiles = false;
                _saveSet.RemotingSaveSet.SaveSetPreferences = preferences;
                _saveSet.RemotingSaveSet.SavePreferences();
                _remotingSaveSet = _saveSet.RemotingSaveSet;
            }
            return true;
        }

        /// <summary>
        /// The selection holds only the given path, so each backup covers just the sample file
        /// created for that step.
        /// </summary>
        private void SetSaveSetSelection(string filePath)
        {
            var selection = new List<ISelectionItem>
                                {
                                    new SelectionItem(filePath,
                                                      FileAttributeType.IsFile | FileAttributeType.IsDirectory |
                                                      FileAttributeType.IsSymbolicLink)
                                };

            _remotingSaveSet.SetBackupSelection(selection);
        }
        
        /// <summary>
        /// The save set is looked up by its fixed name. If none exists, the method returns true; if
        /// the deletion throws, it returns false.
        /// </summary>
        private bool DeleteTestSaveSet()
        {
            var saveSet = _modelSelector.RemotingClientInstance.GetSaveSets(true).FirstOrDefault(s => s.Name == SaveSetName);
            if (saveSet != null)
            {
                try
                {
                    _modelSelector.RemotingClientInstance.DeleteSaveSet(saveSet.Id, saveSet.Name);
                    _saveSet = null;
                    if (Directory.Exists(_backupPath))
                    {
                        Directory.Delete(_backupPath, true);
                    }
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a random-content file, selects it and starts the backup. The wait is reset first,
        /// so an earlier signal cannot release it early. The worker then blocks with no timeout
        /// until the backup-ended handler fires. Success requires a new report whose Succeeded is
        /// true.
        /// </summary>
        private bool BackupFile(string fileName, int size)
        {
            var path = Path.Combine(_backupPath, fileName);
            CreateFile(path, size, _rnd);
            SetSaveSetSelection(path);
            _waitEvent.Reset();
            _remotingSaveSet.Backup(_modelSelector.RemotingClientRealInstance, false);
            _waitEvent.WaitOne();
            _saveSet.Refresh();
            return CurrentStepReport != null && CurrentStepReport.Succeeded;
        }

        /// <summary>
        /// Throws when no snapshot exists, which the worker records as a failed step. The restore
        /// uses the last snapshot, the save set's selection with filters, and always replaces
        /// existing files.
        /// </summary>
        private bool RestoreFiles()
        {
            var snapshot = _remotingSaveSet.GetLastSnapshot();
            if (snapshot == null)
            {
                throw new InvalidOperationException("No snapshot found");
            }
            var options = new RestoreOptions
                {
                    IsManualPath = false,
                    RestoreRule = RestoreRule.AlwaysReplace,
                    SnapshotId = snapshot.Id,
                    SnapshotHash = snapshot.Hash,
                    Selection = _remotingSaveSet.GetSelectionsWithFilters()
                };
            // Directory.Move throws if the destination already exists, so any earlier copy folder
            // is deleted first. After the move, the copy folder holds the original bytes and the
            // sample folder no longer exists.
            if (Directory.Exists(_restorePath))
            {
                Directory.Delete(_restorePath, true);
            }
            Directory.Move(_backupPath, _restorePath);
            _waitEvent.Reset();
            _remotingSaveSet.Restore(_modelSelector.RemotingClientRealInstance, "", options);
            _waitEvent.WaitOne();
            _saveSet.Refresh();
            return CurrentStepReport != null && CurrentStepReport.Succeeded;
        }

        /// <summary>
        /// The comparison expects the restore to have recreated the file in the sample folder,
        /// while the moved copy holds the original. The restored file is checked first, so its
        /// absence is the error reported.
        /// </summary>
        private bool CompareRestoredFile(string fileName)
        {
            var sourcePath = Path.Combine(_backupPath, fileName);
            var restorePath = Path.Combine(_restorePath, fileName);
            if (!File.Exists(restorePath))
            {
                throw new InvalidOperationException("Restored file not found");
            }
            if (!File.Exists(sourcePath))
            {
                throw new InvalidOperationException("Source file not found");
            }
            return FileEquals(sourcePath, restorePath);
        }

        /// <summary>
        /// Only records the preferred and adapter MTU values and always reports success. Their
        /// comparison happens in SetMtuDiagnosticStep and DisplayResults.
        /// </summary>
        private bool MtuCheck()
        {
            _mtuValue = _modelSelector.RemotingClientInstance.GetPreferredMtu();
            _userMtuValue = _modelSelector.RemotingClientInstance.GetConnectedAdapterMtu();
            return true;
        }

        private static bool FileEquals(string fileName1, string fileName2)
        {
            using (var stream1 = new FileStream(fileName1, FileMode.Open))
            using (var stream2 = new FileStream(fileName2, FileMode.Open))
            {
                return StreamEquals(stream1, stream2);
            }
        }

        /// <summary>
        /// Compares the streams in 2048-byte chunks. It returns false as soon as two reads return
        /// different byte counts or different bytes, and true when both reads return 0. For
        /// example, two identical 1024-byte files match on the first chunk and then end together on
        /// the second.
        /// </summary>
        private static bool StreamEquals(Stream stream1, Stream stream2)
        {
            var buffer1 = new byte[2048];
            var buffer2 = new byte[2048];

            for (;;)
            {
                var count1 = stream1.Read(buffer1, 0, 2048);
                var count2 = stream2.Read(buffer2, 0, 2048);

                if (count1 != count2)
                {
                    return false;
                }

                if (count1 == 0)
                {
                    return true;
                }

                if (!buffer1.Take(count1).SequenceEqual(buffer2.Take(count2)))
                {
                    return false;
                }
            }
        }

        private static void CreateFile(string filename, int size, Random rnd)
        {
            using (Stream fs = File.Create(filename))
            {
                WriteRandomBytes(rnd, size, fs);
            }
        }

        /// <summary>
        /// Fills the whole 1024-byte buffer each round but writes only the bytes still needed. A
        /// size of 0 leaves the file empty.
        /// </summary>
        private static void WriteRandomBytes(Random rnd, int size, Stream fs)
        {
            const int bufferSize = 1024;
            var buffer = new byte[bufferSize];
            while (size > 0)
            {
                var bytesToWrite = Math.Min(buffer.GetLength(0), size);
                rnd.NextBytes(buffer);
                fs.Write(buffer, 0, bytesToWrite);
                size -= bytesToWrite;
            }
        }

        /// <summary>
        /// The view is closed on exit only when no test is running, no cancel is pending (that path
        /// closes the view itself), and this is the current view model.
        /// </summary>
        public override void OnExit()
        {
            if (!_inProgress && !_isCanceled && _modelSelector.CurrentViewModel == this)
            {
                CloseView();
            }
        }

        private void LogUserAction(DiagnosticAction action)
        {
            var userAction = new UserActionData<DiagnosticAction>(action);

            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.Diagnostic, userAction);
        }
    }
}
