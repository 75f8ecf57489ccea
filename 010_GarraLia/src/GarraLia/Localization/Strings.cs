using System.Resources;

namespace GarraLia.Localization
{
    /// <summary>
    /// Static access to the localized texts, for callers that have no LocalizedStrings instance at
    /// hand. Every member reads the same embedded resources as LocalizedStrings.Instance.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Returns the resource manager of LocalizedStrings, for keys that are built at run time.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get { return LocalizedStrings.Instance.ResourceManager; }
        }

        public static string connection_lost
        {
            get { return LocalizedStrings.Instance.connection_lost; }
        }

        public static string longDate_no
        {
            get { return LocalizedStrings.Instance.longDate_no; }
        }

        public static string messageBox_no
        {
            get { return LocalizedStrings.Instance.messageBox_no; }
        }

        public static string messageBox_yes
        {
            get { return LocalizedStrings.Instance.messageBox_yes; }
        }

        public static string delete
        {
            get { return LocalizedStrings.Instance.delete; }
        }

        public static string pUse_DontDisplay
        {
            get { return LocalizedStrings.Instance.pUse_DontDisplay; }
        }

        public static string backup
        {
            get { return LocalizedStrings.Instance.backup; }
        }

        public static string restoration
        {
            get { return LocalizedStrings.Instance.restoration; }
        }

        public static string FileFilterCriteria_FileName
        {
            get { return LocalizedStrings.Instance.FileFilterCriteria_FileName; }
        }

        public static string FileFilterCriteria_ModificationDate
        {
            get { return LocalizedStrings.Instance.FileFilterCriteria_ModificationDate; }
        }

        public static string FileFilterCriteria_Size
        {
            get { return LocalizedStrings.Instance.FileFilterCriteria_Size; }
        }

        public static string FileFilterCriteria_Type
        {
            get { return LocalizedStrings.Instance.FileFilterCriteria_Type; }
        }

        public static string FileFilterCriteria_State
        {
            get { return LocalizedStrings.Instance.FileFilterCriteria_State; }
        }

        public static string FileFilterType_Exclude
        {
            get { return LocalizedStrings.Instance.FileFilterType_Exclude; }
        }

        public static string FileFilterType_Include
        {
            get { return LocalizedStrings.Instance.FileFilterType_Include; }
        }

        public static string configuration_generaltitle
        {
            get { return LocalizedStrings.Instance.configuration_generaltitle; }
        }

        public static string export
        {
            get { return LocalizedStrings.Instance.export; }
        }

        public static string import
        {
            get { return LocalizedStrings.Instance.import; }
        }

        public static string confirmation
        {
            get { return LocalizedStrings.Instance.confirmation; }
        }

        public static string profiles_validate
        {
            get { return LocalizedStrings.Instance.profiles_validate; }
        }

        public static string profiles_title
        {
            get { return LocalizedStrings.Instance.profiles_title; }
        }

        public static string connection_title_backupaccount
        {
            get { return LocalizedStrings.Instance.connection_title_backupaccount; }
        }

        public static string connection_title_httpproxy
        {
            get { return LocalizedStrings.Instance.connection_title_httpproxy; }
        }

        public static string saveset_scheduleManual
        {
            get { return LocalizedStrings.Instance.saveset_scheduleManual; }
        }

        public static string backup_NotDone
        {
            get { return LocalizedStrings.Instance.backup_NotDone; }
        }

        public static string title_operationUnpossible
        {
            get { return LocalizedStrings.Instance.title_operationUnpossible; }
        }

        public static string restore_no_backup
        {
            get { return LocalizedStrings.Instance.restore_no_backup; }
        }

        public static string restore_no_backup_title
        {
            get { return LocalizedStrings.Instance.restore_no_backup_title; }
        }

        public static string restore_select_files
        {
            get { return LocalizedStrings.Instance.restore_select_files; }
        }

        public static string backup_select_files
        {
            get { return LocalizedStrings.Instance.backup_select_files; }
        }

        public static string credentials_needed
        {
            get { return LocalizedStrings.Instance.credentials_needed; }
        }

        public static string msg_deletesaveset_confirm
        {
            get { return LocalizedStrings.Instance.msg_deletesaveset_confirm; }
        }

        public static string msg_deletesaveset_confirm_title
        {
            get { return LocalizedStrings.Instance.msg_deletesaveset_confirm_title; }
        }

        public static string create_saveset_already_exist
        {
            get { return LocalizedStrings.Instance.create_saveset_already_exist; }
        }

        public static string create_saveset_already_exist_title
        {
            get { return LocalizedStrings.Instance.create_saveset_already_exist_title; }
        }

        public static string rename_saveset_error_title
        {
            get { return LocalizedStrings.Instance.rename_saveset_error_title; }
        }

        public static string rename_saveset_title
        {
            get { return LocalizedStrings.Instance.rename_saveset_title; }
        }

        public static string networkDrive_labelFormat
        {
            get { return LocalizedStrings.Instance.networkDrive_labelFormat; }
        }

        public static string schedule_options
        {
            get { return LocalizedStrings.Instance.schedule_options; }
        }

        public static string dashboard_RestoreQuestion
        {
            get { return LocalizedStrings.Instance.dashboard_RestoreQuestion; }
        }

        public static string restore_no_saveset_selected
        {
            get { return LocalizedStrings.Instance.restore_no_saveset_selected; }
        }

        public static string restore_no_files_selected
        {
            get { return LocalizedStrings.Instance.restore_no_files_selected; }
        }

        public static string email_format_error
        {
            get { return LocalizedStrings.Instance.email_format_error; }
        }

        public static string msg_deletesaveset_Error
        {
            get { return LocalizedStrings.Instance.msg_deletesaveset_Error; }
        }

        public static string msg_deletesaveset_Error_title
        {
            get { return LocalizedStrings.Instance.msg_deletesaveset_Error_title; }
        }

        public static string EmailFormatErrorTitle
        {
            get { return LocalizedStrings.Instance.EmailFormatErrorTitle; }
        }

        public static string profiles_deleteerror
        {
            get { return LocalizedStrings.Instance.profiles_deleteerror; }
        }

        public static string profiles_invalidcredentials
        {
            get { return LocalizedStrings.Instance.profiles_invalidcredentials; }
        }

        public static string profiles_pathaccesserror
        {
            get { return LocalizedStrings.Instance.profiles_pathaccesserror; }
        }

        public static string profiles_userpatherror
        {
            get { return LocalizedStrings.Instance.profiles_userpatherror; }
        }

        public static string profiles_userpatherrorinfo
        {
            get { return LocalizedStrings.Instance.profiles_userpatherrorinfo; }
        }

        public static string filegroups_extensionformaterror
        {
            get { return LocalizedStrings.Instance.filegroups_extensionformaterror; }
        }

        public static string filegroups_fileextension
        {
            get { return LocalizedStrings.Instance.filegroups_fileextension; }
        }

        public static string filegroups_grouperrors
        {
            get { return LocalizedStrings.Instance.filegroups_grouperrors; }
        }

        public static string filegroups_groupname
        {
            get { return LocalizedStrings.Instance.filegroups_groupname; }
        }

        public static string filegroups_groupnameexists
        {
            get { return LocalizedStrings.Instance.filegroups_groupnameexists; }
        }

        public static string filegroups_modifyfileextension
        {
            get { return LocalizedStrings.Instance.filegroups_modifyfileextension; }
        }

        public static string filegroups_newfileextension
        {
            get { return LocalizedStrings.Instance.filegroups_newfileextension; }
        }

        public static string filegroups_newgroupname
        {
            get { return LocalizedStrings.Instance.filegroups_newgroupname; }
        }

        public static string connection_proxyerror
        {
            get { return LocalizedStrings.Instance.connection_proxyerror; }
        }

        public static string connection_titleproxyerror
        {
            get { return LocalizedStrings.Instance.connection_titleproxyerror; }
        }

        public static string configuration_canexitwarningmessage
        {
            get { return LocalizedStrings.Instance.configuration_canexitwarningmessage; }
        }

        public static string configuration_exitcaption
        {
            get { return LocalizedStrings.Instance.configuration_exitcaption; }
        }

        public static string menu_statusreport
        {
            get { return LocalizedStrings.Instance.menu_statusreport; }
        }

        public static string timeFormat_second
        {
            get { return LocalizedStrings.Instance.timeFormat_second; }
        }

        public static string account_computerExist
        {
            get { return LocalizedStrings.Instance.account_computerExist; }
        }

        public static string account_computerNameExist
        {
            get { return LocalizedStrings.Instance.account_computerNameExist; }
        }

        public static string account_deleteBox
        {
            get { return LocalizedStrings.Instance.account_deleteBox; }
        }

        public static string account_deleteInfo
        {
            get { return LocalizedStrings.Instance.account_deleteInfo; }
        }

        public static string account_errorSelect
        {
            get { return LocalizedStrings.Instance.account_errorSelect; }
        }

        public static string account_msgDeletedComputer
        {
            get { return LocalizedStrings.Instance.account_msgDeletedComputer; }
        }

        public static string account_msgNotReconizeTitle
        {
            get { return LocalizedStrings.Instance.account_msgNotReconizeTitle; }
        }

        public static string backup_doWithError
        {
            get { return LocalizedStrings.Instance.backup_doWithError; }
        }

        public static string backup_doWithSuccess
        {
            get { return LocalizedStrings.Instance.backup_doWithSuccess; }
        }

        public static string backup_doWithWarning
        {
            get { return LocalizedStrings.Instance.backup_doWithWarning; }
        }

        public static string backup_restore
        {
            get { return LocalizedStrings.Instance.backup_restore; }
        }

        public static string backup_save
        {
            get { return LocalizedStrings.Instance.backup_save; }
        }

        public static string backup_title
        {
            get { return LocalizedStrings.Instance.backup_title; }
        }

        public static string dashboard_BackupQuestion
        {
            get { return LocalizedStrings.Instance.dashboard_BackupQuestion; }
        }

        public static string dashboard_stopRestore
        {
            get { return LocalizedStrings.Instance.dashboard_stopRestore; }
        }

        public static string dashboard_stopSave
        {
            get { return LocalizedStrings.Instance.dashboard_stopSave; }
        }

        public static string error_appRestart
        {
            get { return LocalizedStrings.Instance.error_appRestart; }
        }

        public static string login_badPassword
        {
            get { return LocalizedStrings.Instance.login_badPassword; }
        }

        public static string login_suspended_account
        {
            get { return LocalizedStrings.Instance.login_suspended_account; }
        }

        public static string messageBox_cancel
        {
            get { return LocalizedStrings.Instance.messageBox_cancel; }
        }

        public static string messageBox_ok
        {
            get { return LocalizedStrings.Instance.messageBox_ok; }
        }

        public static string passd_invalid
        {
            get { return LocalizedStrings.Instance.passd_invalid; }
        }

        public static string progression_hide
        {
            get { return LocalizedStrings.Instance.progression_hide; }
        }

        public static string reinstall_title
        {
            get { return LocalizedStrings.Instance.reinstall_title; }
        }

        public static string restore
        {
            get { return LocalizedStrings.Instance.restore; }
        }

        public static string restore_doWithError
        {
            get { return LocalizedStrings.Instance.restore_doWithError; }
        }

        public static string restore_doWithSuccess
        {
            get { return LocalizedStrings.Instance.restore_doWithSuccess; }
        }

        public static string restore_doWithWarning
        {
            get { return LocalizedStrings.Instance.restore_doWithWarning; }
        }

        public static string schedule_allDays
        {
            get { return LocalizedStrings.Instance.schedule_allDays; }
        }

        public static string schedule_allMonth
        {
            get { return LocalizedStrings.Instance.schedule_allMonth; }
        }

        public static string schedule_allWeek
        {
            get { return LocalizedStrings.Instance.schedule_allWeek; }
        }

        public static string wait_reconnectionIn
        {
            get { return LocalizedStrings.Instance.wait_reconnectionIn; }
        }

        public static string account_replaceBox
        {
            get { return LocalizedStrings.Instance.account_replaceBox; }
        }

        public static string close
        {
            get { return LocalizedStrings.Instance.close; }
        }

        public static string last_backup
        {
            get { return LocalizedStrings.Instance.last_backup; }
        }

        public static string txt_none
        {
            get { return LocalizedStrings.Instance.txt_none; }
        }

        public static string configure_options
        {
            get { return LocalizedStrings.Instance.configure_options; }
        }

        public static string login_connection_error
        {
            get { return LocalizedStrings.Instance.login_connection_error; }
        }

        public static string login_identify
        {
            get { return LocalizedStrings.Instance.login_identify; }
        }

        public static string wait_connectionLost
        {
            get { return LocalizedStrings.Instance.wait_connectionLost; }
        }

        public static string profiles_pathnotassociated
        {
            get { return LocalizedStrings.Instance.profiles_pathnotassociated; }
        }

        public static string encryption_passphrase
        {
            get { return LocalizedStrings.Instance.encryption_passphrase; }
        }

        public static string encryption_reset_passphrase
        {
            get { return LocalizedStrings.Instance.encryption_reset_passphrase; }
        }

        public static string encryption_passphrase_forgotten_1
        {
            get { return LocalizedStrings.Instance.encryption_passphrase_forgotten_1; }
        }

        public static string encryption_passphrase_forgotten_2
        {
            get { return LocalizedStrings.Instance.encryption_passphrase_forgotten_2; }
        }

        public static string encryption_passphrase_error
        {
            get { return LocalizedStrings.Instance.encryption_passphrase_error; }
        }

        public static string encryption_selection
        {
            get { return LocalizedStrings.Instance.encryption_selection; }
        }

        public static string backup_title_format
        {
            get { return LocalizedStrings.Instance.backup_title_format; }
        }

        public static string restore_title_format
        {
            get { return LocalizedStrings.Instance.restore_title_format; }
        }

        public static string cant_launch_task_whileOnBattery
        {
            get { return LocalizedStrings.Instance.cant_launch_task_whileOnBattery; }
        }

        public static string cant_launch_task_whileOnBattery_title
        {
            get { return LocalizedStrings.Instance.cant_launch_task_whileOnBattery_title; }
        }

        public static string planification_task_time_error
        {
            get { return LocalizedStrings.Instance.planification_task_time_error; }
        }

        public static string planification_task_time_error_title
        {
            get { return LocalizedStrings.Instance.planification_task_time_error_title; }
        }

        public static string networkLimitation_DontAskAgain
        {
            get { return LocalizedStrings.Instance.networkLimitation_DontAskAgain; }
        }

        public static string temppath_error_title
        {
            get { return LocalizedStrings.Instance.temppath_error_title; }
        }

        public static string temppath_must_be_local
        {
            get { return LocalizedStrings.Instance.temppath_must_be_local; }
        }

        public static string backup_in_progress_title
        {
            get { return LocalizedStrings.Instance.backup_in_progress_title; }
        }

        public static string restore_in_progress_title
        {
            get { return LocalizedStrings.Instance.restore_in_progress_title; }
        }

        public static string cancel_title
        {
            get { return LocalizedStrings.Instance.cancel_title; }
        }

        public static string wizard_header_storagetype
        {
            get { return LocalizedStrings.Instance.wizard_header_storagetype; }
        }

        public static string unavailable_during_transfer
        {
            get { return LocalizedStrings.Instance.unavailable_during_transfer; }
        }

        public static string remote_host_unreachable
        {
            get { return LocalizedStrings.Instance.remote_host_unreachable; }
        }

        public static string backup_offline_disk_not_found
        {
            get { return LocalizedStrings.Instance.backup_offline_disk_not_found; }
        }

        public static string backuptest_createSaveSet
        {
            get { return LocalizedStrings.Instance.backuptest_createSaveSet; }
        }

        public static string backuptest_createSaveSet_desc
        {
            get { return LocalizedStrings.Instance.backuptest_createSaveSet_desc; }
        }

        public static string backuptest_backupSmallFile
        {
            get { return LocalizedStrings.Instance.backuptest_backupSmallFile; }
        }

        public static string backuptest_backupFile_desc
        {
            get { return LocalizedStrings.Instance.backuptest_backupFile_desc; }
        }

        public static string backuptest_restoreSmallFile
        {
            get { return LocalizedStrings.Instance.backuptest_restoreSmallFile; }
        }

        public static string backuptest_restoreFile_desc
        {
            get { return LocalizedStrings.Instance.backuptest_restoreFile_desc; }
        }

        public static string backuptest_compareSmallFile
        {
            get { return LocalizedStrings.Instance.backuptest_compareSmallFile; }
        }

        public static string backuptest_compareFile_desc
        {
            get { return LocalizedStrings.Instance.backuptest_compareFile_desc; }
        }

        public static string backuptest_backupLargeFile
        {
            get { return LocalizedStrings.Instance.backuptest_backupLargeFile; }
        }

        public static string backuptest_restoreLargeFile
        {
            get { return LocalizedStrings.Instance.backuptest_restoreLargeFile; }
        }

        public static string backuptest_compareLargeFile
        {
            get { return LocalizedStrings.Instance.backuptest_compareLargeFile; }
        }

        public static string backuptest_deleteSaveSet
        {
            get { return LocalizedStrings.Instance.backuptest_deleteSaveSet; }
        }

        public static string backuptest_deleteSaveSet_desc
        {
            get { return LocalizedStrings.Instance.backuptest_deleteSaveSet_desc; }
        }

        public static string backuptest_title
        {
            get { return LocalizedStrings.Instance.backuptest_title; }
        }

        public static string backup_date_description_format
        {
            get { return LocalizedStrings.Instance.backup_date_description_format; }
        }

        public static string backup_date_specific_version_format
        {
            get { return LocalizedStrings.Instance.backup_date_specific_version_format; }
        }

        public static string backup_test_Success
        {
            get { return LocalizedStrings.Instance.backup_test_Success; }
        }

        public static string backup_test_Fail1
        {
            get { return LocalizedStrings.Instance.backup_test_Fail1; }
        }

        public static string backup_test_Fail2
        {
            get { return LocalizedStrings.Instance.backup_test_Fail2; }
        }

        public static string stateform_conservefiles
        {
            get { return LocalizedStrings.Instance.stateform_conservefiles; }
        }

        public static string connection_lost_event
        {
            get { return LocalizedStrings.Instance.connection_lost_event; }
        }

        public static string connection_restored_event
        {
            get { return LocalizedStrings.Instance.connection_restored_event; }
        }

        public static string update_doWithSuccess
        {
            get { return LocalizedStrings.Instance.update_doWithSuccess; }
        }

        public static string update_doWithError
        {
            get { return LocalizedStrings.Instance.update_doWithError; }
        }

        public static string update_doWithWarning
        {
            get { return LocalizedStrings.Instance.update_doWithWarning; }
        }

        public static string install_doWithSuccess
        {
            get { return LocalizedStrings.Instance.install_doWithSuccess; }
        }

        public static string ApplicationEventType_Synchro
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_Synchro; }
        }

        public static string reportupload_doWithError
        {
            get { return LocalizedStrings.Instance.reportupload_doWithError; }
        }

        public static string reportdownload_doWithError
        {
            get { return LocalizedStrings.Instance.reportdownload_doWithError; }
        }

        public static string addsaveset_doWithError
        {
            get { return LocalizedStrings.Instance.addsaveset_doWithError; }
        }

        public static string addsaveset_doWithSuccess
        {
            get { return LocalizedStrings.Instance.addsaveset_doWithSuccess; }
        }

        public static string manual_backup_during_standby_period
        {
            get { return LocalizedStrings.Instance.manual_backup_during_standby_period; }
        }

        public static string confirm_operation_not_complete
        {
            get { return LocalizedStrings.Instance.confirm_operation_not_complete; }
        }

        public static string txt_help_accountview
        {
            get { return LocalizedStrings.Instance.txt_help_accountview; }
        }

        public static string txt_help_accountviewEmpty
        {
            get { return LocalizedStrings.Instance.txt_help_accountviewEmpty; }
        }

        public static string account_accessAccountButton
        {
            get { return LocalizedStrings.Instance.account_accessAccountButton; }
        }

        public static string online
        {
            get { return LocalizedStrings.Instance.online; }
        }

        public static string backup_local_disk_not_found
        {
            get { return LocalizedStrings.Instance.backup_local_disk_not_found; }
        }

        public static string select_folder_location
        {
            get { return LocalizedStrings.Instance.select_folder_location; }
        }

        public static string invalid_folder_location_title
        {
            get { return LocalizedStrings.Instance.invalid_folder_location_title; }
        }

        public static string invalid_folder_location
        {
            get { return LocalizedStrings.Instance.invalid_folder_location; }
        }

        public static string confirm_abort_backup
        {
            get { return LocalizedStrings.Instance.confirm_abort_backup; }
        }

        public static string confirm_abort_restore
        {
            get { return LocalizedStrings.Instance.confirm_abort_restore; }
        }

        public static string progression_reconnect
        {
            get { return LocalizedStrings.Instance.progression_reconnect; }
        }

        public static string msg_deletesaveset_reconfirm
        {
            get { return LocalizedStrings.Instance.msg_deletesaveset_reconfirm; }
        }

        public static string transfere_pause
        {
            get { return LocalizedStrings.Instance.transfere_pause; }
        }

        public static string transfere_continuebackup
        {
            get { return LocalizedStrings.Instance.transfere_continuebackup; }
        }

        public static string transfere_continuerestore
        {
            get { return LocalizedStrings.Instance.transfere_continuerestore; }
        }

        public static string application_closewithpause
        {
            get { return LocalizedStrings.Instance.application_closewithpause; }
        }

        public static string export_config_title
        {
            get { return LocalizedStrings.Instance.export_config_title; }
        }

        public static string export_config_ok
        {
            get { return LocalizedStrings.Instance.export_config_ok; }
        }

        public static string export_config_ko
        {
            get { return LocalizedStrings.Instance.export_config_ko; }
        }

        public static string import_config_title
        {
            get { return LocalizedStrings.Instance.import_config_title; }
        }

        public static string import_config_ok
        {
            get { return LocalizedStrings.Instance.import_config_ok; }
        }

        public static string import_config_ko
        {
            get { return LocalizedStrings.Instance.import_config_ko; }
        }

        public static string import_configuration_doWithSuccess
        {
            get { return LocalizedStrings.Instance.import_configuration_doWithSuccess; }
        }

        public static string import_configuration_doWithError
        {
            get { return LocalizedStrings.Instance.import_configuration_doWithError; }
        }

        public static string backup_paused_title
        {
            get { return LocalizedStrings.Instance.backup_paused_title; }
        }

        public static string restore_paused_title
        {
            get { return LocalizedStrings.Instance.restore_paused_title; }
        }

        public static string shell_add_to_saveset
        {
            get { return LocalizedStrings.Instance.shell_add_to_saveset; }
        }

        public static string saveset_renamedto
        {
            get { return LocalizedStrings.Instance.saveset_renamedto; }
        }

        public static string saveset_modified
        {
            get { return LocalizedStrings.Instance.saveset_modified; }
        }

        public static string error_shell_selection_title
        {
            get { return LocalizedStrings.Instance.error_shell_selection_title; }
        }

        public static string error_shell_selection
        {
            get { return LocalizedStrings.Instance.error_shell_selection; }
        }

        public static string report_result_empty_selection
        {
            get { return LocalizedStrings.Instance.report_result_empty_selection; }
        }

        public static string backup_complete
        {
            get { return LocalizedStrings.Instance.backup_complete; }
        }

        public static string backup_warning
        {
            get { return LocalizedStrings.Instance.backup_warning; }
        }

        public static string backup_error
        {
            get { return LocalizedStrings.Instance.backup_error; }
        }

        public static string restore_complete
        {
            get { return LocalizedStrings.Instance.restore_complete; }
        }

        public static string restore_warning
        {
            get { return LocalizedStrings.Instance.restore_warning; }
        }

        public static string restore_error
        {
            get { return LocalizedStrings.Instance.restore_error; }
        }

        public static string delete_complete
        {
            get { return LocalizedStrings.Instance.delete_complete; }
        }

        public static string delete_error
        {
            get { return LocalizedStrings.Instance.delete_error; }
        }

        public static string export_location_select
        {
            get { return LocalizedStrings.Instance.export_location_select; }
        }

        public static string import_location_select
        {
            get { return LocalizedStrings.Instance.import_location_select; }
        }

        public static string search_to_big
        {
            get { return LocalizedStrings.Instance.search_to_big; }
        }

        public static string warning
        {
            get { return LocalizedStrings.Instance.warning; }
        }

        public static string FileFilterTargetType_File
        {
            get { return LocalizedStrings.Instance.FileFilterTargetType_File; }
        }

        public static string FileFilterTargetType_Directory
        {
            get { return LocalizedStrings.Instance.FileFilterTargetType_Directory; }
        }

        public static string FileFilterTargetType_Any
        {
            get { return LocalizedStrings.Instance.FileFilterTargetType_Any; }
        }

        public static string configuration_restrictedaccess
        {
            get { return LocalizedStrings.Instance.configuration_restrictedaccess; }
        }

        public static string configuration_activate_restricted_access
        {
            get { return LocalizedStrings.Instance.configuration_activate_restricted_access; }
        }

        public static string configuration_desactivate
        {
            get { return LocalizedStrings.Instance.configuration_desactivate; }
        }

        public static string configuration_modify_administrator_email
        {
            get { return LocalizedStrings.Instance.configuration_modify_administrator_email; }
        }

        public static string configuration_modify_administrator_lost_email
        {
            get { return LocalizedStrings.Instance.configuration_modify_administrator_lost_email; }
        }

        public static string configuration_modify_administrator_password
        {
            get { return LocalizedStrings.Instance.configuration_modify_administrator_password; }
        }

        public static string configuration_modifiedinserver
        {
            get { return LocalizedStrings.Instance.configuration_modifiedinserver; }
        }

        public static string snapshot_download_title
        {
            get { return LocalizedStrings.Instance.snapshot_download_title; }
        }

        public static string snapshot_downloading
        {
            get { return LocalizedStrings.Instance.snapshot_downloading; }
        }

        public static string report_result_maintenance_mode
        {
            get { return LocalizedStrings.Instance.report_result_maintenance_mode; }
        }

        public static string wizard_diskstobesaved
        {
            get { return LocalizedStrings.Instance.wizard_diskstobesaved; }
        }

        public static string preparation_trame
        {
            get { return LocalizedStrings.Instance.preparation_trame; }
        }

        public static string sending_trame
        {
            get { return LocalizedStrings.Instance.sending_trame; }
        }

        public static string downloading_trame
        {
            get { return LocalizedStrings.Instance.downloading_trame; }
        }

        public static string backuptest_Mtu
        {
            get { return LocalizedStrings.Instance.backuptest_Mtu; }
        }

        public static string backuptest_Mtu_desc
        {
            get { return LocalizedStrings.Instance.backuptest_Mtu_desc; }
        }

        public static string backup_test_Success_Warning
        {
            get { return LocalizedStrings.Instance.backup_test_Success_Warning; }
        }

        public static string backup_test_Success_Fail
        {
            get { return LocalizedStrings.Instance.backup_test_Success_Fail; }
        }

        public static string account_msgReAssociateComputer
        {
            get { return LocalizedStrings.Instance.account_msgReAssociateComputer; }
        }

        public static string saveSet_name
        {
            get { return LocalizedStrings.Instance.saveSet_name; }
        }

        public static string reinstall_restore_data
        {
            get { return LocalizedStrings.Instance.reinstall_restore_data; }
        }

        public static string msg_deleteComputer_reconfirm
        {
            get { return LocalizedStrings.Instance.msg_deleteComputer_reconfirm; }
        }

        public static string ConfigExportSubtitle
        {
            get { return LocalizedStrings.Instance.ConfigExportSubtitle; }
        }

        public static string ConfigImportSubtitle
        {
            get { return LocalizedStrings.Instance.ConfigImportSubtitle; }
        }

        public static string schedule_continuously
        {
            get { return LocalizedStrings.Instance.schedule_continuously; }
        }

        public static string Folder_not_found
        {
            get { return LocalizedStrings.Instance.Folder_not_found; }
        }

        public static string configuration_disconnectedtitle
        {
            get { return LocalizedStrings.Instance.configuration_disconnectedtitle; }
        }

        public static string local_folder_not_writable
        {
            get { return LocalizedStrings.Instance.local_folder_not_writable; }
        }

        public static string disconnected_configuration_title
        {
            get { return LocalizedStrings.Instance.disconnected_configuration_title; }
        }

        public static string msg_disconnectedaveset_confirm_title
        {
            get { return LocalizedStrings.Instance.msg_disconnectedaveset_confirm_title; }
        }

        public static string msg_disconnectedaveset_confirm2
        {
            get { return LocalizedStrings.Instance.msg_disconnectedaveset_confirm2; }
        }

        public static string msg_chagnge_disconnectedaveset_confirm1
        {
            get { return LocalizedStrings.Instance.msg_chagnge_disconnectedaveset_confirm1; }
        }

        public static string Sync_title_format
        {
            get { return LocalizedStrings.Instance.Sync_title_format; }
        }

        public static string dashboard_stopSync
        {
            get { return LocalizedStrings.Instance.dashboard_stopSync; }
        }

        public static string synchro_complete
        {
            get { return LocalizedStrings.Instance.synchro_complete; }
        }

        public static string synchro_error
        {
            get { return LocalizedStrings.Instance.synchro_error; }
        }

        public static string transfere_continuesync
        {
            get { return LocalizedStrings.Instance.transfere_continuesync; }
        }

        public static string confirm_abort_sync
        {
            get { return LocalizedStrings.Instance.confirm_abort_sync; }
        }

        public static string synchronisation_reports
        {
            get { return LocalizedStrings.Instance.synchronisation_reports; }
        }

        public static string group_application_custom
        {
            get { return LocalizedStrings.Instance.group_application_custom; }
        }

        public static string disconnectedaveset_invalid_folder_location
        {
            get { return LocalizedStrings.Instance.disconnectedaveset_invalid_folder_location; }
        }

        public static string test_custom_app_warning
        {
            get { return LocalizedStrings.Instance.test_custom_app_warning; }
        }

        public static string customAppWindowsAuthentication_warning
        {
            get { return LocalizedStrings.Instance.customAppWindowsAuthentication_warning; }
        }

        public static string customAppDelete_warning
        {
            get { return LocalizedStrings.Instance.customAppDelete_warning; }
        }

        public static string customAppDelete_error
        {
            get { return LocalizedStrings.Instance.customAppDelete_error; }
        }

        public static string schedule_Manually
        {
            get { return LocalizedStrings.Instance.schedule_Manually; }
        }

        public static string custom_app_warning
        {
            get { return LocalizedStrings.Instance.custom_app_warning; }
        }

        public static string planification_task_delete_confirm
        {
            get { return LocalizedStrings.Instance.planification_task_delete_confirm; }
        }

        public static string planification_task_delete_confirm2
        {
            get { return LocalizedStrings.Instance.planification_task_delete_confirm2; }
        }

        public static string snapshot_header
        {
            get { return LocalizedStrings.Instance.snapshot_header; }
        }

        public static string planification_disable
        {
            get { return LocalizedStrings.Instance.planification_disable; }
        }

        public static string planification_task_disable_confirm
        {
            get { return LocalizedStrings.Instance.planification_task_disable_confirm; }
        }

        public static string msg_deletesnapshot_confirm
        {
            get { return LocalizedStrings.Instance.msg_deletesnapshot_confirm; }
        }

        public static string msg_deletesnapshot_reconfirm
        {
            get { return LocalizedStrings.Instance.msg_deletesnapshot_reconfirm; }
        }

        public static string msg_deletesnapshot_title
        {
            get { return LocalizedStrings.Instance.msg_deletesnapshot_title; }
        }

        public static string msg_deletesnapshot_Error
        {
            get { return LocalizedStrings.Instance.msg_deletesnapshot_Error; }
        }

        public static string SnapshotList_DialogTitle
        {
            get { return LocalizedStrings.Instance.SnapshotList_DialogTitle; }
        }

        public static string custom_app_already_exist
        {
            get { return LocalizedStrings.Instance.custom_app_already_exist; }
        }

        public static string custom_app_sql_connection_failed
        {
            get { return LocalizedStrings.Instance.custom_app_sql_connection_failed; }
        }

        public static string SystematicExt_extensionexists
        {
            get { return LocalizedStrings.Instance.SystematicExt_extensionexists; }
        }

        public static string configuration_SystematicExtensionstitle
        {
            get { return LocalizedStrings.Instance.configuration_SystematicExtensionstitle; }
        }

        public static string configuration_SystematicExtensionsWarning
        {
            get { return LocalizedStrings.Instance.configuration_SystematicExtensionsWarning; }
        }

        public static string planification_task_snapshotMax_warning
        {
            get { return LocalizedStrings.Instance.planification_task_snapshotMax_warning; }
        }

        public static string planification_custom_task_snapshotMin_warning
        {
            get { return LocalizedStrings.Instance.planification_custom_task_snapshotMin_warning; }
        }

        public static string invalid_folder_custom_app_warning
        {
            get { return LocalizedStrings.Instance.invalid_folder_custom_app_warning; }
        }

        public static string deleteSnapshot_complete
        {
            get { return LocalizedStrings.Instance.deleteSnapshot_complete; }
        }

        public static string deleteSnapshot_uncomplete
        {
            get { return LocalizedStrings.Instance.deleteSnapshot_uncomplete; }
        }

        public static string restore_overwrite_warning
        {
            get { return LocalizedStrings.Instance.restore_overwrite_warning; }
        }

        public static string planification_task_oldsnapshotMax_warning
        {
            get { return LocalizedStrings.Instance.planification_task_oldsnapshotMax_warning; }
        }

        public static string ApplicationEventType_ConsoleActionRunBackup
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionRunBackup; }
        }

        public static string ApplicationEventType_ConsoleActionCreateSaveset
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionCreateSaveset; }
        }

        public static string ApplicationEventType_ConsoleActionConfig
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionConfig; }
        }

        public static string ApplicationEventType_ConsoleActionEnableRestrictedAccess
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionEnableRestrictedAccess; }
        }

        public static string ApplicationEventType_ConsoleActionDisableRestrictedAccess
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionDisableRestrictedAccess; }
        }

        public static string ApplicationEventType_ConsoleActionSynchroConnect
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionSynchroConnect; }
        }

        public static string ApplicationEventType_ConsoleActionSynchroDisconnect
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionSynchroDisconnect; }
        }

        public static string ApplicationEventType_ConsoleActionSynchroFailure
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionSynchroFailure; }
        }

        public static string schedule_select
        {
            get { return LocalizedStrings.Instance.schedule_select; }
        }

        public static string protection_resetpassword
        {
            get { return LocalizedStrings.Instance.protection_resetpassword; }
        }

        public static string protection_resetpassword_messageok
        {
            get { return LocalizedStrings.Instance.protection_resetpassword_messageok; }
        }

        public static string encryption_key_title
        {
            get { return LocalizedStrings.Instance.encryption_key_title; }
        }

        public static string enter_encryption_key_title
        {
            get { return LocalizedStrings.Instance.enter_encryption_key_title; }
        }

        public static string encryption_key_error
        {
            get { return LocalizedStrings.Instance.encryption_key_error; }
        }

        public static string messageBox_validate
        {
            get { return LocalizedStrings.Instance.messageBox_validate; }
        }

        public static string messageBox_continueWithoutPassword
        {
            get { return LocalizedStrings.Instance.messageBox_continueWithoutPassword; }
        }

        public static string encryption_key_confirm_error
        {
            get { return LocalizedStrings.Instance.encryption_key_confirm_error; }
        }

        public static string ApplicationEventType_ConsoleActionChangeWorkSpace
        {
            get { return LocalizedStrings.Instance.ApplicationEventType_ConsoleActionChangeWorkSpace; }
        }
    }
}
