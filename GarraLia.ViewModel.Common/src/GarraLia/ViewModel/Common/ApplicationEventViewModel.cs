/*
 * Presents one recorded application event as a row in an event history. Status turns the event
 * type and severity into a localized message, choosing the save set label by whether the product
 * is the pro version. ShowFullReportCommand opens the stored report through the view model
 * selector, and it is enabled only for backup or restore events that carry a report id. Timestamp
 * turns the stored time into local time.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Windows.Input;

namespace GarraLia.ViewModel.Common
{
    public class ApplicationEventViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the version check used by Status and opens reports for the command.
        /// </summary>
        private readonly IViewModelSelector _modelSelector;
        private readonly ApplicationEvent _appEvent;
        /// <summary>
        /// Created on the first read of ShowFullReportCommand and reused after that.
        /// </summary>
        private GarroTiaCommandDelegate _showFullReportCommand;

        public ApplicationEventViewModel(IViewModelSelector modelSelector, ApplicationEvent appEvent)
        {
            _modelSelector = modelSelector;
            _appEvent = appEvent;
        }

        public ICommand ShowFullReportCommand
        {
            get
            {
                // The handlers are attached only when the command is created, so each one runs
                // once per execution.
                if (_showFullReportCommand == null)
                {
                    _showFullReportCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowFullReport.ToString());
                    _showFullReportCommand.ExecuteTargets += ShowFullReport;
                    _showFullReportCommand.CanExecuteTargets += CanShowReport;
                }
                return _showFullReportCommand;
            }
        }

        private bool CanShowReport()
        {
            // Both conditions must hold: a backup or restore event with a non-empty report id.
            return Event.EventType.In(ApplicationEventType.Backup, ApplicationEventType.Restore)
                && !String.IsNullOrEmpty(this._appEvent.ReportId);
        }

        private void ShowFullReport()
        {
            // Checks the report id again at execution time, so a command run without a report does
            // nothing.
            if (!string.IsNullOrEmpty(_appEvent?.ReportId))
            {
                _modelSelector.OpenReport(_appEvent.ReportId);
            }
        }

        public ApplicationEvent Event
        {
            get { return _appEvent; }
        }

        public DateTime Timestamp
        {
            // Turns the stored time into the machine's local time on every read.
            get { return Event.Timestamp.ToLocalTime(); }
        }

        /// <summary>
        /// Builds a display message from event type and severity; any combination not handled below
        /// leaves the empty string.
        /// </summary>
        public string Status
        {
            get
            {
                String res = String.Empty;

                // The pro version shows the event's own save set name; other versions show the
                // generic localized save set label.
                Boolean isVersionPro = _modelSelector.IsProVersion;
                // Used both as a format argument and as a "name: " prefix in the cases below.
                String saveSetText = isVersionPro ? _appEvent.SaveSetName : Strings.saveSet_name;
                switch (_appEvent.EventType)
                {
                    case ApplicationEventType.SaveSetModified:
                        // Only notifications produce text for modified or renamed save sets; other
                        // severities give an empty status.
                        if (_appEvent.Severity == ApplicationEventSeverity.Notification)
                            res = String.Format(Strings.saveset_modified, saveSetText);
                        break;
                    case ApplicationEventType.SaveSetRenamed:
                        if (_appEvent.Severity == ApplicationEventSeverity.Notification)
                            res = String.Format(Strings.saveset_renamedto, saveSetText, this._appEvent.Message);
                        break;
                    case ApplicationEventType.AddSaveset:
                        switch (_appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Notification:
                                res = String.Format(Strings.addsaveset_doWithSuccess, saveSetText);
                                break;
                            case ApplicationEventSeverity.Failure:
                                res = String.Format(Strings.addsaveset_doWithError, saveSetText);
                                break;
                        }
                        break;
                    // Backup and Restore share one branch and choose their strings by isBackup.
                    case ApplicationEventType.Backup:
                    case ApplicationEventType.Restore:

                        var isBackup = _appEvent.EventType == ApplicationEventType.Backup;
                        // Only the pro version gets a save set prefix, so with SaveSetName "Docs"
                        // a completed backup shows "Docs: " followed by the backup complete text.
                        res = isVersionPro ? saveSetText + ": " : string.Empty;
                        switch (_appEvent.Severity)
                        {
                            // Severities appended here keep the prefix; a severity with no case
                            // leaves only the prefix, or an empty string outside the pro version.
                            case ApplicationEventSeverity.Notification:
                                res += isBackup ? Strings.backup_complete : Strings.restore_complete;
                                break;
                            case ApplicationEventSeverity.Alert:
                            case ApplicationEventSeverity.Warning:
                                res += isBackup ? Strings.backup_warning : Strings.restore_warning;
                                break;
                            case ApplicationEventSeverity.Question:
                                res += isBackup ? Strings.report_result_empty_selection : Strings.restore_warning;
                                break;
                            case ApplicationEventSeverity.Failure:
                                res += isBackup ? Strings.backup_error : Strings.restore_error;
                                break;
                            case ApplicationEventSeverity.Error:
                                res += isBackup ? Strings.report_result_empty_selection : Strings.restore_error;
                                break;
                            case ApplicationEventSeverity.ServiceUnavailable:
                                // Plain assignment replaces the prefix, so service unavailability
                                // shows only the maintenance message.
                                res = Strings.report_result_maintenance_mode;
                                break;
                        }
                        break;
                    case ApplicationEventType.Synchronization:
                        // Same prefix rule as backup and restore.
                        res = isVersionPro ? saveSetText + ": " : String.Empty;
                        // Any severity other than Notification counts as a synchronization error.
                        res += _appEvent.Severity == ApplicationEventSeverity.Notification
                            ? Strings.synchro_complete : Strings.synchro_error;
                        break;
                    case ApplicationEventType.DeleteSaveSetEntries:
                        // The prefix is added in every version here, so non-pro users see the
                        // generic save set label.
                        res = saveSetText + ": ";
                        // Question, Alert, Notification and Warning all report success; only
                        // Failure reports an error, and other severities keep just the prefix.
                        switch (_appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Question:
                            case ApplicationEventSeverity.Alert:
                            case ApplicationEventSeverity.Notification:
                            case ApplicationEventSeverity.Warning:
                                res += Strings.delete_complete;
                                break;
                            case ApplicationEventSeverity.Failure:
                                res += Strings.delete_error;
                                break;
                        }
                        break;
                    case ApplicationEventType.ConnectionStatus:
                        switch (_appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Notification:
                                res = Strings.connection_restored_event;
                                break;
                            case ApplicationEventSeverity.Failure:
                                res = Strings.connection_lost_event;
                                break;
                        }
                        break;
                    case ApplicationEventType.UpdateInstall:
                        switch (_appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Notification:
                                res = Strings.update_doWithSuccess;
                                break;
                            case ApplicationEventSeverity.Failure:
                                res = Strings.update_doWithError;
                                break;
                            case ApplicationEventSeverity.Warning:
                                res = Strings.update_doWithWarning;
                                break;
                        }
                        break;
                    case ApplicationEventType.ReportUpload:
                        // Both Failure and Warning give the upload error text; other severities
                        // leave the status empty.
                        if (_appEvent.Severity == ApplicationEventSeverity.Failure || _appEvent.Severity == ApplicationEventSeverity.Warning)
                        {
                            res = String.Format(Strings.reportupload_doWithError, saveSetText);
                        }
                        break;
                    case ApplicationEventType.ReportDownload:
                        // Only a failed download produces text.
                        if (_appEvent.Severity == ApplicationEventSeverity.Failure)
                        {
                            res = String.Format(Strings.reportdownload_doWithError, saveSetText);
                        }
                        break;
                    case ApplicationEventType.Installation:
                        // Installation events always show the success text, whatever their
                        // severity.
                        res = Strings.install_doWithSuccess;
                        break;
                    case ApplicationEventType.RestoreConfiguration:
                        switch (_appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Notification:
                                res = Strings.import_configuration_doWithSuccess;
                                break;
                            case ApplicationEventSeverity.Failure:
                                res = Strings.import_configuration_doWithError;
                                break;
                        }
                        break;
                    case ApplicationEventType.SnapshotDeleted:
                        // Prefixed in every version, as for entry deletion.
                        res = saveSetText + ": ";
                        switch (_appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Notification:
                                // The event's Message is filled into the snapshot text.
                                res += String.Format(Strings.deleteSnapshot_complete, _appEvent.Message);
                                break;
                            case ApplicationEventSeverity.Failure:
                                res += String.Format(Strings.deleteSnapshot_uncomplete, _appEvent.Message);
                                break;
                        }
                        break;
                    case ApplicationEventType.ConsoleCommandRunBackup:
                        // Console commands for backup and save set creation use the pro-only
                        // prefix and then a fixed action label.
                        res = isVersionPro ? saveSetText + ": " : string.Empty;
                        res += Strings.ApplicationEventType_ConsoleActionRunBackup;
                        break;
                    case ApplicationEventType.ConsoleCommandAddSaveSet:
                        res = isVersionPro ? saveSetText + ": " : string.Empty;
                        res += Strings.ApplicationEventType_ConsoleActionCreateSaveset;
                        switch (_appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Notification:
                                // The add-saveset outcome goes on a second line after the action
                                // label; other severities show the label alone.
                                res += "\n" + String.Format(Strings.addsaveset_doWithSuccess, saveSetText);
                                break;
                            case ApplicationEventSeverity.Failure:
                                res += "\n" + String.Format(Strings.addsaveset_doWithError, saveSetText);
                                break;
                        }
                        break;
                    case ApplicationEventType.ConsoleCommandConfig:
                        // These console and workspace events map to a fixed label regardless of
                        // version or severity.
                        res = Strings.ApplicationEventType_ConsoleActionConfig;
                        break;
                    case ApplicationEventType.ConsoleCommandEnableRestrictedAccess:
                        res = Strings.ApplicationEventType_ConsoleActionEnableRestrictedAccess;
                        break;
                    case ApplicationEventType.ConsoleCommandDisableRestrictedAccess:
                        res = Strings.ApplicationEventType_ConsoleActionDisableRestrictedAccess;
                        break;
                    case ApplicationEventType.ConsoleCommandSynchroConnect:
                        res = Strings.ApplicationEventType_ConsoleActionSynchroConnect;
                        break;
                    case ApplicationEventType.ConsoleCommandSynchroDisconnect:
                        res = Strings.ApplicationEventType_ConsoleActionSynchroDisconnect;
                        break;
                    case ApplicationEventType.ConsoleCommandSynchroFail:
                        res = Strings.ApplicationEventType_ConsoleActionSynchroFailure;
                        break;
                    case ApplicationEventType.WorkSpaceChanging:
                        res = Strings.ApplicationEventType_ConsoleActionChangeWorkSpace;
                        break;

                    default:
                        // Unlisted event types show an empty status.
                        break;
                }

                return res;
            }
        }
    }
}
