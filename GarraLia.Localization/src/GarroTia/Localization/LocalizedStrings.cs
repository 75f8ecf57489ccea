using System.Resources;

namespace GarroTia.Localization
{
    /// <summary>
    /// Single shared lookup for the application's display texts. Every member reads its text from
    /// the embedded resources on each call, so nothing is cached here beyond what ResourceManager
    /// caches itself.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Assigned once in the private constructor and never replaced, so every caller shares the
        /// same resource sets.
        /// </summary>
        private readonly ResourceManager _resourceManager;

        /// <summary>
        /// Created during type initialization, before the first member access. If the resource
        /// lookup setup throws, the type fails to initialize and every later access to Instance
        /// fails as well.
        /// </summary>
        private static readonly LocalizedStrings _instance = new LocalizedStrings();

        /// <summary>
        /// Private so that Instance is the only way to get an object, which keeps one
        /// ResourceManager per process.
        /// </summary>
        private LocalizedStrings()
        {
            // The base name must equal the namespace-qualified name of the embedded .resources
            // file, and the assembly must be the one that embeds it. If either is wrong, the
            // constructor still succeeds, but the first GetString call throws
            // MissingManifestResourceException.
            _resourceManager = new ResourceManager("GarroTia.Localization.LocalizedStrings", typeof(LocalizedStrings).Assembly);
        }

        public static LocalizedStrings Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Exposed so callers can pass an explicit culture or enumerate resource sets. Lookups
        /// through it share the same cache as the properties below.
        /// </summary>
        public ResourceManager ResourceManager
        {
            get
            {
                return _resourceManager;
            }
        }

        /// <summary>
        /// Lookup by runtime key, for texts that have no property below. It uses the current
        /// thread's UI culture at call time and falls back to the neutral resources. A key that no
        /// culture defines returns null, and a null name throws ArgumentNullException. Keys are
        /// case-sensitive because IgnoreCase is left false.
        /// </summary>
        public string this[string name]
        {
            get
            {
                // No culture is passed, so the result follows Thread.CurrentUICulture of the
                // calling thread. A background thread with a different UI culture gets different
                // text for the same key.
                return _resourceManager.GetString(name);
            }
        }
        
        /// <summary>
        /// Each property below repeats the same pattern. The returned key literal must match the
        /// resource name exactly, because a typo compiles fine and only shows up as a null text at
        /// run time. Because the value is read on every access, changing the UI culture takes
        /// effect on the next read without recreating the instance.
        /// </summary>
        public string file
        {
            get
            {
                return _resourceManager.GetString("file");
            }
        }
        
        public string folder
        {
            get
            {
                return _resourceManager.GetString("folder");
            }
        }
        
        public string method_manual
        {
            get
            {
                return _resourceManager.GetString("method_manual");
            }
        }
        
        public string oper_save
        {
            get
            {
                return _resourceManager.GetString("oper_save");
            }
        }
        
        public string saveSet_checkAuth
        {
            get
            {
                return _resourceManager.GetString("saveSet_checkAuth");
            }
        }
        
        public string saveSet_CheckInfo
        {
            get
            {
                return _resourceManager.GetString("saveSet_CheckInfo");
            }
        }
        
        public string saveSet_finalReport
        {
            get
            {
                return _resourceManager.GetString("saveSet_finalReport");
            }
        }
        
        public string saveSet_Restore
        {
            get
            {
                return _resourceManager.GetString("saveSet_Restore");
            }
        }
        
        public string saveSet_restoreCancel
        {
            get
            {
                return _resourceManager.GetString("saveSet_restoreCancel");
            }
        }
        
        public string saveSet_restoreFinish
        {
            get
            {
                return _resourceManager.GetString("saveSet_restoreFinish");
            }
        }
        
        public string saveSet_restoreError
        {
            get
            {
                return _resourceManager.GetString("saveSet_restoreError");
            }
        }
        
        public string saveSet_Backup
        {
            get
            {
                return _resourceManager.GetString("saveSet_Backup");
            }
        }
        
        public string saveSet_saveCancel
        {
            get
            {
                return _resourceManager.GetString("saveSet_saveCancel");
            }
        }
        
        public string saveSet_saveError
        {
            get
            {
                return _resourceManager.GetString("saveSet_saveError");
            }
        }
        
        public string saveSet_saveFinish
        {
            get
            {
                return _resourceManager.GetString("saveSet_saveFinish");
            }
        }
        
        public string saveSet_saveScan
        {
            get
            {
                return _resourceManager.GetString("saveSet_saveScan");
            }
        }
        
        public string saveSet_scanReport
        {
            get
            {
                return _resourceManager.GetString("saveSet_scanReport");
            }
        }
        
        public string saveSet_sendDb
        {
            get
            {
                return _resourceManager.GetString("saveSet_sendDb");
            }
        }
        
        public string saveSet_completeReport
        {
            get
            {
                return _resourceManager.GetString("saveSet_completeReport");
            }
        }
        
        public string saveSet_sendFile
        {
            get
            {
                return _resourceManager.GetString("saveSet_sendFile");
            }
        }
        
        public string saveSet_sendReport
        {
            get
            {
                return _resourceManager.GetString("saveSet_sendReport");
            }
        }
        
        public string saveSet_shadowCopy
        {
            get
            {
                return _resourceManager.GetString("saveSet_shadowCopy");
            }
        }
        
        public string scanFile
        {
            get
            {
                return _resourceManager.GetString("scanFile");
            }
        }
        
        public string saveSet_fullReport
        {
            get
            {
                return _resourceManager.GetString("saveSet_fullReport");
            }
        }
        
        public string saveSet_sendLog
        {
            get
            {
                return _resourceManager.GetString("saveSet_sendLog");
            }
        }
        
        public string saveSet_start
        {
            get
            {
                return _resourceManager.GetString("saveSet_start");
            }
        }
        
        public string saveSet_preBackupScript
        {
            get
            {
                return _resourceManager.GetString("saveSet_preBackupScript");
            }
        }
        
        public string saveSet_postBackupScript
        {
            get
            {
                return _resourceManager.GetString("saveSet_postBackupScript");
            }
        }
        
        public string saveSet_restoreShortReportKO
        {
            get
            {
                return _resourceManager.GetString("saveSet_restoreShortReportKO");
            }
        }
        
        public string saveSet_restoreShortReportOK
        {
            get
            {
                return _resourceManager.GetString("saveSet_restoreShortReportOK");
            }
        }
        
        public string connection_lost
        {
            get
            {
                return _resourceManager.GetString("connection_lost");
            }
        }
        
        public string save_block
        {
            get
            {
                return _resourceManager.GetString("save_block");
            }
        }
        
        public string method_auto
        {
            get
            {
                return _resourceManager.GetString("method_auto");
            }
        }
        
        public string oper_deletion
        {
            get
            {
                return _resourceManager.GetString("oper_deletion");
            }
        }
        
        public string oper_deletion_Result
        {
            get
            {
                return _resourceManager.GetString("oper_deletion_Result");
            }
        }
        
        /// <summary>
        /// Values whose names end in FormatPattern or _format are returned exactly as stored. Any
        /// placeholders in them are filled in by the caller, not here.
        /// </summary>
        public string BFormatPattern
        {
            get
            {
                return _resourceManager.GetString("BFormatPattern");
            }
        }
        
        public string GBFormatPattern
        {
            get
            {
                return _resourceManager.GetString("GBFormatPattern");
            }
        }
        
        public string KBFormatPattern
        {
            get
            {
                return _resourceManager.GetString("KBFormatPattern");
            }
        }
        
        public string longDate_no
        {
            get
            {
                return _resourceManager.GetString("longDate_no");
            }
        }
        
        public string MBFormatPattern
        {
            get
            {
                return _resourceManager.GetString("MBFormatPattern");
            }
        }
        
        public string timeFormat_day
        {
            get
            {
                return _resourceManager.GetString("timeFormat_day");
            }
        }
        
        public string timeFormat_hour
        {
            get
            {
                return _resourceManager.GetString("timeFormat_hour");
            }
        }
        
        public string timeFormat_minute
        {
            get
            {
                return _resourceManager.GetString("timeFormat_minute");
            }
        }
        
        public string checkUpdate_error
        {
            get
            {
                return _resourceManager.GetString("checkUpdate_error");
            }
        }
        
        public string checkUpdate_maj
        {
            get
            {
                return _resourceManager.GetString("checkUpdate_maj");
            }
        }
        
        public string checkUpdate_majCritical
        {
            get
            {
                return _resourceManager.GetString("checkUpdate_majCritical");
            }
        }
        
        public string checkUpdate_no
        {
            get
            {
                return _resourceManager.GetString("checkUpdate_no");
            }
        }
        
        public string error_connectionLost
        {
            get
            {
                return _resourceManager.GetString("error_connectionLost");
            }
        }
        
        public string Report_TypeDelete
        {
            get
            {
                return _resourceManager.GetString("Report_TypeDelete");
            }
        }
        
        public string Report_TypeNormal
        {
            get
            {
                return _resourceManager.GetString("Report_TypeNormal");
            }
        }
        
        public string Report_TypeRestauration
        {
            get
            {
                return _resourceManager.GetString("Report_TypeRestauration");
            }
        }
        
        public string Report_TypeSynchro
        {
            get
            {
                return _resourceManager.GetString("Report_TypeSynchro");
            }
        }
        
        public string Time_Template
        {
            get
            {
                return _resourceManager.GetString("Time_Template");
            }
        }
        
        public string Utils_Gb
        {
            get
            {
                return _resourceManager.GetString("Utils_Gb");
            }
        }
        
        public string Utils_Mb
        {
            get
            {
                return _resourceManager.GetString("Utils_Mb");
            }
        }
        
        public string migrate_selection_table
        {
            get
            {
                return _resourceManager.GetString("migrate_selection_table");
            }
        }
        
        public string saveset_update
        {
            get
            {
                return _resourceManager.GetString("saveset_update");
            }
        }
        
        public string dashboard_scheduleManual
        {
            get
            {
                return _resourceManager.GetString("dashboard_scheduleManual");
            }
        }
        
        public string app_cannotupdate
        {
            get
            {
                return _resourceManager.GetString("app_cannotupdate");
            }
        }
        
        public string app_isupdated
        {
            get
            {
                return _resourceManager.GetString("app_isupdated");
            }
        }
        
        public string app_need_toupdate
        {
            get
            {
                return _resourceManager.GetString("app_need_toupdate");
            }
        }
        
        public string messageBox_no
        {
            get
            {
                return _resourceManager.GetString("messageBox_no");
            }
        }
        
        public string messageBox_yes
        {
            get
            {
                return _resourceManager.GetString("messageBox_yes");
            }
        }
        
        public string error_copy_details
        {
            get
            {
                return _resourceManager.GetString("error_copy_details");
            }
        }
        
        public string other
        {
            get
            {
                return _resourceManager.GetString("other");
            }
        }
        
        public string main_menu_agenda
        {
            get
            {
                return _resourceManager.GetString("main_menu_agenda");
            }
        }
        
        public string main_menu_backup
        {
            get
            {
                return _resourceManager.GetString("main_menu_backup");
            }
        }
        
        public string main_menu_configuration
        {
            get
            {
                return _resourceManager.GetString("main_menu_configuration");
            }
        }
        
        public string main_menu_dashboard
        {
            get
            {
                return _resourceManager.GetString("main_menu_dashboard");
            }
        }
        
        public string main_menu_restore
        {
            get
            {
                return _resourceManager.GetString("main_menu_restore");
            }
        }
        
        public string main_search
        {
            get
            {
                return _resourceManager.GetString("main_search");
            }
        }
        
        public string wait_retry
        {
            get
            {
                return _resourceManager.GetString("wait_retry");
            }
        }
        
        public string menuitem_advancedrestore
        {
            get
            {
                return _resourceManager.GetString("menuitem_advancedrestore");
            }
        }
        
        public string menuitem_agenda
        {
            get
            {
                return _resourceManager.GetString("menuitem_agenda");
            }
        }
        
        public string menuitem_restore
        {
            get
            {
                return _resourceManager.GetString("menuitem_restore");
            }
        }
        
        public string menuitem_configuration
        {
            get
            {
                return _resourceManager.GetString("menuitem_configuration");
            }
        }
        
        public string menuitem_createnewsaveset
        {
            get
            {
                return _resourceManager.GetString("menuitem_createnewsaveset");
            }
        }
        
        public string menuitem_mycomputer
        {
            get
            {
                return _resourceManager.GetString("menuitem_mycomputer");
            }
        }
        
        public string menuitem_mysavesetlist
        {
            get
            {
                return _resourceManager.GetString("menuitem_mysavesetlist");
            }
        }
        
        public string menuitem_reports
        {
            get
            {
                return _resourceManager.GetString("menuitem_reports");
            }
        }
        
        public string menuitem_scheduledrestore
        {
            get
            {
                return _resourceManager.GetString("menuitem_scheduledrestore");
            }
        }
        
        public string app_version
        {
            get
            {
                return _resourceManager.GetString("app_version");
            }
        }
        
        public string app_build
        {
            get
            {
                return _resourceManager.GetString("app_build");
            }
        }
        
        public string btn_checkupdates
        {
            get
            {
                return _resourceManager.GetString("btn_checkupdates");
            }
        }
        
        public string btn_install
        {
            get
            {
                return _resourceManager.GetString("btn_install");
            }
        }
        
        public string btn_clean
        {
            get
            {
                return _resourceManager.GetString("btn_clean");
            }
        }
        
        public string btn_getmore_storage
        {
            get
            {
                return _resourceManager.GetString("btn_getmore_storage");
            }
        }
        
        public string btn_update_details
        {
            get
            {
                return _resourceManager.GetString("btn_update_details");
            }
        }
        
        public string files
        {
            get
            {
                return _resourceManager.GetString("files");
            }
        }
        
        public string last_complete_backup
        {
            get
            {
                return _resourceManager.GetString("last_complete_backup");
            }
        }
        
        public string last_update_check
        {
            get
            {
                return _resourceManager.GetString("last_update_check");
            }
        }
        
        public string never_backuped
        {
            get
            {
                return _resourceManager.GetString("never_backuped");
            }
        }
        
        public string nobackup_since
        {
            get
            {
                return _resourceManager.GetString("nobackup_since");
            }
        }
        
        public string of_data_format
        {
            get
            {
                return _resourceManager.GetString("of_data_format");
            }
        }
        
        public string storage_space_total
        {
            get
            {
                return _resourceManager.GetString("storage_space_total");
            }
        }
        
        public string storage_space_unlimited
        {
            get
            {
                return _resourceManager.GetString("storage_space_unlimited");
            }
        }
        
        public string title_activities
        {
            get
            {
                return _resourceManager.GetString("title_activities");
            }
        }
        
        public string title_mysavesets
        {
            get
            {
                return _resourceManager.GetString("title_mysavesets");
            }
        }
        
        public string title_storage
        {
            get
            {
                return _resourceManager.GetString("title_storage");
            }
        }
        
        public string update_date
        {
            get
            {
                return _resourceManager.GetString("update_date");
            }
        }
        
        public string used_storage_percent_format
        {
            get
            {
                return _resourceManager.GetString("used_storage_percent_format");
            }
        }
        
        public string main_popupMessage
        {
            get
            {
                return _resourceManager.GetString("main_popupMessage");
            }
        }
        
        public string main_popupTitle
        {
            get
            {
                return _resourceManager.GetString("main_popupTitle");
            }
        }
        
        public string mysavesetlist
        {
            get
            {
                return _resourceManager.GetString("mysavesetlist");
            }
        }
        
        public string cancel
        {
            get
            {
                return _resourceManager.GetString("cancel");
            }
        }
        
        public string completebackup
        {
            get
            {
                return _resourceManager.GetString("completebackup");
            }
        }
        
        public string delete
        {
            get
            {
                return _resourceManager.GetString("delete");
            }
        }
        
        public string rename
        {
            get
            {
                return _resourceManager.GetString("rename");
            }
        }
        
        public string displaybackups
        {
            get
            {
                return _resourceManager.GetString("displaybackups");
            }
        }
        
        public string LastBackupState
        {
            get
            {
                return _resourceManager.GetString("LastBackupState");
            }
        }
        
        public string LastCompleteBackupDate
        {
            get
            {
                return _resourceManager.GetString("LastCompleteBackupDate");
            }
        }
        
        public string notsaved
        {
            get
            {
                return _resourceManager.GetString("notsaved");
            }
        }
        
        public string TotalSize
        {
            get
            {
                return _resourceManager.GetString("TotalSize");
            }
        }
        
        public string filestosave
        {
            get
            {
                return _resourceManager.GetString("filestosave");
            }
        }
        
        public string numberoffilesformat
        {
            get
            {
                return _resourceManager.GetString("numberoffilesformat");
            }
        }
        
        public string otherfilestosave
        {
            get
            {
                return _resourceManager.GetString("otherfilestosave");
            }
        }
        
        public string saveset_selection_modify
        {
            get
            {
                return _resourceManager.GetString("saveset_selection_modify");
            }
        }
        
        public string saveset_planification_modify
        {
            get
            {
                return _resourceManager.GetString("saveset_planification_modify");
            }
        }
        
        public string saveset_location
        {
            get
            {
                return _resourceManager.GetString("saveset_location");
            }
        }
        
        public string stockevo_park
        {
            get
            {
                return _resourceManager.GetString("stockevo_park");
            }
        }
        
        public string stockevo_usedby
        {
            get
            {
                return _resourceManager.GetString("stockevo_usedby");
            }
        }
        
        public string title_mypark
        {
            get
            {
                return _resourceManager.GetString("title_mypark");
            }
        }
        
        public string usedstorage_lastperiod
        {
            get
            {
                return _resourceManager.GetString("usedstorage_lastperiod");
            }
        }
        
        public string computers_name
        {
            get
            {
                return _resourceManager.GetString("computers_name");
            }
        }
        
        public string total_storage
        {
            get
            {
                return _resourceManager.GetString("total_storage");
            }
        }
        
        public string options_saveNow
        {
            get
            {
                return _resourceManager.GetString("options_saveNow");
            }
        }
        
        public string messagebox_autoclose
        {
            get
            {
                return _resourceManager.GetString("messagebox_autoclose");
            }
        }
        
        public string update_title
        {
            get
            {
                return _resourceManager.GetString("update_title");
            }
        }
        
        public string pUse_DontDisplay
        {
            get
            {
                return _resourceManager.GetString("pUse_DontDisplay");
            }
        }
        
        public string progress_close
        {
            get
            {
                return _resourceManager.GetString("progress_close");
            }
        }
        
        public string progress_file
        {
            get
            {
                return _resourceManager.GetString("progress_file");
            }
        }
        
        public string dashboard_welcome
        {
            get
            {
                return _resourceManager.GetString("dashboard_welcome");
            }
        }
        
        public string global_cancel
        {
            get
            {
                return _resourceManager.GetString("global_cancel");
            }
        }
        
        public string global_connection
        {
            get
            {
                return _resourceManager.GetString("global_connection");
            }
        }
        
        public string global_name
        {
            get
            {
                return _resourceManager.GetString("global_name");
            }
        }
        
        public string login_describe
        {
            get
            {
                return _resourceManager.GetString("login_describe");
            }
        }
        
        public string login_forgotten_password
        {
            get
            {
                return _resourceManager.GetString("login_forgotten_password");
            }
        }
        
        public string login_forgotten_passphrase
        {
            get
            {
                return _resourceManager.GetString("login_forgotten_passphrase");
            }
        }
        
        public string login_language
        {
            get
            {
                return _resourceManager.GetString("login_language");
            }
        }
        
        public string login_nickDescribe
        {
            get
            {
                return _resourceManager.GetString("login_nickDescribe");
            }
        }
        
        public string add_saveset
        {
            get
            {
                return _resourceManager.GetString("add_saveset");
            }
        }
        
        public string backup
        {
            get
            {
                return _resourceManager.GetString("backup");
            }
        }
        
        public string date
        {
            get
            {
                return _resourceManager.GetString("date");
            }
        }
        
        public string display_reports
        {
            get
            {
                return _resourceManager.GetString("display_reports");
            }
        }
        
        public string myreportlist
        {
            get
            {
                return _resourceManager.GetString("myreportlist");
            }
        }
        
        public string savesetname
        {
            get
            {
                return _resourceManager.GetString("savesetname");
            }
        }
        
        public string type
        {
            get
            {
                return _resourceManager.GetString("type");
            }
        }
        
        public string erased_set
        {
            get
            {
                return _resourceManager.GetString("erased_set");
            }
        }
        
        public string restoration
        {
            get
            {
                return _resourceManager.GetString("restoration");
            }
        }
        
        public string backup_method
        {
            get
            {
                return _resourceManager.GetString("backup_method");
            }
        }
        
        public string begin
        {
            get
            {
                return _resourceManager.GetString("begin");
            }
        }
        
        public string restore_method
        {
            get
            {
                return _resourceManager.GetString("restore_method");
            }
        }
        
        public string end
        {
            get
            {
                return _resourceManager.GetString("end");
            }
        }
        
        public string Operation_Time
        {
            get
            {
                return _resourceManager.GetString("Operation_Time");
            }
        }
        
        public string analyse_results
        {
            get
            {
                return _resourceManager.GetString("analyse_results");
            }
        }
        
        public string error_number
        {
            get
            {
                return _resourceManager.GetString("error_number");
            }
        }
        
        public string files_notdeleted
        {
            get
            {
                return _resourceManager.GetString("files_notdeleted");
            }
        }
        
        public string files_deleted
        {
            get
            {
                return _resourceManager.GetString("files_deleted");
            }
        }
        
        public string files_tosave
        {
            get
            {
                return _resourceManager.GetString("files_tosave");
            }
        }
        
        public string files_torestore
        {
            get
            {
                return _resourceManager.GetString("files_torestore");
            }
        }
        
        public string files_restored
        {
            get
            {
                return _resourceManager.GetString("files_restored");
            }
        }
        
        public string files_notrestored
        {
            get
            {
                return _resourceManager.GetString("files_notrestored");
            }
        }
        
        public string operation_results
        {
            get
            {
                return _resourceManager.GetString("operation_results");
            }
        }
        
        public string report_details
        {
            get
            {
                return _resourceManager.GetString("report_details");
            }
        }
        
        public string saved_files
        {
            get
            {
                return _resourceManager.GetString("saved_files");
            }
        }
        
        public string scan_files
        {
            get
            {
                return _resourceManager.GetString("scan_files");
            }
        }
        
        public string scanned_files
        {
            get
            {
                return _resourceManager.GetString("scanned_files");
            }
        }
        
        public string unsaved_files
        {
            get
            {
                return _resourceManager.GetString("unsaved_files");
            }
        }
        
        public string confnewsaveset
        {
            get
            {
                return _resourceManager.GetString("confnewsaveset");
            }
        }
        
        public string newsaveset
        {
            get
            {
                return _resourceManager.GetString("newsaveset");
            }
        }
        
        public string save
        {
            get
            {
                return _resourceManager.GetString("save");
            }
        }
        
        public string configure
        {
            get
            {
                return _resourceManager.GetString("configure");
            }
        }
        
        public string defaultsavesetname
        {
            get
            {
                return _resourceManager.GetString("defaultsavesetname");
            }
        }
        
        public string wizard_filestobesaved
        {
            get
            {
                return _resourceManager.GetString("wizard_filestobesaved");
            }
        }
        
        public string modify
        {
            get
            {
                return _resourceManager.GetString("modify");
            }
        }
        
        public string wizard_newsavesetname
        {
            get
            {
                return _resourceManager.GetString("wizard_newsavesetname");
            }
        }
        
        public string select
        {
            get
            {
                return _resourceManager.GetString("select");
            }
        }
        
        public string options_and
        {
            get
            {
                return _resourceManager.GetString("options_and");
            }
        }
        
        public string options_autoModif
        {
            get
            {
                return _resourceManager.GetString("options_autoModif");
            }
        }
        
        public string options_battery
        {
            get
            {
                return _resourceManager.GetString("options_battery");
            }
        }
        
        public string options_frequenceDefine
        {
            get
            {
                return _resourceManager.GetString("options_frequenceDefine");
            }
        }
        
        public string options_Month_eachMonth
        {
            get
            {
                return _resourceManager.GetString("options_Month_eachMonth");
            }
        }
        
        public string options_Month_the
        {
            get
            {
                return _resourceManager.GetString("options_Month_the");
            }
        }
        
        public string options_neverLaunchBackupBetween
        {
            get
            {
                return _resourceManager.GetString("options_neverLaunchBackupBetween");
            }
        }
        
        public string options_shutdown
        {
            get
            {
                return _resourceManager.GetString("options_shutdown");
            }
        }
        
        public string options_shutdown_help
        {
            get
            {
                return _resourceManager.GetString("options_shutdown_help");
            }
        }
        
        public string wizard_options
        {
            get
            {
                return _resourceManager.GetString("wizard_options");
            }
        }
        
        public string wizard_planification
        {
            get
            {
                return _resourceManager.GetString("wizard_planification");
            }
        }
        
        public string wizard_planification_restore
        {
            get
            {
                return _resourceManager.GetString("wizard_planification_restore");
            }
        }
        
        public string options_computerstartlaunch
        {
            get
            {
                return _resourceManager.GetString("options_computerstartlaunch");
            }
        }
        
        public string options_firstbackup
        {
            get
            {
                return _resourceManager.GetString("options_firstbackup");
            }
        }
        
        public string options_at
        {
            get
            {
                return _resourceManager.GetString("options_at");
            }
        }
        
        public string options_hide
        {
            get
            {
                return _resourceManager.GetString("options_hide");
            }
        }
        
        public string restore_title
        {
            get
            {
                return _resourceManager.GetString("restore_title");
            }
        }
        
        public string restore_description
        {
            get
            {
                return _resourceManager.GetString("restore_description");
            }
        }
        
        public string restore_now
        {
            get
            {
                return _resourceManager.GetString("restore_now");
            }
        }
        
        public string save_now
        {
            get
            {
                return _resourceManager.GetString("save_now");
            }
        }
        
        public string accept
        {
            get
            {
                return _resourceManager.GetString("accept");
            }
        }
        
        public string restore_select_saveset
        {
            get
            {
                return _resourceManager.GetString("restore_select_saveset");
            }
        }
        
        public string files_to_restore
        {
            get
            {
                return _resourceManager.GetString("files_to_restore");
            }
        }
        
        public string file_version
        {
            get
            {
                return _resourceManager.GetString("file_version");
            }
        }
        
        public string none_backup
        {
            get
            {
                return _resourceManager.GetString("none_backup");
            }
        }
        
        public string numberoffoldersformat
        {
            get
            {
                return _resourceManager.GetString("numberoffoldersformat");
            }
        }
        
        public string older_backup
        {
            get
            {
                return _resourceManager.GetString("older_backup");
            }
        }
        
        public string restore_custom_location
        {
            get
            {
                return _resourceManager.GetString("restore_custom_location");
            }
        }
        
        public string restore_location
        {
            get
            {
                return _resourceManager.GetString("restore_location");
            }
        }
        
        public string restore_rule
        {
            get
            {
                return _resourceManager.GetString("restore_rule");
            }
        }
        
        public string restore_schedule
        {
            get
            {
                return _resourceManager.GetString("restore_schedule");
            }
        }
        
        public string selectF_valid
        {
            get
            {
                return _resourceManager.GetString("selectF_valid");
            }
        }
        
        public string RestoreRule_AlwaysReplace
        {
            get
            {
                return _resourceManager.GetString("RestoreRule_AlwaysReplace");
            }
        }
        
        public string RestoreRule_NeverReplace
        {
            get
            {
                return _resourceManager.GetString("RestoreRule_NeverReplace");
            }
        }
        
        public string RestoreRule_ReplaceLocalIfOlder
        {
            get
            {
                return _resourceManager.GetString("RestoreRule_ReplaceLocalIfOlder");
            }
        }
        
        public string DateCriteriaType_After
        {
            get
            {
                return _resourceManager.GetString("DateCriteriaType_After");
            }
        }
        
        public string DateCriteriaType_Before
        {
            get
            {
                return _resourceManager.GetString("DateCriteriaType_Before");
            }
        }
        
        public string FileDateCriteria_Created
        {
            get
            {
                return _resourceManager.GetString("FileDateCriteria_Created");
            }
        }
        
        public string FileDateCriteria_Deleted
        {
            get
            {
                return _resourceManager.GetString("FileDateCriteria_Deleted");
            }
        }
        
        public string FileDateCriteria_Modified
        {
            get
            {
                return _resourceManager.GetString("FileDateCriteria_Modified");
            }
        }
        
        public string no
        {
            get
            {
                return _resourceManager.GetString("no");
            }
        }
        
        public string ok
        {
            get
            {
                return _resourceManager.GetString("ok");
            }
        }
        
        public string yes
        {
            get
            {
                return _resourceManager.GetString("yes");
            }
        }
        
        public string messagebox_timeout_format
        {
            get
            {
                return _resourceManager.GetString("messagebox_timeout_format");
            }
        }
        
        public string date_modified
        {
            get
            {
                return _resourceManager.GetString("date_modified");
            }
        }
        
        public string filesToSave_format
        {
            get
            {
                return _resourceManager.GetString("filesToSave_format");
            }
        }
        
        public string filesToRestore_format
        {
            get
            {
                return _resourceManager.GetString("filesToRestore_format");
            }
        }
        
        public string name
        {
            get
            {
                return _resourceManager.GetString("name");
            }
        }
        
        public string size
        {
            get
            {
                return _resourceManager.GetString("size");
            }
        }
        
        public string total_saved_format
        {
            get
            {
                return _resourceManager.GetString("total_saved_format");
            }
        }
        
        public string max_space_format
        {
            get
            {
                return _resourceManager.GetString("max_space_format");
            }
        }
        
        public string selection_size_format
        {
            get
            {
                return _resourceManager.GetString("selection_size_format");
            }
        }
        
        public string FileFilterCriteria_FileName
        {
            get
            {
                return _resourceManager.GetString("FileFilterCriteria_FileName");
            }
        }
        
        public string FileFilterCriteria_ModificationDate
        {
            get
            {
                return _resourceManager.GetString("FileFilterCriteria_ModificationDate");
            }
        }
        
        public string FileFilterCriteria_Size
        {
            get
            {
                return _resourceManager.GetString("FileFilterCriteria_Size");
            }
        }
        
        public string FileFilterCriteria_Type
        {
            get
            {
                return _resourceManager.GetString("FileFilterCriteria_Type");
            }
        }
        
        public string FileFilterCriteria_State
        {
            get
            {
                return _resourceManager.GetString("FileFilterCriteria_State");
            }
        }
        
        public string FileFilterOperandHelp_FileName_Contains
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperandHelp_FileName_Contains");
            }
        }
        
        public string FileFilterOperandHelp_FileName_EndsWith
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperandHelp_FileName_EndsWith");
            }
        }
        
        public string FileFilterOperandHelp_FileName_MatchesWildcard
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperandHelp_FileName_MatchesWildcard");
            }
        }
        
        public string FileFilterOperandHelp_FileName_MatchesRegEx
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperandHelp_FileName_MatchesRegEx");
            }
        }
        
        public string FileFilterOperandHelp_FileName_StartsWith
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperandHelp_FileName_StartsWith");
            }
        }
        
        public string FileFilterOperandHelp_Size
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperandHelp_Size");
            }
        }
        
        public string FileFilterOperandHelp_Type
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperandHelp_Type");
            }
        }
        
        public string FileFilterOperand_Type_doc
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperand_Type_doc");
            }
        }
        
        public string FileFilterOperand_Type_img
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperand_Type_img");
            }
        }
        
        public string FileFilterOperand_Type_mus
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperand_Type_mus");
            }
        }
        
        public string FileFilterOperand_Type_other
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperand_Type_other");
            }
        }
        
        public string FileFilterOperator_FileName_Contains
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_FileName_Contains");
            }
        }
        
        public string FileFilterOperator_FileName_EndsWith
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_FileName_EndsWith");
            }
        }
        
        public string FileFilterOperator_FileName_MatchesWildcard
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_FileName_MatchesWildcard");
            }
        }
        
        public string FileFilterOperator_FileName_MatchesRegEx
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_FileName_MatchesRegEx");
            }
        }
        
        public string FileFilterOperator_FileName_StartsWith
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_FileName_StartsWith");
            }
        }
        
        public string FileFilterOperator_ModificationDate_Equal
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_ModificationDate_Equal");
            }
        }
        
        public string FileFilterOperator_ModificationDate_GreaterThan
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_ModificationDate_GreaterThan");
            }
        }
        
        public string FileFilterOperator_ModificationDate_LessThan
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_ModificationDate_LessThan");
            }
        }
        
        public string FileFilterOperator_Size_Equal
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_Size_Equal");
            }
        }
        
        public string FileFilterOperator_Size_GreaterThan
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_Size_GreaterThan");
            }
        }
        
        public string FileFilterOperator_Size_LessThan
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_Size_LessThan");
            }
        }
        
        public string FileFilterOperator_Type_Equal
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_Type_Equal");
            }
        }
        
        public string FileFilterOperator_Type_NotEqual
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_Type_NotEqual");
            }
        }
        
        public string FileFilterOperator_State_Equal
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_State_Equal");
            }
        }
        
        public string FileFilterOperator_State_NotEqual
        {
            get
            {
                return _resourceManager.GetString("FileFilterOperator_State_NotEqual");
            }
        }
        
        public string FileFilterType_Exclude
        {
            get
            {
                return _resourceManager.GetString("FileFilterType_Exclude");
            }
        }
        
        public string FileFilterType_Include
        {
            get
            {
                return _resourceManager.GetString("FileFilterType_Include");
            }
        }
        
        public string filefilter_add
        {
            get
            {
                return _resourceManager.GetString("filefilter_add");
            }
        }
        
        public string filefilter_remove
        {
            get
            {
                return _resourceManager.GetString("filefilter_remove");
            }
        }
        
        public string filefilter_validate
        {
            get
            {
                return _resourceManager.GetString("filefilter_validate");
            }
        }
        
        public string selection_selectionFilters
        {
            get
            {
                return _resourceManager.GetString("selection_selectionFilters");
            }
        }
        
        public string selection_selectionFilters_description
        {
            get
            {
                return _resourceManager.GetString("selection_selectionFilters_description");
            }
        }
        
        public string options_battery_restore
        {
            get
            {
                return _resourceManager.GetString("options_battery_restore");
            }
        }
        
        public string options_frequenceDefine_restore
        {
            get
            {
                return _resourceManager.GetString("options_frequenceDefine_restore");
            }
        }
        
        public string options_restoreManual
        {
            get
            {
                return _resourceManager.GetString("options_restoreManual");
            }
        }
        
        public string options_restoreNow
        {
            get
            {
                return _resourceManager.GetString("options_restoreNow");
            }
        }
        
        public string options_shutdown_restore
        {
            get
            {
                return _resourceManager.GetString("options_shutdown_restore");
            }
        }
        
        public string search_cancelled
        {
            get
            {
                return _resourceManager.GetString("search_cancelled");
            }
        }
        
        public string search_no_results
        {
            get
            {
                return _resourceManager.GetString("search_no_results");
            }
        }
        
        public string search_searching_for_format
        {
            get
            {
                return _resourceManager.GetString("search_searching_for_format");
            }
        }
        
        public string search_column_backupdate
        {
            get
            {
                return _resourceManager.GetString("search_column_backupdate");
            }
        }
        
        public string search_column_filename
        {
            get
            {
                return _resourceManager.GetString("search_column_filename");
            }
        }
        
        public string search_column_moddate
        {
            get
            {
                return _resourceManager.GetString("search_column_moddate");
            }
        }
        
        public string search_column_size
        {
            get
            {
                return _resourceManager.GetString("search_column_size");
            }
        }
        
        public string search_group_header_format
        {
            get
            {
                return _resourceManager.GetString("search_group_header_format");
            }
        }
        
        public string search_description
        {
            get
            {
                return _resourceManager.GetString("search_description");
            }
        }
        
        public string search_title
        {
            get
            {
                return _resourceManager.GetString("search_title");
            }
        }
        
        public string search_selectionFilters
        {
            get
            {
                return _resourceManager.GetString("search_selectionFilters");
            }
        }
        
        public string search_selectionFilters_description
        {
            get
            {
                return _resourceManager.GetString("search_selectionFilters_description");
            }
        }
        
        public string OptionMenuItem_BlockMode
        {
            get
            {
                return _resourceManager.GetString("OptionMenuItem_BlockMode");
            }
        }
        
        public string OptionMenuItem_FileManagement
        {
            get
            {
                return _resourceManager.GetString("OptionMenuItem_FileManagement");
            }
        }
        
        public string OptionMenuItem_FileVersion
        {
            get
            {
                return _resourceManager.GetString("OptionMenuItem_FileVersion");
            }
        }
        
        public string OptionMenuItem_Filtrage
        {
            get
            {
                return _resourceManager.GetString("OptionMenuItem_Filtrage");
            }
        }
        
        public string OptionMenuItem_Performance
        {
            get
            {
                return _resourceManager.GetString("OptionMenuItem_Performance");
            }
        }
        
        public string OptionMenuItem_Script
        {
            get
            {
                return _resourceManager.GetString("OptionMenuItem_Script");
            }
        }
        
        public string filemanagementoptions_archivedeletedfiles
        {
            get
            {
                return _resourceManager.GetString("filemanagementoptions_archivedeletedfiles");
            }
        }
        
        public string filemanagementoptions_days
        {
            get
            {
                return _resourceManager.GetString("filemanagementoptions_days");
            }
        }
        
        public string filemanagementoptions_deletearchivedfiles
        {
            get
            {
                return _resourceManager.GetString("filemanagementoptions_deletearchivedfiles");
            }
        }
        
        public string filemanagementoptions_deletedfiles
        {
            get
            {
                return _resourceManager.GetString("filemanagementoptions_deletedfiles");
            }
        }
        
        public string filemanagementoptions_keepdeletedfiles
        {
            get
            {
                return _resourceManager.GetString("filemanagementoptions_keepdeletedfiles");
            }
        }
        
        public string filemanagementoptions_months
        {
            get
            {
                return _resourceManager.GetString("filemanagementoptions_months");
            }
        }
        
        public string filteringoptions_exclusion
        {
            get
            {
                return _resourceManager.GetString("filteringoptions_exclusion");
            }
        }
        
        public string filteringoptions_savehiddenfiles
        {
            get
            {
                return _resourceManager.GetString("filteringoptions_savehiddenfiles");
            }
        }
        
        public string filteringoptions_saveopenfiles
        {
            get
            {
                return _resourceManager.GetString("filteringoptions_saveopenfiles");
            }
        }
        
        public string filteringoptions_savesystemfiles
        {
            get
            {
                return _resourceManager.GetString("filteringoptions_savesystemfiles");
            }
        }
        
        public string filteringoptions_savepathtoolongfiles
        {
            get
            {
                return _resourceManager.GetString("filteringoptions_savepathtoolongfiles");
            }
        }
        
        public string filteringoptions_saveaccessdeniedfiles
        {
            get
            {
                return _resourceManager.GetString("filteringoptions_saveaccessdeniedfiles");
            }
        }
        
        public string menuitem_general
        {
            get
            {
                return _resourceManager.GetString("menuitem_general");
            }
        }
        
        public string ReportEmailOptions_DontSendReport
        {
            get
            {
                return _resourceManager.GetString("ReportEmailOptions_DontSendReport");
            }
        }
        
        public string ReportEmailOptions_SendReportAfterEachBackup
        {
            get
            {
                return _resourceManager.GetString("ReportEmailOptions_SendReportAfterEachBackup");
            }
        }
        
        public string ReportEmailOptions_SendReportOnlyWhenErrorInBackup
        {
            get
            {
                return _resourceManager.GetString("ReportEmailOptions_SendReportOnlyWhenErrorInBackup");
            }
        }
        
        public string apply
        {
            get
            {
                return _resourceManager.GetString("apply");
            }
        }
        
        public string configuration_emailtitle
        {
            get
            {
                return _resourceManager.GetString("configuration_emailtitle");
            }
        }
        
        public string configuration_encryptiontitle
        {
            get
            {
                return _resourceManager.GetString("configuration_encryptiontitle");
            }
        }
        
        public string configuration_encryptiontype
        {
            get
            {
                return _resourceManager.GetString("configuration_encryptiontype");
            }
        }
        
        public string configuration_executeinforeground
        {
            get
            {
                return _resourceManager.GetString("configuration_executeinforeground");
            }
        }
        
        public string configuration_start_minimized
        {
            get
            {
                return _resourceManager.GetString("configuration_start_minimized");
            }
        }
        
        public string configuration_show_splash_screen
        {
            get
            {
                return _resourceManager.GetString("configuration_show_splash_screen");
            }
        }
        
        public string configuration_executionoptionstitle
        {
            get
            {
                return _resourceManager.GetString("configuration_executionoptionstitle");
            }
        }
        
        public string configuration_alertsoptionstitle
        {
            get
            {
                return _resourceManager.GetString("configuration_alertsoptionstitle");
            }
        }
        
        public string configuration_alertsoptions
        {
            get
            {
                return _resourceManager.GetString("configuration_alertsoptions");
            }
        }
        
        public string menuitem_executionoptions
        {
            get
            {
                return _resourceManager.GetString("menuitem_executionoptions");
            }
        }
        
        public string configuration_generalinfo
        {
            get
            {
                return _resourceManager.GetString("configuration_generalinfo");
            }
        }
        
        public string configuration_generaltitle
        {
            get
            {
                return _resourceManager.GetString("configuration_generaltitle");
            }
        }
        
        public string configuration_specificuser
        {
            get
            {
                return _resourceManager.GetString("configuration_specificuser");
            }
        }
        
        public string configuration_standarduser
        {
            get
            {
                return _resourceManager.GetString("configuration_standarduser");
            }
        }
        
        public string connectto
        {
            get
            {
                return _resourceManager.GetString("connectto");
            }
        }
        
        public string emailaddress
        {
            get
            {
                return _resourceManager.GetString("emailaddress");
            }
        }
        
        public string info_encryption_auto
        {
            get
            {
                return _resourceManager.GetString("info_encryption_auto");
            }
        }
        
        public string info_encryption_manual
        {
            get
            {
                return _resourceManager.GetString("info_encryption_manual");
            }
        }
        
        public string password
        {
            get
            {
                return _resourceManager.GetString("password");
            }
        }
        
        public string username
        {
            get
            {
                return _resourceManager.GetString("username");
            }
        }
        
        public string delete_method
        {
            get
            {
                return _resourceManager.GetString("delete_method");
            }
        }
        
        public string script_after_backup
        {
            get
            {
                return _resourceManager.GetString("script_after_backup");
            }
        }
        
        public string script_before_backup
        {
            get
            {
                return _resourceManager.GetString("script_before_backup");
            }
        }
        
        public string export
        {
            get
            {
                return _resourceManager.GetString("export");
            }
        }
        
        public string import
        {
            get
            {
                return _resourceManager.GetString("import");
            }
        }
        
        public string script_options_title
        {
            get
            {
                return _resourceManager.GetString("script_options_title");
            }
        }
        
        public string script_run
        {
            get
            {
                return _resourceManager.GetString("script_run");
            }
        }
        
        public string script_abort
        {
            get
            {
                return _resourceManager.GetString("script_abort");
            }
        }
        
        public string script_stderror
        {
            get
            {
                return _resourceManager.GetString("script_stderror");
            }
        }
        
        public string script_stdoutput
        {
            get
            {
                return _resourceManager.GetString("script_stdoutput");
            }
        }
        
        public string menuitem_protection
        {
            get
            {
                return _resourceManager.GetString("menuitem_protection");
            }
        }
        
        public string configuration_protectioninfo
        {
            get
            {
                return _resourceManager.GetString("configuration_protectioninfo");
            }
        }
        
        public string configuration_protectiontitle
        {
            get
            {
                return _resourceManager.GetString("configuration_protectiontitle");
            }
        }
        
        public string confirmation
        {
            get
            {
                return _resourceManager.GetString("confirmation");
            }
        }
        
        public string KBytesPerSecond_format
        {
            get
            {
                return _resourceManager.GetString("KBytesPerSecond_format");
            }
        }
        
        public string performance_options_title
        {
            get
            {
                return _resourceManager.GetString("performance_options_title");
            }
        }
        
        public string transfer_speed_always_use
        {
            get
            {
                return _resourceManager.GetString("transfer_speed_always_use");
            }
        }
        
        public string transfer_speed_enable_limit
        {
            get
            {
                return _resourceManager.GetString("transfer_speed_enable_limit");
            }
        }
        
        public string transfer_speed_info
        {
            get
            {
                return _resourceManager.GetString("transfer_speed_info");
            }
        }
        
        public string transfer_speed_use_only_in_interval
        {
            get
            {
                return _resourceManager.GetString("transfer_speed_use_only_in_interval");
            }
        }
        
        public string transfer_speed_and
        {
            get
            {
                return _resourceManager.GetString("transfer_speed_and");
            }
        }
        
        public string transfer_speed_between
        {
            get
            {
                return _resourceManager.GetString("transfer_speed_between");
            }
        }
        
        public string wizard_options_description
        {
            get
            {
                return _resourceManager.GetString("wizard_options_description");
            }
        }
        
        public string add
        {
            get
            {
                return _resourceManager.GetString("add");
            }
        }
        
        public string block_options_extension
        {
            get
            {
                return _resourceManager.GetString("block_options_extension");
            }
        }
        
        public string block_options_megabytes
        {
            get
            {
                return _resourceManager.GetString("block_options_megabytes");
            }
        }
        
        public string block_options_size_greater_than
        {
            get
            {
                return _resourceManager.GetString("block_options_size_greater_than");
            }
        }
        
        public string block_options_specific_types
        {
            get
            {
                return _resourceManager.GetString("block_options_specific_types");
            }
        }
        
        public string block_options_type_description
        {
            get
            {
                return _resourceManager.GetString("block_options_type_description");
            }
        }
        
        public string file_extension
        {
            get
            {
                return _resourceManager.GetString("file_extension");
            }
        }
        
        public string menuitem_performance
        {
            get
            {
                return _resourceManager.GetString("menuitem_performance");
            }
        }
        
        public string menuitem_alerts
        {
            get
            {
                return _resourceManager.GetString("menuitem_alerts");
            }
        }
        
        public string configuration_performanceinfo
        {
            get
            {
                return _resourceManager.GetString("configuration_performanceinfo");
            }
        }
        
        public string configuration_performancetitle
        {
            get
            {
                return _resourceManager.GetString("configuration_performancetitle");
            }
        }
        
        public string configuration_restorationinfo
        {
            get
            {
                return _resourceManager.GetString("configuration_restorationinfo");
            }
        }
        
        public string configuration_restorationtitle
        {
            get
            {
                return _resourceManager.GetString("configuration_restorationtitle");
            }
        }
        
        public string menuitem_restoration
        {
            get
            {
                return _resourceManager.GetString("menuitem_restoration");
            }
        }
        
        public string restoreoption_optioninfo
        {
            get
            {
                return _resourceManager.GetString("restoreoption_optioninfo");
            }
        }
        
        public string restoreoption_replacealways
        {
            get
            {
                return _resourceManager.GetString("restoreoption_replacealways");
            }
        }
        
        public string restoreoption_replacenever
        {
            get
            {
                return _resourceManager.GetString("restoreoption_replacenever");
            }
        }
        
        public string restoreoption_replaceolder
        {
            get
            {
                return _resourceManager.GetString("restoreoption_replaceolder");
            }
        }
        
        public string restoreoption_title
        {
            get
            {
                return _resourceManager.GetString("restoreoption_title");
            }
        }
        
        public string configuration_profilesinfo
        {
            get
            {
                return _resourceManager.GetString("configuration_profilesinfo");
            }
        }
        
        public string configuration_profilestitle
        {
            get
            {
                return _resourceManager.GetString("configuration_profilestitle");
            }
        }
        
        public string menuitem_profiles
        {
            get
            {
                return _resourceManager.GetString("menuitem_profiles");
            }
        }
        
        public string profiles_delete
        {
            get
            {
                return _resourceManager.GetString("profiles_delete");
            }
        }
        
        public string profiles_displaylist
        {
            get
            {
                return _resourceManager.GetString("profiles_displaylist");
            }
        }
        
        public string profiles_displaypassword
        {
            get
            {
                return _resourceManager.GetString("profiles_displaypassword");
            }
        }
        
        public string profiles_domain
        {
            get
            {
                return _resourceManager.GetString("profiles_domain");
            }
        }
        
        public string profiles_no_domain
        {
            get
            {
                return _resourceManager.GetString("profiles_no_domain");
            }
        }
        
        public string profiles_gridDirectoryHeader
        {
            get
            {
                return _resourceManager.GetString("profiles_gridDirectoryHeader");
            }
        }
        
        public string profiles_gridProfileHeader
        {
            get
            {
                return _resourceManager.GetString("profiles_gridProfileHeader");
            }
        }
        
        public string profiles_info
        {
            get
            {
                return _resourceManager.GetString("profiles_info");
            }
        }
        
        public string profiles_managedirectoryinfo
        {
            get
            {
                return _resourceManager.GetString("profiles_managedirectoryinfo");
            }
        }
        
        public string profiles_managedirectorytitle
        {
            get
            {
                return _resourceManager.GetString("profiles_managedirectorytitle");
            }
        }
        
        public string profiles_validate
        {
            get
            {
                return _resourceManager.GetString("profiles_validate");
            }
        }
        
        public string profiles_title
        {
            get
            {
                return _resourceManager.GetString("profiles_title");
            }
        }
        
        public string profiles_hidepassword
        {
            get
            {
                return _resourceManager.GetString("profiles_hidepassword");
            }
        }
        
        public string configuration_filegroupsinfo
        {
            get
            {
                return _resourceManager.GetString("configuration_filegroupsinfo");
            }
        }
        
        public string configuration_filegroupstitle
        {
            get
            {
                return _resourceManager.GetString("configuration_filegroupstitle");
            }
        }
        
        public string filegroups_info
        {
            get
            {
                return _resourceManager.GetString("filegroups_info");
            }
        }
        
        public string filegroups_title
        {
            get
            {
                return _resourceManager.GetString("filegroups_title");
            }
        }
        
        public string menuitem_filegroups
        {
            get
            {
                return _resourceManager.GetString("menuitem_filegroups");
            }
        }
        
        public string filegroups_addext
        {
            get
            {
                return _resourceManager.GetString("filegroups_addext");
            }
        }
        
        public string filegroups_addgroup
        {
            get
            {
                return _resourceManager.GetString("filegroups_addgroup");
            }
        }
        
        public string filegroups_deleteext
        {
            get
            {
                return _resourceManager.GetString("filegroups_deleteext");
            }
        }
        
        public string filegroups_deletegroup
        {
            get
            {
                return _resourceManager.GetString("filegroups_deletegroup");
            }
        }
        
        public string filegroups_headerdescription
        {
            get
            {
                return _resourceManager.GetString("filegroups_headerdescription");
            }
        }
        
        public string filegroups_headerextension
        {
            get
            {
                return _resourceManager.GetString("filegroups_headerextension");
            }
        }
        
        public string filegroups_modifyext
        {
            get
            {
                return _resourceManager.GetString("filegroups_modifyext");
            }
        }
        
        public string error_view_details
        {
            get
            {
                return _resourceManager.GetString("error_view_details");
            }
        }
        
        public string configuration_connectioninfo
        {
            get
            {
                return _resourceManager.GetString("configuration_connectioninfo");
            }
        }
        
        public string configuration_connectiontitle
        {
            get
            {
                return _resourceManager.GetString("configuration_connectiontitle");
            }
        }
        
        public string menuitem_connection
        {
            get
            {
                return _resourceManager.GetString("menuitem_connection");
            }
        }
        
        public string address
        {
            get
            {
                return _resourceManager.GetString("address");
            }
        }
        
        public string connection_changepassword
        {
            get
            {
                return _resourceManager.GetString("connection_changepassword");
            }
        }
        
        public string connection_noproxy
        {
            get
            {
                return _resourceManager.GetString("connection_noproxy");
            }
        }
        
        public string connection_title_backupaccount
        {
            get
            {
                return _resourceManager.GetString("connection_title_backupaccount");
            }
        }
        
        public string connection_title_httpproxy
        {
            get
            {
                return _resourceManager.GetString("connection_title_httpproxy");
            }
        }
        
        public string connection_useproxy
        {
            get
            {
                return _resourceManager.GetString("connection_useproxy");
            }
        }
        
        public string domain
        {
            get
            {
                return _resourceManager.GetString("domain");
            }
        }
        
        public string loginname
        {
            get
            {
                return _resourceManager.GetString("loginname");
            }
        }
        
        public string port
        {
            get
            {
                return _resourceManager.GetString("port");
            }
        }
        
        public string newpassword
        {
            get
            {
                return _resourceManager.GetString("newpassword");
            }
        }
        
        public string oldpassword
        {
            get
            {
                return _resourceManager.GetString("oldpassword");
            }
        }
        
        public string confirm_password
        {
            get
            {
                return _resourceManager.GetString("confirm_password");
            }
        }
        
        public string confirm_new_password
        {
            get
            {
                return _resourceManager.GetString("confirm_new_password");
            }
        }
        
        public string saveset_scheduleManual
        {
            get
            {
                return _resourceManager.GetString("saveset_scheduleManual");
            }
        }
        
        public string backup_NotDone
        {
            get
            {
                return _resourceManager.GetString("backup_NotDone");
            }
        }
        
        public string report_deleted_title
        {
            get
            {
                return _resourceManager.GetString("report_deleted_title");
            }
        }
        
        public string content_reportyeterased
        {
            get
            {
                return _resourceManager.GetString("content_reportyeterased");
            }
        }
        
        public string title_operationUnpossible
        {
            get
            {
                return _resourceManager.GetString("title_operationUnpossible");
            }
        }
        
        public string restore_no_backup
        {
            get
            {
                return _resourceManager.GetString("restore_no_backup");
            }
        }
        
        public string restore_no_backup_title
        {
            get
            {
                return _resourceManager.GetString("restore_no_backup_title");
            }
        }
        
        public string restore_select_files
        {
            get
            {
                return _resourceManager.GetString("restore_select_files");
            }
        }
        
        public string backup_select_files
        {
            get
            {
                return _resourceManager.GetString("backup_select_files");
            }
        }
        
        public string report_title
        {
            get
            {
                return _resourceManager.GetString("report_title");
            }
        }
        
        public string report_title_backup
        {
            get
            {
                return _resourceManager.GetString("report_title_backup");
            }
        }
        
        public string report_title_restore
        {
            get
            {
                return _resourceManager.GetString("report_title_restore");
            }
        }
        
        public string credentials_needed
        {
            get
            {
                return _resourceManager.GetString("credentials_needed");
            }
        }
        
        public string msg_deletesaveset_confirm
        {
            get
            {
                return _resourceManager.GetString("msg_deletesaveset_confirm");
            }
        }
        
        public string msg_deletesaveset_confirm_title
        {
            get
            {
                return _resourceManager.GetString("msg_deletesaveset_confirm_title");
            }
        }
        
        public string create_saveset_invalid_name
        {
            get
            {
                return _resourceManager.GetString("create_saveset_invalid_name");
            }
        }
        
        public string create_saveset_invalid_name_title
        {
            get
            {
                return _resourceManager.GetString("create_saveset_invalid_name_title");
            }
        }
        
        public string create_saveset_wait
        {
            get
            {
                return _resourceManager.GetString("create_saveset_wait");
            }
        }
        
        public string create_saveset_already_exist
        {
            get
            {
                return _resourceManager.GetString("create_saveset_already_exist");
            }
        }
        
        public string create_saveset_already_exist_title
        {
            get
            {
                return _resourceManager.GetString("create_saveset_already_exist_title");
            }
        }
        
        public string rename_saveset_error_title
        {
            get
            {
                return _resourceManager.GetString("rename_saveset_error_title");
            }
        }
        
        public string rename_saveset_title
        {
            get
            {
                return _resourceManager.GetString("rename_saveset_title");
            }
        }
        
        public string enter_new_name
        {
            get
            {
                return _resourceManager.GetString("enter_new_name");
            }
        }
        
        public string saveset_scheduleAutoAfterFileChanged
        {
            get
            {
                return _resourceManager.GetString("saveset_scheduleAutoAfterFileChanged");
            }
        }
        
        public string saveset_scheduleAutoLaunchAfterComputerStart
        {
            get
            {
                return _resourceManager.GetString("saveset_scheduleAutoLaunchAfterComputerStart");
            }
        }
        
        public string networkDrive_labelFormat
        {
            get
            {
                return _resourceManager.GetString("networkDrive_labelFormat");
            }
        }
        
        public string FileFilterError_Criteria
        {
            get
            {
                return _resourceManager.GetString("FileFilterError_Criteria");
            }
        }
        
        public string FileFilterError_DateOperand
        {
            get
            {
                return _resourceManager.GetString("FileFilterError_DateOperand");
            }
        }
        
        public string FileFilterError_Extension
        {
            get
            {
                return _resourceManager.GetString("FileFilterError_Extension");
            }
        }
        
        public string FileFilterError_Operator
        {
            get
            {
                return _resourceManager.GetString("FileFilterError_Operator");
            }
        }
        
        public string FileFilterError_SizeOperand
        {
            get
            {
                return _resourceManager.GetString("FileFilterError_SizeOperand");
            }
        }
        
        public string FileFilterError_TypeFilter
        {
            get
            {
                return _resourceManager.GetString("FileFilterError_TypeFilter");
            }
        }
        
        public string FileFilterError_TypeOperator
        {
            get
            {
                return _resourceManager.GetString("FileFilterError_TypeOperator");
            }
        }
        
        public string FileFilterError_State
        {
            get
            {
                return _resourceManager.GetString("FileFilterError_State");
            }
        }
        
        public string validation_error
        {
            get
            {
                return _resourceManager.GetString("validation_error");
            }
        }
        
        public string schedule_options
        {
            get
            {
                return _resourceManager.GetString("schedule_options");
            }
        }
        
        public string dashboard_RestoreQuestion
        {
            get
            {
                return _resourceManager.GetString("dashboard_RestoreQuestion");
            }
        }
        
        public string restore_no_saveset_selected
        {
            get
            {
                return _resourceManager.GetString("restore_no_saveset_selected");
            }
        }
        
        public string restore_no_files_selected
        {
            get
            {
                return _resourceManager.GetString("restore_no_files_selected");
            }
        }
        
        public string invalid_value
        {
            get
            {
                return _resourceManager.GetString("invalid_value");
            }
        }
        
        public string email_format_error
        {
            get
            {
                return _resourceManager.GetString("email_format_error");
            }
        }
        
        public string msg_deletesaveset_Error
        {
            get
            {
                return _resourceManager.GetString("msg_deletesaveset_Error");
            }
        }
        
        public string msg_deletesaveset_Error_title
        {
            get
            {
                return _resourceManager.GetString("msg_deletesaveset_Error_title");
            }
        }
        
        public string restore_options
        {
            get
            {
                return _resourceManager.GetString("restore_options");
            }
        }
        
        public string error_cant_start_process
        {
            get
            {
                return _resourceManager.GetString("error_cant_start_process");
            }
        }
        
        public string error_cant_migrate
        {
            get
            {
                return _resourceManager.GetString("error_cant_migrate");
            }
        }
        
        public string error_running_script
        {
            get
            {
                return _resourceManager.GetString("error_running_script");
            }
        }
        
        public string script_running
        {
            get
            {
                return _resourceManager.GetString("script_running");
            }
        }
        
        public string script_running_title
        {
            get
            {
                return _resourceManager.GetString("script_running_title");
            }
        }
        
        public string script_completed_format
        {
            get
            {
                return _resourceManager.GetString("script_completed_format");
            }
        }
        
        public string script_aborted_format
        {
            get
            {
                return _resourceManager.GetString("script_aborted_format");
            }
        }
        
        public string script_after_empty
        {
            get
            {
                return _resourceManager.GetString("script_after_empty");
            }
        }
        
        public string script_before_empty
        {
            get
            {
                return _resourceManager.GetString("script_before_empty");
            }
        }
        
        public string EmailFormatErrorTitle
        {
            get
            {
                return _resourceManager.GetString("EmailFormatErrorTitle");
            }
        }
        
        public string ServiceAuthenticationErrorTitle
        {
            get
            {
                return _resourceManager.GetString("ServiceAuthenticationErrorTitle");
            }
        }
        
        public string ServiceAuthenticationAdminRequired
        {
            get
            {
                return _resourceManager.GetString("ServiceAuthenticationAdminRequired");
            }
        }
        
        public string access_passwordmismatcherror
        {
            get
            {
                return _resourceManager.GetString("access_passwordmismatcherror");
            }
        }
        
        public string access_passworderrortitle
        {
            get
            {
                return _resourceManager.GetString("access_passworderrortitle");
            }
        }
        
        public string block_mode_error_min_size_format
        {
            get
            {
                return _resourceManager.GetString("block_mode_error_min_size_format");
            }
        }
        
        public string add_file_extension
        {
            get
            {
                return _resourceManager.GetString("add_file_extension");
            }
        }
        
        public string block_mode_error_min_size_badformat
        {
            get
            {
                return _resourceManager.GetString("block_mode_error_min_size_badformat");
            }
        }
        
        public string block_mode_extension_already_exists
        {
            get
            {
                return _resourceManager.GetString("block_mode_extension_already_exists");
            }
        }
        
        public string block_mode_no_extension
        {
            get
            {
                return _resourceManager.GetString("block_mode_no_extension");
            }
        }
        
        public string application_access
        {
            get
            {
                return _resourceManager.GetString("application_access");
            }
        }
        
        public string profiles_deleteerror
        {
            get
            {
                return _resourceManager.GetString("profiles_deleteerror");
            }
        }
        
        public string profiles_invalidcredentials
        {
            get
            {
                return _resourceManager.GetString("profiles_invalidcredentials");
            }
        }
        
        public string profiles_pathaccesserror
        {
            get
            {
                return _resourceManager.GetString("profiles_pathaccesserror");
            }
        }
        
        public string profiles_userpatherror
        {
            get
            {
                return _resourceManager.GetString("profiles_userpatherror");
            }
        }
        
        public string profiles_userpatherrorinfo
        {
            get
            {
                return _resourceManager.GetString("profiles_userpatherrorinfo");
            }
        }
        
        public string filegroups_extensionexists
        {
            get
            {
                return _resourceManager.GetString("filegroups_extensionexists");
            }
        }
        
        public string filegroups_extensionformaterror
        {
            get
            {
                return _resourceManager.GetString("filegroups_extensionformaterror");
            }
        }
        
        public string filegroups_fileextension
        {
            get
            {
                return _resourceManager.GetString("filegroups_fileextension");
            }
        }
        
        public string filegroups_grouperrors
        {
            get
            {
                return _resourceManager.GetString("filegroups_grouperrors");
            }
        }
        
        public string filegroups_groupname
        {
            get
            {
                return _resourceManager.GetString("filegroups_groupname");
            }
        }
        
        public string filegroups_groupnameexists
        {
            get
            {
                return _resourceManager.GetString("filegroups_groupnameexists");
            }
        }
        
        public string filegroups_invalidextensions
        {
            get
            {
                return _resourceManager.GetString("filegroups_invalidextensions");
            }
        }
        
        public string filegroups_modifyfileextension
        {
            get
            {
                return _resourceManager.GetString("filegroups_modifyfileextension");
            }
        }
        
        public string filegroups_newfileextension
        {
            get
            {
                return _resourceManager.GetString("filegroups_newfileextension");
            }
        }
        
        public string filegroups_newgroupname
        {
            get
            {
                return _resourceManager.GetString("filegroups_newgroupname");
            }
        }
        
        public string connection_cannotchangepassword
        {
            get
            {
                return _resourceManager.GetString("connection_cannotchangepassword");
            }
        }
        
        public string connection_enterpassword
        {
            get
            {
                return _resourceManager.GetString("connection_enterpassword");
            }
        }
        
        public string connection_passwordincorrect
        {
            get
            {
                return _resourceManager.GetString("connection_passwordincorrect");
            }
        }
        
        public string connection_passwordmismatch
        {
            get
            {
                return _resourceManager.GetString("connection_passwordmismatch");
            }
        }
        
        public string connection_proxyerror
        {
            get
            {
                return _resourceManager.GetString("connection_proxyerror");
            }
        }
        
        public string connection_titlepassworderror
        {
            get
            {
                return _resourceManager.GetString("connection_titlepassworderror");
            }
        }
        
        public string connection_titleproxyerror
        {
            get
            {
                return _resourceManager.GetString("connection_titleproxyerror");
            }
        }
        
        public string access_passwordemptyerror
        {
            get
            {
                return _resourceManager.GetString("access_passwordemptyerror");
            }
        }
        
        public string configuration_canexitwarningmessage
        {
            get
            {
                return _resourceManager.GetString("configuration_canexitwarningmessage");
            }
        }
        
        public string configuration_exitcaption
        {
            get
            {
                return _resourceManager.GetString("configuration_exitcaption");
            }
        }
        
        public string schedule_Manual
        {
            get
            {
                return _resourceManager.GetString("schedule_Manual");
            }
        }
        
        public string schedule_onComputerStart
        {
            get
            {
                return _resourceManager.GetString("schedule_onComputerStart");
            }
        }
        
        public string schedule_onFileChange
        {
            get
            {
                return _resourceManager.GetString("schedule_onFileChange");
            }
        }
        
        public string schedule_summary_format
        {
            get
            {
                return _resourceManager.GetString("schedule_summary_format");
            }
        }
        
        public string short_DateTime_format
        {
            get
            {
                return _resourceManager.GetString("short_DateTime_format");
            }
        }
        
        public string semilong_DateTime_format
        {
            get
            {
                return _resourceManager.GetString("semilong_DateTime_format");
            }
        }
        
        public string dayTimeFormater
        {
            get
            {
                return _resourceManager.GetString("dayTimeFormater");
            }
        }
        
        public string menu_exit
        {
            get
            {
                return _resourceManager.GetString("menu_exit");
            }
        }
        
        public string menu_test
        {
            get
            {
                return _resourceManager.GetString("menu_test");
            }
        }
        
        public string menu_statusreport
        {
            get
            {
                return _resourceManager.GetString("menu_statusreport");
            }
        }
        
        public string menu_help
        {
            get
            {
                return _resourceManager.GetString("menu_help");
            }
        }
        
        public string menu_open
        {
            get
            {
                return _resourceManager.GetString("menu_open");
            }
        }
        
        public string timeFormat_second
        {
            get
            {
                return _resourceManager.GetString("timeFormat_second");
            }
        }
        
        public string progress_timeLeft
        {
            get
            {
                return _resourceManager.GetString("progress_timeLeft");
            }
        }
        
        public string account
        {
            get
            {
                return _resourceManager.GetString("account");
            }
        }
        
        public string AccountView_GetAndConfigSaveSets
        {
            get
            {
                return _resourceManager.GetString("AccountView_GetAndConfigSaveSets");
            }
        }
        
        public string account_addComputerBox
        {
            get
            {
                return _resourceManager.GetString("account_addComputerBox");
            }
        }
        
        public string account_computerExist
        {
            get
            {
                return _resourceManager.GetString("account_computerExist");
            }
        }
        
        public string account_computerNameExist
        {
            get
            {
                return _resourceManager.GetString("account_computerNameExist");
            }
        }
        
        public string account_createDb
        {
            get
            {
                return _resourceManager.GetString("account_createDb");
            }
        }
        
        public string account_createUser
        {
            get
            {
                return _resourceManager.GetString("account_createUser");
            }
        }
        
        public string account_deleteBox
        {
            get
            {
                return _resourceManager.GetString("account_deleteBox");
            }
        }
        
        public string account_deleteInfo
        {
            get
            {
                return _resourceManager.GetString("account_deleteInfo");
            }
        }
        
        public string account_errorSelect
        {
            get
            {
                return _resourceManager.GetString("account_errorSelect");
            }
        }
        
        public string account_files
        {
            get
            {
                return _resourceManager.GetString("account_files");
            }
        }
        
        public string account_msgDeletedComputer
        {
            get
            {
                return _resourceManager.GetString("account_msgDeletedComputer");
            }
        }
        
        public string account_msgNotReconizeMsg
        {
            get
            {
                return _resourceManager.GetString("account_msgNotReconizeMsg");
            }
        }
        
        public string account_msgNotReconizeTitle
        {
            get
            {
                return _resourceManager.GetString("account_msgNotReconizeTitle");
            }
        }
        
        public string account_noComputer
        {
            get
            {
                return _resourceManager.GetString("account_noComputer");
            }
        }
        
        public string account_percentSpace
        {
            get
            {
                return _resourceManager.GetString("account_percentSpace");
            }
        }
        
        public string backup_doWithError
        {
            get
            {
                return _resourceManager.GetString("backup_doWithError");
            }
        }
        
        public string backup_doWithSuccess
        {
            get
            {
                return _resourceManager.GetString("backup_doWithSuccess");
            }
        }
        
        public string backup_doWithWarning
        {
            get
            {
                return _resourceManager.GetString("backup_doWithWarning");
            }
        }
        
        public string backup_migration
        {
            get
            {
                return _resourceManager.GetString("backup_migration");
            }
        }
        
        public string backup_NoSelection
        {
            get
            {
                return _resourceManager.GetString("backup_NoSelection");
            }
        }
        
        public string backup_restore
        {
            get
            {
                return _resourceManager.GetString("backup_restore");
            }
        }
        
        public string backup_save
        {
            get
            {
                return _resourceManager.GetString("backup_save");
            }
        }
        
        public string backup_title
        {
            get
            {
                return _resourceManager.GetString("backup_title");
            }
        }
        
        public string contentbox_relaunch
        {
            get
            {
                return _resourceManager.GetString("contentbox_relaunch");
            }
        }
        
        public string dashboard_BackupQuestion
        {
            get
            {
                return _resourceManager.GetString("dashboard_BackupQuestion");
            }
        }
        
        public string dashboard_Desktop
        {
            get
            {
                return _resourceManager.GetString("dashboard_Desktop");
            }
        }
        
        public string dashboard_downloading
        {
            get
            {
                return _resourceManager.GetString("dashboard_downloading");
            }
        }
        
        public string dashboard_eachMonth
        {
            get
            {
                return _resourceManager.GetString("dashboard_eachMonth");
            }
        }
        
        public string dashboard_Favorites
        {
            get
            {
                return _resourceManager.GetString("dashboard_Favorites");
            }
        }
        
        public string dashboard_installed
        {
            get
            {
                return _resourceManager.GetString("dashboard_installed");
            }
        }
        
        public string dashboard_Mails
        {
            get
            {
                return _resourceManager.GetString("dashboard_Mails");
            }
        }
        
        public string dashboard_MyComputer
        {
            get
            {
                return _resourceManager.GetString("dashboard_MyComputer");
            }
        }
        
        public string dashboard_MyDocuments
        {
            get
            {
                return _resourceManager.GetString("dashboard_MyDocuments");
            }
        }
        
        public string dashboard_MyMusic
        {
            get
            {
                return _resourceManager.GetString("dashboard_MyMusic");
            }
        }
        
        public string dashboard_MyPictures
        {
            get
            {
                return _resourceManager.GetString("dashboard_MyPictures");
            }
        }
        
        public string dashboard_DatabaseSQLServer
        {
            get
            {
                return _resourceManager.GetString("dashboard_DatabaseSQLServer");
            }
        }
        
        public string dashboard_MicrosoftExchange
        {
            get
            {
                return _resourceManager.GetString("dashboard_MicrosoftExchange");
            }
        }
        
        public string dashboard_noUpdate
        {
            get
            {
                return _resourceManager.GetString("dashboard_noUpdate");
            }
        }
        
        public string dashboard_otherFiles
        {
            get
            {
                return _resourceManager.GetString("dashboard_otherFiles");
            }
        }
        
        public string dashboard_restore
        {
            get
            {
                return _resourceManager.GetString("dashboard_restore");
            }
        }
        
        public string dashboard_save
        {
            get
            {
                return _resourceManager.GetString("dashboard_save");
            }
        }
        
        public string dashboard_stopRestore
        {
            get
            {
                return _resourceManager.GetString("dashboard_stopRestore");
            }
        }
        
        public string dashboard_stopSave
        {
            get
            {
                return _resourceManager.GetString("dashboard_stopSave");
            }
        }
        
        public string dashboard_update
        {
            get
            {
                return _resourceManager.GetString("dashboard_update");
            }
        }
        
        public string dashboard_updateInstallAffirmation
        {
            get
            {
                return _resourceManager.GetString("dashboard_updateInstallAffirmation");
            }
        }
        
        public string dashboard_updateInstallQuestion
        {
            get
            {
                return _resourceManager.GetString("dashboard_updateInstallQuestion");
            }
        }
        
        public string dashboard_totalFiles
        {
            get
            {
                return _resourceManager.GetString("dashboard_totalFiles");
            }
        }
        
        public string dash_dayslictitle
        {
            get
            {
                return _resourceManager.GetString("dash_dayslictitle");
            }
        }
        
        public string doc
        {
            get
            {
                return _resourceManager.GetString("doc");
            }
        }
        
        public string error
        {
            get
            {
                return _resourceManager.GetString("error");
            }
        }
        
        public string error_appRestart
        {
            get
            {
                return _resourceManager.GetString("error_appRestart");
            }
        }
        
        public string error_configPanel
        {
            get
            {
                return _resourceManager.GetString("error_configPanel");
            }
        }
        
        public string error_mailMissing
        {
            get
            {
                return _resourceManager.GetString("error_mailMissing");
            }
        }
        
        public string error_startservice
        {
            get
            {
                return _resourceManager.GetString("error_startservice");
            }
        }
        
        public string finish
        {
            get
            {
                return _resourceManager.GetString("finish");
            }
        }
        
        public string img
        {
            get
            {
                return _resourceManager.GetString("img");
            }
        }
        
        public string vid
        {
            get
            {
                return _resourceManager.GetString("vid");
            }
        }
        
        public string licence_reason_ending
        {
            get
            {
                return _resourceManager.GetString("licence_reason_ending");
            }
        }
        
        public string licence_reason_finished
        {
            get
            {
                return _resourceManager.GetString("licence_reason_finished");
            }
        }
        
        public string licence_suggestion_ending
        {
            get
            {
                return _resourceManager.GetString("licence_suggestion_ending");
            }
        }
        
        public string licence_suggestion_finished
        {
            get
            {
                return _resourceManager.GetString("licence_suggestion_finished");
            }
        }
        
        public string login_badPassword
        {
            get
            {
                return _resourceManager.GetString("login_badPassword");
            }
        }
        
        public string login_login
        {
            get
            {
                return _resourceManager.GetString("login_login");
            }
        }
        
        public string login_password
        {
            get
            {
                return _resourceManager.GetString("login_password");
            }
        }
        
        public string login_suspended_account
        {
            get
            {
                return _resourceManager.GetString("login_suspended_account");
            }
        }
        
        public string main_myComputer
        {
            get
            {
                return _resourceManager.GetString("main_myComputer");
            }
        }
        
        public string main_select
        {
            get
            {
                return _resourceManager.GetString("main_select");
            }
        }
        
        public string manual_select
        {
            get
            {
                return _resourceManager.GetString("manual_select");
            }
        }
        
        public string messageBox_cancel
        {
            get
            {
                return _resourceManager.GetString("messageBox_cancel");
            }
        }
        
        public string messageBox_ok
        {
            get
            {
                return _resourceManager.GetString("messageBox_ok");
            }
        }
        
        public string msg_cleaning_process_body
        {
            get
            {
                return _resourceManager.GetString("msg_cleaning_process_body");
            }
        }
        
        public string msg_cleaning_process_title
        {
            get
            {
                return _resourceManager.GetString("msg_cleaning_process_title");
            }
        }
        
        public string mus
        {
            get
            {
                return _resourceManager.GetString("mus");
            }
        }
        
        public string next
        {
            get
            {
                return _resourceManager.GetString("next");
            }
        }
        
        public string obligated_fields
        {
            get
            {
                return _resourceManager.GetString("obligated_fields");
            }
        }
        
        public string oldpasswd_incorrect
        {
            get
            {
                return _resourceManager.GetString("oldpasswd_incorrect");
            }
        }
        
        public string pAbout_creator
        {
            get
            {
                return _resourceManager.GetString("pAbout_creator");
            }
        }
        
        public string pAbout_version
        {
            get
            {
                return _resourceManager.GetString("pAbout_version");
            }
        }
        
        public string passd_invalid
        {
            get
            {
                return _resourceManager.GetString("passd_invalid");
            }
        }
        
        public string passd_space
        {
            get
            {
                return _resourceManager.GetString("passd_space");
            }
        }
        
        public string passwds_differents
        {
            get
            {
                return _resourceManager.GetString("passwds_differents");
            }
        }
        
        public string pDaily_dimanche
        {
            get
            {
                return _resourceManager.GetString("pDaily_dimanche");
            }
        }
        
        public string pDaily_jeudi
        {
            get
            {
                return _resourceManager.GetString("pDaily_jeudi");
            }
        }
        
        public string pDaily_lundi
        {
            get
            {
                return _resourceManager.GetString("pDaily_lundi");
            }
        }
        
        public string pDaily_mardi
        {
            get
            {
                return _resourceManager.GetString("pDaily_mardi");
            }
        }
        
        public string pDaily_mercredi
        {
            get
            {
                return _resourceManager.GetString("pDaily_mercredi");
            }
        }
        
        public string pDaily_samedi
        {
            get
            {
                return _resourceManager.GetString("pDaily_samedi");
            }
        }
        
        public string pDaily_vendredi
        {
            get
            {
                return _resourceManager.GetString("pDaily_vendredi");
            }
        }
        
        public string personalInfo_missingInfo
        {
            get
            {
                return _resourceManager.GetString("personalInfo_missingInfo");
            }
        }
        
        public string pref_about
        {
            get
            {
                return _resourceManager.GetString("pref_about");
            }
        }
        
        public string pref_file
        {
            get
            {
                return _resourceManager.GetString("pref_file");
            }
        }
        
        public string pref_info
        {
            get
            {
                return _resourceManager.GetString("pref_info");
            }
        }
        
        public string pref_optionUse
        {
            get
            {
                return _resourceManager.GetString("pref_optionUse");
            }
        }
        
        public string pref_perf
        {
            get
            {
                return _resourceManager.GetString("pref_perf");
            }
        }
        
        public string pref_report
        {
            get
            {
                return _resourceManager.GetString("pref_report");
            }
        }
        
        public string preset_RestorationOf
        {
            get
            {
                return _resourceManager.GetString("preset_RestorationOf");
            }
        }
        
        public string preset_save
        {
            get
            {
                return _resourceManager.GetString("preset_save");
            }
        }
        
        public string preset_SelectionOf
        {
            get
            {
                return _resourceManager.GetString("preset_SelectionOf");
            }
        }
        
        public string progression_cancel
        {
            get
            {
                return _resourceManager.GetString("progression_cancel");
            }
        }
        
        public string progression_hide
        {
            get
            {
                return _resourceManager.GetString("progression_hide");
            }
        }
        
        public string reinstall_norestore
        {
            get
            {
                return _resourceManager.GetString("reinstall_norestore");
            }
        }
        
        public string reinstall_norestore_newpc
        {
            get
            {
                return _resourceManager.GetString("reinstall_norestore_newpc");
            }
        }
        
        public string reinstall_norestore_subtitle
        {
            get
            {
                return _resourceManager.GetString("reinstall_norestore_subtitle");
            }
        }
        
        public string reinstall_norestore_warning
        {
            get
            {
                return _resourceManager.GetString("reinstall_norestore_warning");
            }
        }
        
        public string reinstall_options_subtitle
        {
            get
            {
                return _resourceManager.GetString("reinstall_options_subtitle");
            }
        }
        
        public string reinstall_reason_computer_changed
        {
            get
            {
                return _resourceManager.GetString("reinstall_reason_computer_changed");
            }
        }
        
        public string reinstall_reason_data_lost
        {
            get
            {
                return _resourceManager.GetString("reinstall_reason_data_lost");
            }
        }
        
        public string reinstall_reason_explanation
        {
            get
            {
                return _resourceManager.GetString("reinstall_reason_explanation");
            }
        }
        
        public string reinstall_reason_subtitle
        {
            get
            {
                return _resourceManager.GetString("reinstall_reason_subtitle");
            }
        }
        
        public string reinstall_reason_uninstall
        {
            get
            {
                return _resourceManager.GetString("reinstall_reason_uninstall");
            }
        }
        
        public string reinstall_restore_do
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_do");
            }
        }
        
        public string reinstall_restore_dont
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_dont");
            }
        }
        
        public string reinstall_restore_dont_nowarn
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_dont_nowarn");
            }
        }
        
        public string reinstall_restore_do_nowarn
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_do_nowarn");
            }
        }
        
        public string reinstall_restore_explanation
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_explanation");
            }
        }
        
        public string reinstall_restore_options_always
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_options_always");
            }
        }
        
        public string reinstall_restore_options_never
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_options_never");
            }
        }
        
        public string reinstall_restore_options_older
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_options_older");
            }
        }
        
        public string reinstall_restore_options_origin
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_options_origin");
            }
        }
        
        public string reinstall_restore_options_other
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_options_other");
            }
        }
        
        public string reinstall_restore_options_place
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_options_place");
            }
        }
        
        public string reinstall_restore_options_replace_strategy
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_options_replace_strategy");
            }
        }
        
        public string reinstall_restore_warning
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_warning");
            }
        }
        
        public string reinstall_title
        {
            get
            {
                return _resourceManager.GetString("reinstall_title");
            }
        }
        
        public string report_delete
        {
            get
            {
                return _resourceManager.GetString("report_delete");
            }
        }
        
        public string report_deleted
        {
            get
            {
                return _resourceManager.GetString("report_deleted");
            }
        }
        
        public string report_file
        {
            get
            {
                return _resourceManager.GetString("report_file");
            }
        }
        
        public string restore
        {
            get
            {
                return _resourceManager.GetString("restore");
            }
        }
        
        public string restore_doWithError
        {
            get
            {
                return _resourceManager.GetString("restore_doWithError");
            }
        }
        
        public string restore_doWithSuccess
        {
            get
            {
                return _resourceManager.GetString("restore_doWithSuccess");
            }
        }
        
        public string restore_doWithWarning
        {
            get
            {
                return _resourceManager.GetString("restore_doWithWarning");
            }
        }
        
        public string schedule_allDays
        {
            get
            {
                return _resourceManager.GetString("schedule_allDays");
            }
        }
        
        public string schedule_allMonth
        {
            get
            {
                return _resourceManager.GetString("schedule_allMonth");
            }
        }
        
        public string schedule_allWeek
        {
            get
            {
                return _resourceManager.GetString("schedule_allWeek");
            }
        }
        
        public string Storage_CleanMySpace
        {
            get
            {
                return _resourceManager.GetString("Storage_CleanMySpace");
            }
        }
        
        public string Storage_Reason_Selection_Over
        {
            get
            {
                return _resourceManager.GetString("Storage_Reason_Selection_Over");
            }
        }
        
        public string Storage_Reason_Storage_Over
        {
            get
            {
                return _resourceManager.GetString("Storage_Reason_Storage_Over");
            }
        }
        
        public string Storage_Suggestion_Selection_Over
        {
            get
            {
                return _resourceManager.GetString("Storage_Suggestion_Selection_Over");
            }
        }
        
        public string Storage_Suggestion_Storage_Over
        {
            get
            {
                return _resourceManager.GetString("Storage_Suggestion_Storage_Over");
            }
        }
        
        public string synchro_init
        {
            get
            {
                return _resourceManager.GetString("synchro_init");
            }
        }
        
        public string sync_synchronise
        {
            get
            {
                return _resourceManager.GetString("sync_synchronise");
            }
        }
        
        public string sync_download
        {
            get
            {
                return _resourceManager.GetString("sync_download");
            }
        }
        
        public string sync_udpate
        {
            get
            {
                return _resourceManager.GetString("sync_udpate");
            }
        }
        
        public string sync_start_service
        {
            get
            {
                return _resourceManager.GetString("sync_start_service");
            }
        }
        
        public string text_doc
        {
            get
            {
                return _resourceManager.GetString("text_doc");
            }
        }
        
        public string text_jpg
        {
            get
            {
                return _resourceManager.GetString("text_jpg");
            }
        }
        
        public string text_pdf
        {
            get
            {
                return _resourceManager.GetString("text_pdf");
            }
        }
        
        public string text_ppt
        {
            get
            {
                return _resourceManager.GetString("text_ppt");
            }
        }
        
        public string text_select
        {
            get
            {
                return _resourceManager.GetString("text_select");
            }
        }
        
        public string text_vsd
        {
            get
            {
                return _resourceManager.GetString("text_vsd");
            }
        }
        
        public string text_wmv
        {
            get
            {
                return _resourceManager.GetString("text_wmv");
            }
        }
        
        public string text_xls
        {
            get
            {
                return _resourceManager.GetString("text_xls");
            }
        }
        
        public string title_boxsucced
        {
            get
            {
                return _resourceManager.GetString("title_boxsucced");
            }
        }
        
        public string to
        {
            get
            {
                return _resourceManager.GetString("to");
            }
        }
        
        public string toolTip_doc
        {
            get
            {
                return _resourceManager.GetString("toolTip_doc");
            }
        }
        
        public string toolTip_img
        {
            get
            {
                return _resourceManager.GetString("toolTip_img");
            }
        }
        
        public string toolTip_mus
        {
            get
            {
                return _resourceManager.GetString("toolTip_mus");
            }
        }
        
        public string txt_lnk
        {
            get
            {
                return _resourceManager.GetString("txt_lnk");
            }
        }
        
        public string txt_manualselection
        {
            get
            {
                return _resourceManager.GetString("txt_manualselection");
            }
        }
        
        public string txt_verify
        {
            get
            {
                return _resourceManager.GetString("txt_verify");
            }
        }
        
        public string txt_yetused
        {
            get
            {
                return _resourceManager.GetString("txt_yetused");
            }
        }
        
        public string wait_reconnectionIn
        {
            get
            {
                return _resourceManager.GetString("wait_reconnectionIn");
            }
        }
        
        public string error_networkErrorMessageTitle
        {
            get
            {
                return _resourceManager.GetString("error_networkErrorMessageTitle");
            }
        }
        
        public string account_replaceBox
        {
            get
            {
                return _resourceManager.GetString("account_replaceBox");
            }
        }
        
        public string account_licence_pcs
        {
            get
            {
                return _resourceManager.GetString("account_licence_pcs");
            }
        }
        
        public string account_usingBox
        {
            get
            {
                return _resourceManager.GetString("account_usingBox");
            }
        }
        
        public string txt_manual_selection
        {
            get
            {
                return _resourceManager.GetString("txt_manual_selection");
            }
        }
        
        public string select_folder
        {
            get
            {
                return _resourceManager.GetString("select_folder");
            }
        }
        
        public string close
        {
            get
            {
                return _resourceManager.GetString("close");
            }
        }
        
        public string last_backup
        {
            get
            {
                return _resourceManager.GetString("last_backup");
            }
        }
        
        public string backup_daytimeformat
        {
            get
            {
                return _resourceManager.GetString("backup_daytimeformat");
            }
        }
        
        public string backup_date_format
        {
            get
            {
                return _resourceManager.GetString("backup_date_format");
            }
        }
        
        public string restore_original_location
        {
            get
            {
                return _resourceManager.GetString("restore_original_location");
            }
        }
        
        public string restore_location_select
        {
            get
            {
                return _resourceManager.GetString("restore_location_select");
            }
        }
        
        public string txt_none
        {
            get
            {
                return _resourceManager.GetString("txt_none");
            }
        }
        
        public string browse
        {
            get
            {
                return _resourceManager.GetString("browse");
            }
        }
        
        public string configure_options
        {
            get
            {
                return _resourceManager.GetString("configure_options");
            }
        }
        
        public string login_connection_error
        {
            get
            {
                return _resourceManager.GetString("login_connection_error");
            }
        }
        
        public string login_identify
        {
            get
            {
                return _resourceManager.GetString("login_identify");
            }
        }
        
        public string login_authentification
        {
            get
            {
                return _resourceManager.GetString("login_authentification");
            }
        }
        
        public string previous
        {
            get
            {
                return _resourceManager.GetString("previous");
            }
        }
        
        public string open_terminal
        {
            get
            {
                return _resourceManager.GetString("open_terminal");
            }
        }
        
        public string search_search
        {
            get
            {
                return _resourceManager.GetString("search_search");
            }
        }
        
        public string wait_connectionLost
        {
            get
            {
                return _resourceManager.GetString("wait_connectionLost");
            }
        }
        
        public string migrationv4tov5
        {
            get
            {
                return _resourceManager.GetString("migrationv4tov5");
            }
        }
        
        public string All_SaveSets
        {
            get
            {
                return _resourceManager.GetString("All_SaveSets");
            }
        }
        
        public string all_files
        {
            get
            {
                return _resourceManager.GetString("all_files");
            }
        }
        
        public string ReportState_Completed
        {
            get
            {
                return _resourceManager.GetString("ReportState_Completed");
            }
        }
        
        public string ReportState_Deleted
        {
            get
            {
                return _resourceManager.GetString("ReportState_Deleted");
            }
        }
        
        public string ReportState_NotCompleted
        {
            get
            {
                return _resourceManager.GetString("ReportState_NotCompleted");
            }
        }
        
        public string ReportState_NotDone
        {
            get
            {
                return _resourceManager.GetString("ReportState_NotDone");
            }
        }
        
        public string report_delete_title
        {
            get
            {
                return _resourceManager.GetString("report_delete_title");
            }
        }
        
        public string profiles_add
        {
            get
            {
                return _resourceManager.GetString("profiles_add");
            }
        }
        
        public string profiles_pathnotassociated
        {
            get
            {
                return _resourceManager.GetString("profiles_pathnotassociated");
            }
        }
        
        public string profiles_user
        {
            get
            {
                return _resourceManager.GetString("profiles_user");
            }
        }
        
        public string login_advancedoptions
        {
            get
            {
                return _resourceManager.GetString("login_advancedoptions");
            }
        }
        
        public string encryption_mode_auto
        {
            get
            {
                return _resourceManager.GetString("encryption_mode_auto");
            }
        }
        
        public string encryption_mode_manual
        {
            get
            {
                return _resourceManager.GetString("encryption_mode_manual");
            }
        }
        
        public string encryption_mode_title
        {
            get
            {
                return _resourceManager.GetString("encryption_mode_title");
            }
        }
        
        public string encryption_passphrase
        {
            get
            {
                return _resourceManager.GetString("encryption_passphrase");
            }
        }
        
        public string encryption_reset_passphrase
        {
            get
            {
                return _resourceManager.GetString("encryption_reset_passphrase");
            }
        }
        
        public string encryption_passphrase_forgotten_1
        {
            get
            {
                return _resourceManager.GetString("encryption_passphrase_forgotten_1");
            }
        }
        
        public string encryption_passphrase_forgotten_2
        {
            get
            {
                return _resourceManager.GetString("encryption_passphrase_forgotten_2");
            }
        }
        
        public string encryption_passphrase_error
        {
            get
            {
                return _resourceManager.GetString("encryption_passphrase_error");
            }
        }
        
        public string encryption_passphrase_prompt
        {
            get
            {
                return _resourceManager.GetString("encryption_passphrase_prompt");
            }
        }
        
        public string encryption_confirm_passphrase_prompt
        {
            get
            {
                return _resourceManager.GetString("encryption_confirm_passphrase_prompt");
            }
        }
        
        public string encryption_passphrase_restrictions
        {
            get
            {
                return _resourceManager.GetString("encryption_passphrase_restrictions");
            }
        }
        
        public string encryption_passphrase_title
        {
            get
            {
                return _resourceManager.GetString("encryption_passphrase_title");
            }
        }
        
        public string encryption_selection
        {
            get
            {
                return _resourceManager.GetString("encryption_selection");
            }
        }
        
        public string backup_title_format
        {
            get
            {
                return _resourceManager.GetString("backup_title_format");
            }
        }
        
        public string restore_title_format
        {
            get
            {
                return _resourceManager.GetString("restore_title_format");
            }
        }
        
        public string credentials_required_for
        {
            get
            {
                return _resourceManager.GetString("credentials_required_for");
            }
        }
        
        public string enter_new_credentials
        {
            get
            {
                return _resourceManager.GetString("enter_new_credentials");
            }
        }
        
        public string use_existing_credentials
        {
            get
            {
                return _resourceManager.GetString("use_existing_credentials");
            }
        }
        
        public string saveSet_NameMatchingExpression
        {
            get
            {
                return _resourceManager.GetString("saveSet_NameMatchingExpression");
            }
        }
        
        public string files_saved_on
        {
            get
            {
                return _resourceManager.GetString("files_saved_on");
            }
        }
        
        public string display_last_report
        {
            get
            {
                return _resourceManager.GetString("display_last_report");
            }
        }
        
        public string proxy
        {
            get
            {
                return _resourceManager.GetString("proxy");
            }
        }
        
        public string wizard_create
        {
            get
            {
                return _resourceManager.GetString("wizard_create");
            }
        }
        
        public string wizard_savenow
        {
            get
            {
                return _resourceManager.GetString("wizard_savenow");
            }
        }
        
        public string file_already_exists
        {
            get
            {
                return _resourceManager.GetString("file_already_exists");
            }
        }
        
        public string file_doesnt_exist
        {
            get
            {
                return _resourceManager.GetString("file_doesnt_exist");
            }
        }
        
        public string file_not_modified
        {
            get
            {
                return _resourceManager.GetString("file_not_modified");
            }
        }
        
        public string local_file_more_recent
        {
            get
            {
                return _resourceManager.GetString("local_file_more_recent");
            }
        }
        
        public string cant_launch_task_whileOnBattery
        {
            get
            {
                return _resourceManager.GetString("cant_launch_task_whileOnBattery");
            }
        }
        
        public string cant_launch_task_whileOnBattery_title
        {
            get
            {
                return _resourceManager.GetString("cant_launch_task_whileOnBattery_title");
            }
        }
        
        public string planification_task_time_error
        {
            get
            {
                return _resourceManager.GetString("planification_task_time_error");
            }
        }
        
        public string planification_task_time_error_title
        {
            get
            {
                return _resourceManager.GetString("planification_task_time_error_title");
            }
        }
        
        public string create_saveset_failed
        {
            get
            {
                return _resourceManager.GetString("create_saveset_failed");
            }
        }
        
        public string create_saveset_failed_title
        {
            get
            {
                return _resourceManager.GetString("create_saveset_failed_title");
            }
        }
        
        public string FullReport_FileStateInvalidFile
        {
            get
            {
                return _resourceManager.GetString("FullReport_FileStateInvalidFile");
            }
        }
        
        public string retrieve_database_error
        {
            get
            {
                return _resourceManager.GetString("retrieve_database_error");
            }
        }
        
        public string retrieve_database_error_title
        {
            get
            {
                return _resourceManager.GetString("retrieve_database_error_title");
            }
        }
        
        public string no_savesetsinview
        {
            get
            {
                return _resourceManager.GetString("no_savesetsinview");
            }
        }
        
        public string error_received_content_length
        {
            get
            {
                return _resourceManager.GetString("error_received_content_length");
            }
        }
        
        public string configuration_applicationprotection
        {
            get
            {
                return _resourceManager.GetString("configuration_applicationprotection");
            }
        }
        
        public string configuration_serviceprofile
        {
            get
            {
                return _resourceManager.GetString("configuration_serviceprofile");
            }
        }
        
        public string networkLimitation_DontAskAgain
        {
            get
            {
                return _resourceManager.GetString("networkLimitation_DontAskAgain");
            }
        }
        
        public string configuration_temppath
        {
            get
            {
                return _resourceManager.GetString("configuration_temppath");
            }
        }
        
        public string select_temppath
        {
            get
            {
                return _resourceManager.GetString("select_temppath");
            }
        }
        
        public string temppath_notexist
        {
            get
            {
                return _resourceManager.GetString("temppath_notexist");
            }
        }
        
        public string temppath_error_title
        {
            get
            {
                return _resourceManager.GetString("temppath_error_title");
            }
        }
        
        public string temppath_must_be_local
        {
            get
            {
                return _resourceManager.GetString("temppath_must_be_local");
            }
        }
        
        public string backup_in_progress_title
        {
            get
            {
                return _resourceManager.GetString("backup_in_progress_title");
            }
        }
        
        public string restore_in_progress_title
        {
            get
            {
                return _resourceManager.GetString("restore_in_progress_title");
            }
        }
        
        public string cancel_title
        {
            get
            {
                return _resourceManager.GetString("cancel_title");
            }
        }
        
        public string transfers_description
        {
            get
            {
                return _resourceManager.GetString("transfers_description");
            }
        }
        
        public string transfers_nocurrent
        {
            get
            {
                return _resourceManager.GetString("transfers_nocurrent");
            }
        }
        
        public string transfers_progress_global
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_global");
            }
        }
        
        public string transfers_progress_current
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_current");
            }
        }
        
        public string transfers_progress_sent
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_sent");
            }
        }
        
        public string transfers_progress_received
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_received");
            }
        }
        
        public string transfers_progress_filestosave
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_filestosave");
            }
        }
        
        public string transfers_progress_filestorestore
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_filestorestore");
            }
        }
        
        public string transfers_progress_totransfer
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_totransfer");
            }
        }
        
        public string transfers_progress_remaining
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_remaining");
            }
        }
        
        public string transfers_progress_elapsed
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_elapsed");
            }
        }
        
        public string transfers_calculating_filenumber
        {
            get
            {
                return _resourceManager.GetString("transfers_calculating_filenumber");
            }
        }
        
        public string transfers_calculating_totalsize
        {
            get
            {
                return _resourceManager.GetString("transfers_calculating_totalsize");
            }
        }
        
        public string wizard_header_newsavesetname
        {
            get
            {
                return _resourceManager.GetString("wizard_header_newsavesetname");
            }
        }
        
        public string wizard_header_savesetselection
        {
            get
            {
                return _resourceManager.GetString("wizard_header_savesetselection");
            }
        }
        
        public string wizard_header_newsavesetoptions
        {
            get
            {
                return _resourceManager.GetString("wizard_header_newsavesetoptions");
            }
        }
        
        public string wizard_header_newsavesetplan
        {
            get
            {
                return _resourceManager.GetString("wizard_header_newsavesetplan");
            }
        }
        
        public string wizard_header_newsavesetselection
        {
            get
            {
                return _resourceManager.GetString("wizard_header_newsavesetselection");
            }
        }
        
        public string wizard_header_storagetype
        {
            get
            {
                return _resourceManager.GetString("wizard_header_storagetype");
            }
        }
        
        public string wizard_backup_offline
        {
            get
            {
                return _resourceManager.GetString("wizard_backup_offline");
            }
        }
        
        public string wizard_createnewsaveset
        {
            get
            {
                return _resourceManager.GetString("wizard_createnewsaveset");
            }
        }
        
        public string networkConnected_BackupQuestion
        {
            get
            {
                return _resourceManager.GetString("networkConnected_BackupQuestion");
            }
        }
        
        public string unavailable_during_transfer
        {
            get
            {
                return _resourceManager.GetString("unavailable_during_transfer");
            }
        }
        
        public string report_notavailable
        {
            get
            {
                return _resourceManager.GetString("report_notavailable");
            }
        }
        
        public string report_notavailable_title
        {
            get
            {
                return _resourceManager.GetString("report_notavailable_title");
            }
        }
        
        public string backup_filter_not_done
        {
            get
            {
                return _resourceManager.GetString("backup_filter_not_done");
            }
        }
        
        public string backup_filter_complete
        {
            get
            {
                return _resourceManager.GetString("backup_filter_complete");
            }
        }
        
        public string backup_filter_failed
        {
            get
            {
                return _resourceManager.GetString("backup_filter_failed");
            }
        }
        
        public string remote_host_unreachable
        {
            get
            {
                return _resourceManager.GetString("remote_host_unreachable");
            }
        }
        
        public string web_interface
        {
            get
            {
                return _resourceManager.GetString("web_interface");
            }
        }
        
        public string messageBox_add
        {
            get
            {
                return _resourceManager.GetString("messageBox_add");
            }
        }
        
        public string newschedule_title
        {
            get
            {
                return _resourceManager.GetString("newschedule_title");
            }
        }
        
        public string lastdayofmonth
        {
            get
            {
                return _resourceManager.GetString("lastdayofmonth");
            }
        }
        
        public string schedule_backup
        {
            get
            {
                return _resourceManager.GetString("schedule_backup");
            }
        }
        
        public string schedule_restore
        {
            get
            {
                return _resourceManager.GetString("schedule_restore");
            }
        }
        
        public string schedule_addtask
        {
            get
            {
                return _resourceManager.GetString("schedule_addtask");
            }
        }
        
        public string schedule_modifytask
        {
            get
            {
                return _resourceManager.GetString("schedule_modifytask");
            }
        }
        
        public string schedule_deletetask
        {
            get
            {
                return _resourceManager.GetString("schedule_deletetask");
            }
        }
        
        public string schedule_task_type
        {
            get
            {
                return _resourceManager.GetString("schedule_task_type");
            }
        }
        
        public string schedule_task_span
        {
            get
            {
                return _resourceManager.GetString("schedule_task_span");
            }
        }
        
        public string schedule_task_status
        {
            get
            {
                return _resourceManager.GetString("schedule_task_status");
            }
        }
        
        public string schedule_day_summary_format
        {
            get
            {
                return _resourceManager.GetString("schedule_day_summary_format");
            }
        }
        
        public string schedule_month_summary_format
        {
            get
            {
                return _resourceManager.GetString("schedule_month_summary_format");
            }
        }
        
        public string schedule_noplanning
        {
            get
            {
                return _resourceManager.GetString("schedule_noplanning");
            }
        }
        
        public string status
        {
            get
            {
                return _resourceManager.GetString("status");
            }
        }
        
        public string path
        {
            get
            {
                return _resourceManager.GetString("path");
            }
        }
        
        public string datetime
        {
            get
            {
                return _resourceManager.GetString("datetime");
            }
        }
        
        public string filename
        {
            get
            {
                return _resourceManager.GetString("filename");
            }
        }
        
        public string directory
        {
            get
            {
                return _resourceManager.GetString("directory");
            }
        }
        
        public string colon_separator
        {
            get
            {
                return _resourceManager.GetString("colon_separator");
            }
        }
        
        public string files_toarchive
        {
            get
            {
                return _resourceManager.GetString("files_toarchive");
            }
        }
        
        public string files_archived
        {
            get
            {
                return _resourceManager.GetString("files_archived");
            }
        }
        
        public string summary
        {
            get
            {
                return _resourceManager.GetString("summary");
            }
        }
        
        public string backup_offline_disk_not_found
        {
            get
            {
                return _resourceManager.GetString("backup_offline_disk_not_found");
            }
        }
        
        public string filters
        {
            get
            {
                return _resourceManager.GetString("filters");
            }
        }
        
        public string options_frequenceCustom
        {
            get
            {
                return _resourceManager.GetString("options_frequenceCustom");
            }
        }
        
        public string priorityup_description
        {
            get
            {
                return _resourceManager.GetString("priorityup_description");
            }
        }
        
        public string prioritydown_description
        {
            get
            {
                return _resourceManager.GetString("prioritydown_description");
            }
        }
        
        public string backuptest_stopTest
        {
            get
            {
                return _resourceManager.GetString("backuptest_stopTest");
            }
        }
        
        public string backuptest_quickTest
        {
            get
            {
                return _resourceManager.GetString("backuptest_quickTest");
            }
        }
        
        public string backuptest_completeTest
        {
            get
            {
                return _resourceManager.GetString("backuptest_completeTest");
            }
        }
        
        public string backuptest_createSaveSet
        {
            get
            {
                return _resourceManager.GetString("backuptest_createSaveSet");
            }
        }
        
        public string backuptest_createSaveSet_desc
        {
            get
            {
                return _resourceManager.GetString("backuptest_createSaveSet_desc");
            }
        }
        
        public string backuptest_backupSmallFile
        {
            get
            {
                return _resourceManager.GetString("backuptest_backupSmallFile");
            }
        }
        
        public string backuptest_backupFile_desc
        {
            get
            {
                return _resourceManager.GetString("backuptest_backupFile_desc");
            }
        }
        
        public string backuptest_restoreSmallFile
        {
            get
            {
                return _resourceManager.GetString("backuptest_restoreSmallFile");
            }
        }
        
        public string backuptest_restoreFile_desc
        {
            get
            {
                return _resourceManager.GetString("backuptest_restoreFile_desc");
            }
        }
        
        public string backuptest_compareSmallFile
        {
            get
            {
                return _resourceManager.GetString("backuptest_compareSmallFile");
            }
        }
        
        public string backuptest_compareFile_desc
        {
            get
            {
                return _resourceManager.GetString("backuptest_compareFile_desc");
            }
        }
        
        public string backuptest_backupLargeFile
        {
            get
            {
                return _resourceManager.GetString("backuptest_backupLargeFile");
            }
        }
        
        public string backuptest_restoreLargeFile
        {
            get
            {
                return _resourceManager.GetString("backuptest_restoreLargeFile");
            }
        }
        
        public string backuptest_compareLargeFile
        {
            get
            {
                return _resourceManager.GetString("backuptest_compareLargeFile");
            }
        }
        
        public string backuptest_deleteSaveSet
        {
            get
            {
                return _resourceManager.GetString("backuptest_deleteSaveSet");
            }
        }
        
        public string backuptest_deleteSaveSet_desc
        {
            get
            {
                return _resourceManager.GetString("backuptest_deleteSaveSet_desc");
            }
        }
        
        public string backuptest_title
        {
            get
            {
                return _resourceManager.GetString("backuptest_title");
            }
        }
        
        public string backup_date_description_format
        {
            get
            {
                return _resourceManager.GetString("backup_date_description_format");
            }
        }
        
        public string backup_date_specific_version_format
        {
            get
            {
                return _resourceManager.GetString("backup_date_specific_version_format");
            }
        }
        
        public string modifyRule
        {
            get
            {
                return _resourceManager.GetString("modifyRule");
            }
        }
        
        public string modifyLocation
        {
            get
            {
                return _resourceManager.GetString("modifyLocation");
            }
        }
        
        public string schedule_rules
        {
            get
            {
                return _resourceManager.GetString("schedule_rules");
            }
        }
        
        public string schedule_location
        {
            get
            {
                return _resourceManager.GetString("schedule_location");
            }
        }
        
        public string add_network_location
        {
            get
            {
                return _resourceManager.GetString("add_network_location");
            }
        }
        
        public string select_network_location
        {
            get
            {
                return _resourceManager.GetString("select_network_location");
            }
        }
        
        public string invalid_network_location_title
        {
            get
            {
                return _resourceManager.GetString("invalid_network_location_title");
            }
        }
        
        public string invalid_network_location
        {
            get
            {
                return _resourceManager.GetString("invalid_network_location");
            }
        }
        
        public string backup_test_title
        {
            get
            {
                return _resourceManager.GetString("backup_test_title");
            }
        }
        
        public string backup_test_description
        {
            get
            {
                return _resourceManager.GetString("backup_test_description");
            }
        }
        
        public string select_backup_version
        {
            get
            {
                return _resourceManager.GetString("select_backup_version");
            }
        }
        
        public string backup_test_Success
        {
            get
            {
                return _resourceManager.GetString("backup_test_Success");
            }
        }
        
        public string backup_test_Fail1
        {
            get
            {
                return _resourceManager.GetString("backup_test_Fail1");
            }
        }
        
        public string backup_test_Fail2
        {
            get
            {
                return _resourceManager.GetString("backup_test_Fail2");
            }
        }
        
        public string saveset_version_modify
        {
            get
            {
                return _resourceManager.GetString("saveset_version_modify");
            }
        }
        
        public string LastCompleteRestoreDate
        {
            get
            {
                return _resourceManager.GetString("LastCompleteRestoreDate");
            }
        }
        
        public string saveset_priority
        {
            get
            {
                return _resourceManager.GetString("saveset_priority");
            }
        }
        
        public string access_protected
        {
            get
            {
                return _resourceManager.GetString("access_protected");
            }
        }
        
        public string encryption_key_auto
        {
            get
            {
                return _resourceManager.GetString("encryption_key_auto");
            }
        }
        
        public string encryption_key_manual
        {
            get
            {
                return _resourceManager.GetString("encryption_key_manual");
            }
        }
        
        public string performance_restrictedtime
        {
            get
            {
                return _resourceManager.GetString("performance_restrictedtime");
            }
        }
        
        public string performance_speed
        {
            get
            {
                return _resourceManager.GetString("performance_speed");
            }
        }
        
        public string stateform_conservefiles
        {
            get
            {
                return _resourceManager.GetString("stateform_conservefiles");
            }
        }
        
        public string filestorestore
        {
            get
            {
                return _resourceManager.GetString("filestorestore");
            }
        }
        
        public string updateversionsequence
        {
            get
            {
                return _resourceManager.GetString("updateversionsequence");
            }
        }
        
        public string updatetasks
        {
            get
            {
                return _resourceManager.GetString("updatetasks");
            }
        }
        
        public string report_download_title
        {
            get
            {
                return _resourceManager.GetString("report_download_title");
            }
        }
        
        public string report_notfound
        {
            get
            {
                return _resourceManager.GetString("report_notfound");
            }
        }
        
        public string report_download
        {
            get
            {
                return _resourceManager.GetString("report_download");
            }
        }
        
        public string report_uncomplete_download
        {
            get
            {
                return _resourceManager.GetString("report_uncomplete_download");
            }
        }
        
        public string report_downloading
        {
            get
            {
                return _resourceManager.GetString("report_downloading");
            }
        }
        
        public string backuptest_Notice
        {
            get
            {
                return _resourceManager.GetString("backuptest_Notice");
            }
        }
        
        public string schedule_plan_error_title
        {
            get
            {
                return _resourceManager.GetString("schedule_plan_error_title");
            }
        }
        
        public string schedule_plan_error
        {
            get
            {
                return _resourceManager.GetString("schedule_plan_error");
            }
        }
        
        public string downloading_update
        {
            get
            {
                return _resourceManager.GetString("downloading_update");
            }
        }
        
        public string error_launching_update
        {
            get
            {
                return _resourceManager.GetString("error_launching_update");
            }
        }
        
        public string deletion_doWithSuccess
        {
            get
            {
                return _resourceManager.GetString("deletion_doWithSuccess");
            }
        }
        
        public string deletion_doWithError
        {
            get
            {
                return _resourceManager.GetString("deletion_doWithError");
            }
        }
        
        public string connection_lost_event
        {
            get
            {
                return _resourceManager.GetString("connection_lost_event");
            }
        }
        
        public string connection_restored_event
        {
            get
            {
                return _resourceManager.GetString("connection_restored_event");
            }
        }
        
        public string update_doWithSuccess
        {
            get
            {
                return _resourceManager.GetString("update_doWithSuccess");
            }
        }
        
        public string update_doWithError
        {
            get
            {
                return _resourceManager.GetString("update_doWithError");
            }
        }
        
        public string install_doWithSuccess
        {
            get
            {
                return _resourceManager.GetString("install_doWithSuccess");
            }
        }
        
        public string display_all
        {
            get
            {
                return _resourceManager.GetString("display_all");
            }
        }
        
        public string ApplicationEventType_Creation
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Creation");
            }
        }
        
        public string ApplicationEventType_Backup
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Backup");
            }
        }
        
        public string ApplicationEventType_Restore
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Restore");
            }
        }
        
        public string ApplicationEventType_Deletion
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Deletion");
            }
        }
        
        public string ApplicationEventType_Update
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Update");
            }
        }
        
        public string ApplicationEventType_ImportConfiguration
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_ImportConfiguration");
            }
        }
        
        public string ApplicationEventType_NetworkConnection
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_NetworkConnection");
            }
        }
        
        public string ApplicationEventType_ReportUpload
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_ReportUpload");
            }
        }
        
        public string ApplicationEventType_ReportDownload
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_ReportDownload");
            }
        }
        
        public string ApplicationEventType_Install
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Install");
            }
        }
        
        public string ApplicationEventType_Synchro
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Synchro");
            }
        }
        
        public string ApplicationEventType_DeleteSnapshot
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_DeleteSnapshot");
            }
        }
        
        public string reportupload_doWithError
        {
            get
            {
                return _resourceManager.GetString("reportupload_doWithError");
            }
        }
        
        public string reportdownload_doWithError
        {
            get
            {
                return _resourceManager.GetString("reportdownload_doWithError");
            }
        }
        
        public string reportdownload_reportNotFound
        {
            get
            {
                return _resourceManager.GetString("reportdownload_reportNotFound");
            }
        }
        
        public string addsaveset_doWithError
        {
            get
            {
                return _resourceManager.GetString("addsaveset_doWithError");
            }
        }
        
        public string addsaveset_doWithSuccess
        {
            get
            {
                return _resourceManager.GetString("addsaveset_doWithSuccess");
            }
        }
        
        public string systray_defaultvalue
        {
            get
            {
                return _resourceManager.GetString("systray_defaultvalue");
            }
        }
        
        public string restored_files
        {
            get
            {
                return _resourceManager.GetString("restored_files");
            }
        }
        
        public string unrestored_files
        {
            get
            {
                return _resourceManager.GetString("unrestored_files");
            }
        }
        
        public string manual_backup_during_standby_period
        {
            get
            {
                return _resourceManager.GetString("manual_backup_during_standby_period");
            }
        }
        
        public string manual_restore_during_standby_period
        {
            get
            {
                return _resourceManager.GetString("manual_restore_during_standby_period");
            }
        }
        
        public string backup_cancelledByUser
        {
            get
            {
                return _resourceManager.GetString("backup_cancelledByUser");
            }
        }
        
        public string backup_cancelledScheduledStop
        {
            get
            {
                return _resourceManager.GetString("backup_cancelledScheduledStop");
            }
        }
        
        public string restore_cancelledByUser
        {
            get
            {
                return _resourceManager.GetString("restore_cancelledByUser");
            }
        }
        
        public string restore_cancelledScheduledStop
        {
            get
            {
                return _resourceManager.GetString("restore_cancelledScheduledStop");
            }
        }
        
        public string msg_deleterestorejob_confirm
        {
            get
            {
                return _resourceManager.GetString("msg_deleterestorejob_confirm");
            }
        }
        
        public string msg_deleterestorejob_confirm_title
        {
            get
            {
                return _resourceManager.GetString("msg_deleterestorejob_confirm_title");
            }
        }
        
        public string AutoUpdateStarting
        {
            get
            {
                return _resourceManager.GetString("AutoUpdateStarting");
            }
        }
        
        public string error_servicestopped
        {
            get
            {
                return _resourceManager.GetString("error_servicestopped");
            }
        }
        
        public string confirm_operation_not_complete
        {
            get
            {
                return _resourceManager.GetString("confirm_operation_not_complete");
            }
        }
        
        public string account_listComputer
        {
            get
            {
                return _resourceManager.GetString("account_listComputer");
            }
        }
        
        public string account_warningDelete
        {
            get
            {
                return _resourceManager.GetString("account_warningDelete");
            }
        }
        
        public string txt_help_accountview
        {
            get
            {
                return _resourceManager.GetString("txt_help_accountview");
            }
        }
        
        public string txt_help_accountviewEmpty
        {
            get
            {
                return _resourceManager.GetString("txt_help_accountviewEmpty");
            }
        }
        
        public string account_accessAccountButton
        {
            get
            {
                return _resourceManager.GetString("account_accessAccountButton");
            }
        }
        
        public string account_addButton
        {
            get
            {
                return _resourceManager.GetString("account_addButton");
            }
        }
        
        public string account_deleteButton
        {
            get
            {
                return _resourceManager.GetString("account_deleteButton");
            }
        }
        
        public string select_computerName
        {
            get
            {
                return _resourceManager.GetString("select_computerName");
            }
        }
        
        public string command_validate
        {
            get
            {
                return _resourceManager.GetString("command_validate");
            }
        }
        
        public string command_cancel
        {
            get
            {
                return _resourceManager.GetString("command_cancel");
            }
        }
        
        public string preferences_save
        {
            get
            {
                return _resourceManager.GetString("preferences_save");
            }
        }
        
        public string pPerso_info
        {
            get
            {
                return _resourceManager.GetString("pPerso_info");
            }
        }
        
        public string pPerso_nick
        {
            get
            {
                return _resourceManager.GetString("pPerso_nick");
            }
        }
        
        public string reinit_text
        {
            get
            {
                return _resourceManager.GetString("reinit_text");
            }
        }
        
        public string pPerf_bandwidth
        {
            get
            {
                return _resourceManager.GetString("pPerf_bandwidth");
            }
        }
        
        public string pUse_alert
        {
            get
            {
                return _resourceManager.GetString("pUse_alert");
            }
        }
        
        public string pUse_notify
        {
            get
            {
                return _resourceManager.GetString("pUse_notify");
            }
        }
        
        public string pUse_autoUpdate
        {
            get
            {
                return _resourceManager.GetString("pUse_autoUpdate");
            }
        }
        
        public string pUse_endSave
        {
            get
            {
                return _resourceManager.GetString("pUse_endSave");
            }
        }
        
        public string pUse_process
        {
            get
            {
                return _resourceManager.GetString("pUse_process");
            }
        }
        
        public string pUse_openedFiles
        {
            get
            {
                return _resourceManager.GetString("pUse_openedFiles");
            }
        }
        
        public string pReport_createReport
        {
            get
            {
                return _resourceManager.GetString("pReport_createReport");
            }
        }
        
        public string pFile_gestion
        {
            get
            {
                return _resourceManager.GetString("pFile_gestion");
            }
        }
        
        public string pFile_nbVersion
        {
            get
            {
                return _resourceManager.GetString("pFile_nbVersion");
            }
        }
        
        public string pFile_nbVersionQuestion
        {
            get
            {
                return _resourceManager.GetString("pFile_nbVersionQuestion");
            }
        }
        
        public string pFile_conserveDeleted
        {
            get
            {
                return _resourceManager.GetString("pFile_conserveDeleted");
            }
        }
        
        public string pFile_restore
        {
            get
            {
                return _resourceManager.GetString("pFile_restore");
            }
        }
        
        public string pFile_restoreFileExist
        {
            get
            {
                return _resourceManager.GetString("pFile_restoreFileExist");
            }
        }
        
        public string options_alertNoSave
        {
            get
            {
                return _resourceManager.GetString("options_alertNoSave");
            }
        }
        
        public string options_autoSuspend
        {
            get
            {
                return _resourceManager.GetString("options_autoSuspend");
            }
        }
        
        public string options_launchSave
        {
            get
            {
                return _resourceManager.GetString("options_launchSave");
            }
        }
        
        public string options_saveFrequence
        {
            get
            {
                return _resourceManager.GetString("options_saveFrequence");
            }
        }
        
        public string select_all
        {
            get
            {
                return _resourceManager.GetString("select_all");
            }
        }
        
        public string transferredSize
        {
            get
            {
                return _resourceManager.GetString("transferredSize");
            }
        }
        
        public string access_denied
        {
            get
            {
                return _resourceManager.GetString("access_denied");
            }
        }
        
        public string unreachable_location
        {
            get
            {
                return _resourceManager.GetString("unreachable_location");
            }
        }
        
        public string unreachable_location_description
        {
            get
            {
                return _resourceManager.GetString("unreachable_location_description");
            }
        }
        
        public string deselect_unreachable_locations
        {
            get
            {
                return _resourceManager.GetString("deselect_unreachable_locations");
            }
        }
        
        public string caps_lock_on
        {
            get
            {
                return _resourceManager.GetString("caps_lock_on");
            }
        }
        
        public string caps_lock_on_description1
        {
            get
            {
                return _resourceManager.GetString("caps_lock_on_description1");
            }
        }
        
        public string caps_lock_on_description2
        {
            get
            {
                return _resourceManager.GetString("caps_lock_on_description2");
            }
        }
        
        public string total_backup_size
        {
            get
            {
                return _resourceManager.GetString("total_backup_size");
            }
        }
        
        public string total_size_on_server
        {
            get
            {
                return _resourceManager.GetString("total_size_on_server");
            }
        }
        
        public string browseSaveSet
        {
            get
            {
                return _resourceManager.GetString("browseSaveSet");
            }
        }
        
        public string browseSaveSet_title
        {
            get
            {
                return _resourceManager.GetString("browseSaveSet_title");
            }
        }
        
        public string options_starttime
        {
            get
            {
                return _resourceManager.GetString("options_starttime");
            }
        }
        
        public string configuration_executionoptions
        {
            get
            {
                return _resourceManager.GetString("configuration_executionoptions");
            }
        }
        
        public string password_not_complex_enough
        {
            get
            {
                return _resourceManager.GetString("password_not_complex_enough");
            }
        }
        
        public string password_special_chars
        {
            get
            {
                return _resourceManager.GetString("password_special_chars");
            }
        }
        
        public string analyse_selection
        {
            get
            {
                return _resourceManager.GetString("analyse_selection");
            }
        }
        
        public string validate_selection
        {
            get
            {
                return _resourceManager.GetString("validate_selection");
            }
        }
        
        public string selection_analyzing
        {
            get
            {
                return _resourceManager.GetString("selection_analyzing");
            }
        }
        
        public string selection_analyzer
        {
            get
            {
                return _resourceManager.GetString("selection_analyzer");
            }
        }
        
        public string selection_size_rule
        {
            get
            {
                return _resourceManager.GetString("selection_size_rule");
            }
        }
        
        public string analysis_column_action
        {
            get
            {
                return _resourceManager.GetString("analysis_column_action");
            }
        }
        
        public string SaveSetStorageType_Local
        {
            get
            {
                return _resourceManager.GetString("SaveSetStorageType_Local");
            }
        }
        
        public string SaveSetStorageType_Online
        {
            get
            {
                return _resourceManager.GetString("SaveSetStorageType_Online");
            }
        }
        
        public string local
        {
            get
            {
                return _resourceManager.GetString("local");
            }
        }
        
        public string online
        {
            get
            {
                return _resourceManager.GetString("online");
            }
        }
        
        public string SaveSetStorageType_LocalAndOnline
        {
            get
            {
                return _resourceManager.GetString("SaveSetStorageType_LocalAndOnline");
            }
        }
        
        public string storage_online
        {
            get
            {
                return _resourceManager.GetString("storage_online");
            }
        }
        
        public string storage_local_bmr
        {
            get
            {
                return _resourceManager.GetString("storage_local_bmr");
            }
        }
        
        public string storage_local
        {
            get
            {
                return _resourceManager.GetString("storage_local");
            }
        }
        
        public string storage_location_question
        {
            get
            {
                return _resourceManager.GetString("storage_location_question");
            }
        }
        
        public string storage_free_space
        {
            get
            {
                return _resourceManager.GetString("storage_free_space");
            }
        }
        
        public string storage_used_space
        {
            get
            {
                return _resourceManager.GetString("storage_used_space");
            }
        }
        
        public string storage_free_space_subscription
        {
            get
            {
                return _resourceManager.GetString("storage_free_space_subscription");
            }
        }
        
        public string storage_location_description
        {
            get
            {
                return _resourceManager.GetString("storage_location_description");
            }
        }
        
        public string storage_location_pathnotset
        {
            get
            {
                return _resourceManager.GetString("storage_location_pathnotset");
            }
        }
        
        public string selection_name_rule1
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule1");
            }
        }
        
        public string selection_name_rule2
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule2");
            }
        }
        
        public string selection_name_rule3
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule3");
            }
        }
        
        public string selection_name_rule4
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule4");
            }
        }
        
        public string selection_name_rule4_video
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule4_video");
            }
        }
        
        public string selection_name_rule5
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule5");
            }
        }
        
        public string selection_name_rule6
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule6");
            }
        }
        
        public string selection_name_rule7
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule7");
            }
        }
        
        public string selection_name_rule8
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule8");
            }
        }
        
        public string selection_name_rule9
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule9");
            }
        }
        
        public string selection_name_rule10
        {
            get
            {
                return _resourceManager.GetString("selection_name_rule10");
            }
        }
        
        public string selection_tooltip_rule1
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule1");
            }
        }
        
        public string selection_tooltip_rule2
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule2");
            }
        }
        
        public string selection_tooltip_rule3
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule3");
            }
        }
        
        public string selection_tooltip_rule4
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule4");
            }
        }
        
        public string selection_tooltip_rule5
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule5");
            }
        }
        
        public string selection_tooltip_rule6
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule6");
            }
        }
        
        public string selection_tooltip_rule7
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule7");
            }
        }
        
        public string selection_tooltip_rule8
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule8");
            }
        }
        
        public string selection_tooltip_rule9
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule9");
            }
        }
        
        public string selection_tooltip_rule10
        {
            get
            {
                return _resourceManager.GetString("selection_tooltip_rule10");
            }
        }
        
        public string restore_ok_but_path_too_long
        {
            get
            {
                return _resourceManager.GetString("restore_ok_but_path_too_long");
            }
        }
        
        public string load_saveset_error
        {
            get
            {
                return _resourceManager.GetString("load_saveset_error");
            }
        }
        
        public string analysis_error
        {
            get
            {
                return _resourceManager.GetString("analysis_error");
            }
        }
        
        public string analysis_error_title
        {
            get
            {
                return _resourceManager.GetString("analysis_error_title");
            }
        }
        
        public string local_storage_evaluating_necessary_space
        {
            get
            {
                return _resourceManager.GetString("local_storage_evaluating_necessary_space");
            }
        }
        
        public string local_storage_not_enough_free_space
        {
            get
            {
                return _resourceManager.GetString("local_storage_not_enough_free_space");
            }
        }
        
        public string local_storage_overflow
        {
            get
            {
                return _resourceManager.GetString("local_storage_overflow");
            }
        }
        
        public string backup_local_disk_not_found
        {
            get
            {
                return _resourceManager.GetString("backup_local_disk_not_found");
            }
        }
        
        public string default_new_folder_name
        {
            get
            {
                return _resourceManager.GetString("default_new_folder_name");
            }
        }
        
        public string create_folder
        {
            get
            {
                return _resourceManager.GetString("create_folder");
            }
        }
        
        public string rename_folder
        {
            get
            {
                return _resourceManager.GetString("rename_folder");
            }
        }
        
        public string directory_already_exists_error
        {
            get
            {
                return _resourceManager.GetString("directory_already_exists_error");
            }
        }
        
        public string directory_access_denied_error
        {
            get
            {
                return _resourceManager.GetString("directory_access_denied_error");
            }
        }
        
        public string manual_selection
        {
            get
            {
                return _resourceManager.GetString("manual_selection");
            }
        }
        
        public string import_existing_selection
        {
            get
            {
                return _resourceManager.GetString("import_existing_selection");
            }
        }
        
        public string schedule_backup_time_out_of_range
        {
            get
            {
                return _resourceManager.GetString("schedule_backup_time_out_of_range");
            }
        }
        
        public string schedule_restore_time_out_of_range
        {
            get
            {
                return _resourceManager.GetString("schedule_restore_time_out_of_range");
            }
        }
        
        public string storagetype
        {
            get
            {
                return _resourceManager.GetString("storagetype");
            }
        }
        
        public string operation_result
        {
            get
            {
                return _resourceManager.GetString("operation_result");
            }
        }
        
        public string analyse_warning
        {
            get
            {
                return _resourceManager.GetString("analyse_warning");
            }
        }
        
        public string analyse_tooltip
        {
            get
            {
                return _resourceManager.GetString("analyse_tooltip");
            }
        }
        
        public string unkownFilterType
        {
            get
            {
                return _resourceManager.GetString("unkownFilterType");
            }
        }
        
        public string group_deletion_error
        {
            get
            {
                return _resourceManager.GetString("group_deletion_error");
            }
        }
        
        public string group_deletion_error_Title
        {
            get
            {
                return _resourceManager.GetString("group_deletion_error_Title");
            }
        }
        
        public string select_folder_location
        {
            get
            {
                return _resourceManager.GetString("select_folder_location");
            }
        }
        
        public string invalid_folder_location_title
        {
            get
            {
                return _resourceManager.GetString("invalid_folder_location_title");
            }
        }
        
        public string invalid_folder_location
        {
            get
            {
                return _resourceManager.GetString("invalid_folder_location");
            }
        }
        
        public string connection_timeout_part1
        {
            get
            {
                return _resourceManager.GetString("connection_timeout_part1");
            }
        }
        
        public string connection_timeout_part2
        {
            get
            {
                return _resourceManager.GetString("connection_timeout_part2");
            }
        }
        
        public string available_space
        {
            get
            {
                return _resourceManager.GetString("available_space");
            }
        }
        
        public string saved_space
        {
            get
            {
                return _resourceManager.GetString("saved_space");
            }
        }
        
        public string low_free_space
        {
            get
            {
                return _resourceManager.GetString("low_free_space");
            }
        }
        
        public string storage_space_already_used_format
        {
            get
            {
                return _resourceManager.GetString("storage_space_already_used_format");
            }
        }
        
        public string storage_space_for_new_saveset_format
        {
            get
            {
                return _resourceManager.GetString("storage_space_for_new_saveset_format");
            }
        }
        
        public string storage_space_overflow_format
        {
            get
            {
                return _resourceManager.GetString("storage_space_overflow_format");
            }
        }
        
        public string total_space
        {
            get
            {
                return _resourceManager.GetString("total_space");
            }
        }
        
        public string filter_analyzer
        {
            get
            {
                return _resourceManager.GetString("filter_analyzer");
            }
        }
        
        public string archive
        {
            get
            {
                return _resourceManager.GetString("archive");
            }
        }
        
        public string share
        {
            get
            {
                return _resourceManager.GetString("share");
            }
        }
        
        public string backup_status
        {
            get
            {
                return _resourceManager.GetString("backup_status");
            }
        }
        
        public string ui_compact_mode
        {
            get
            {
                return _resourceManager.GetString("ui_compact_mode");
            }
        }
        
        public string ui_full_mode
        {
            get
            {
                return _resourceManager.GetString("ui_full_mode");
            }
        }
        
        public string ui_save_title_filters
        {
            get
            {
                return _resourceManager.GetString("ui_save_title_filters");
            }
        }
        
        public string ui_save_title_location
        {
            get
            {
                return _resourceManager.GetString("ui_save_title_location");
            }
        }
        
        public string ui_save_title_appdata
        {
            get
            {
                return _resourceManager.GetString("ui_save_title_appdata");
            }
        }
        
        public string ui_save_select_files
        {
            get
            {
                return _resourceManager.GetString("ui_save_select_files");
            }
        }
        
        public string ui_save_select_folders
        {
            get
            {
                return _resourceManager.GetString("ui_save_select_folders");
            }
        }
        
        public string ui_save_select_application
        {
            get
            {
                return _resourceManager.GetString("ui_save_select_application");
            }
        }
        
        public string ui_save_quick_select
        {
            get
            {
                return _resourceManager.GetString("ui_save_quick_select");
            }
        }
        
        public string ui_save_manual_select
        {
            get
            {
                return _resourceManager.GetString("ui_save_manual_select");
            }
        }
        
        public string error_no_location
        {
            get
            {
                return _resourceManager.GetString("error_no_location");
            }
        }
        
        public string save_progress
        {
            get
            {
                return _resourceManager.GetString("save_progress");
            }
        }
        
        public string restore_progress
        {
            get
            {
                return _resourceManager.GetString("restore_progress");
            }
        }
        
        public string save_transfer_title
        {
            get
            {
                return _resourceManager.GetString("save_transfer_title");
            }
        }
        
        public string restore_transfer_title
        {
            get
            {
                return _resourceManager.GetString("restore_transfer_title");
            }
        }
        
        public string ui_location_tooltip
        {
            get
            {
                return _resourceManager.GetString("ui_location_tooltip");
            }
        }
        
        public string warn_selection_change
        {
            get
            {
                return _resourceManager.GetString("warn_selection_change");
            }
        }
        
        public string warn_restoration_change
        {
            get
            {
                return _resourceManager.GetString("warn_restoration_change");
            }
        }
        
        public string error_location_duplicated
        {
            get
            {
                return _resourceManager.GetString("error_location_duplicated");
            }
        }
        
        public string file_types_to_restore
        {
            get
            {
                return _resourceManager.GetString("file_types_to_restore");
            }
        }
        
        public string file_types_to_restore_description
        {
            get
            {
                return _resourceManager.GetString("file_types_to_restore_description");
            }
        }
        
        public string application_data_to_restore
        {
            get
            {
                return _resourceManager.GetString("application_data_to_restore");
            }
        }
        
        public string application_data_to_restore_description
        {
            get
            {
                return _resourceManager.GetString("application_data_to_restore_description");
            }
        }
        
        public string restore_in
        {
            get
            {
                return _resourceManager.GetString("restore_in");
            }
        }
        
        public string select_restore_date
        {
            get
            {
                return _resourceManager.GetString("select_restore_date");
            }
        }
        
        public string deleting_file
        {
            get
            {
                return _resourceManager.GetString("deleting_file");
            }
        }
        
        public string archiveNameFormat
        {
            get
            {
                return _resourceManager.GetString("archiveNameFormat");
            }
        }
        
        public string shareName
        {
            get
            {
                return _resourceManager.GetString("shareName");
            }
        }
        
        public string archiveDate
        {
            get
            {
                return _resourceManager.GetString("archiveDate");
            }
        }
        
        public string actions
        {
            get
            {
                return _resourceManager.GetString("actions");
            }
        }
        
        public string open_modify
        {
            get
            {
                return _resourceManager.GetString("open_modify");
            }
        }
        
        public string share_by_email
        {
            get
            {
                return _resourceManager.GetString("share_by_email");
            }
        }
        
        public string enter_new_folder_name
        {
            get
            {
                return _resourceManager.GetString("enter_new_folder_name");
            }
        }
        
        public string mediatype_None
        {
            get
            {
                return _resourceManager.GetString("mediatype_None");
            }
        }
        
        public string mediatype_Image
        {
            get
            {
                return _resourceManager.GetString("mediatype_Image");
            }
        }
        
        public string mediatype_Video
        {
            get
            {
                return _resourceManager.GetString("mediatype_Video");
            }
        }
        
        public string mediatype_Music
        {
            get
            {
                return _resourceManager.GetString("mediatype_Music");
            }
        }
        
        public string mediatype_Document
        {
            get
            {
                return _resourceManager.GetString("mediatype_Document");
            }
        }
        
        public string mediatype_Mail
        {
            get
            {
                return _resourceManager.GetString("mediatype_Mail");
            }
        }
        
        public string mediatype_Favorite
        {
            get
            {
                return _resourceManager.GetString("mediatype_Favorite");
            }
        }
        
        public string mediatype_Contact
        {
            get
            {
                return _resourceManager.GetString("mediatype_Contact");
            }
        }
        
        public string mediatype_Other
        {
            get
            {
                return _resourceManager.GetString("mediatype_Other");
            }
        }
        
        public string file_already_exists_new_file_name_confirmation
        {
            get
            {
                return _resourceManager.GetString("file_already_exists_new_file_name_confirmation");
            }
        }
        
        public string folder_already_exists
        {
            get
            {
                return _resourceManager.GetString("folder_already_exists");
            }
        }
        
        public string folder_already_exists_title
        {
            get
            {
                return _resourceManager.GetString("folder_already_exists_title");
            }
        }
        
        public string download
        {
            get
            {
                return _resourceManager.GetString("download");
            }
        }
        
        public string download_to
        {
            get
            {
                return _resourceManager.GetString("download_to");
            }
        }
        
        public string selection_count
        {
            get
            {
                return _resourceManager.GetString("selection_count");
            }
        }
        
        public string messageBox_send
        {
            get
            {
                return _resourceManager.GetString("messageBox_send");
            }
        }
        
        public string mail_sender
        {
            get
            {
                return _resourceManager.GetString("mail_sender");
            }
        }
        
        public string mail_recipients
        {
            get
            {
                return _resourceManager.GetString("mail_recipients");
            }
        }
        
        public string mail_subject
        {
            get
            {
                return _resourceManager.GetString("mail_subject");
            }
        }
        
        public string mail_default_subject
        {
            get
            {
                return _resourceManager.GetString("mail_default_subject");
            }
        }
        
        public string mail_default_body
        {
            get
            {
                return _resourceManager.GetString("mail_default_body");
            }
        }
        
        public string error_no_restore_selection
        {
            get
            {
                return _resourceManager.GetString("error_no_restore_selection");
            }
        }
        
        public string error_invalid_email
        {
            get
            {
                return _resourceManager.GetString("error_invalid_email");
            }
        }
        
        public string error_no_recipient
        {
            get
            {
                return _resourceManager.GetString("error_no_recipient");
            }
        }
        
        public string confirm_abort_backup
        {
            get
            {
                return _resourceManager.GetString("confirm_abort_backup");
            }
        }
        
        public string confirm_abort_restore
        {
            get
            {
                return _resourceManager.GetString("confirm_abort_restore");
            }
        }
        
        public string IntegrityCheckFailed
        {
            get
            {
                return _resourceManager.GetString("IntegrityCheckFailed");
            }
        }
        
        public string progression_reconnect
        {
            get
            {
                return _resourceManager.GetString("progression_reconnect");
            }
        }
        
        public string msg_deletesaveset_reconfirm
        {
            get
            {
                return _resourceManager.GetString("msg_deletesaveset_reconfirm");
            }
        }
        
        public string encryption_passphrasemismatcherror
        {
            get
            {
                return _resourceManager.GetString("encryption_passphrasemismatcherror");
            }
        }
        
        public string encryption_checkpassphrase
        {
            get
            {
                return _resourceManager.GetString("encryption_checkpassphrase");
            }
        }
        
        public string block_info
        {
            get
            {
                return _resourceManager.GetString("block_info");
            }
        }
        
        public string general_profil_info
        {
            get
            {
                return _resourceManager.GetString("general_profil_info");
            }
        }
        
        public string firstbackup_info
        {
            get
            {
                return _resourceManager.GetString("firstbackup_info");
            }
        }
        
        public string transfere_pause
        {
            get
            {
                return _resourceManager.GetString("transfere_pause");
            }
        }
        
        public string transfere_continuebackup
        {
            get
            {
                return _resourceManager.GetString("transfere_continuebackup");
            }
        }
        
        public string transfere_continuerestore
        {
            get
            {
                return _resourceManager.GetString("transfere_continuerestore");
            }
        }
        
        public string application_closewithpause
        {
            get
            {
                return _resourceManager.GetString("application_closewithpause");
            }
        }
        
        public string retention_files
        {
            get
            {
                return _resourceManager.GetString("retention_files");
            }
        }
        
        public string browser_saveset
        {
            get
            {
                return _resourceManager.GetString("browser_saveset");
            }
        }
        
        public string browser_unsaved_files
        {
            get
            {
                return _resourceManager.GetString("browser_unsaved_files");
            }
        }
        
        public string browser_saved_files
        {
            get
            {
                return _resourceManager.GetString("browser_saved_files");
            }
        }
        
        public string retention_days
        {
            get
            {
                return _resourceManager.GetString("retention_days");
            }
        }
        
        public string import_config
        {
            get
            {
                return _resourceManager.GetString("import_config");
            }
        }
        
        public string login_advanced_mode
        {
            get
            {
                return _resourceManager.GetString("login_advanced_mode");
            }
        }
        
        public string export_config_title
        {
            get
            {
                return _resourceManager.GetString("export_config_title");
            }
        }
        
        public string export_config_ok
        {
            get
            {
                return _resourceManager.GetString("export_config_ok");
            }
        }
        
        public string export_config_ko
        {
            get
            {
                return _resourceManager.GetString("export_config_ko");
            }
        }
        
        public string import_config_title
        {
            get
            {
                return _resourceManager.GetString("import_config_title");
            }
        }
        
        public string import_config_ok
        {
            get
            {
                return _resourceManager.GetString("import_config_ok");
            }
        }
        
        public string import_config_ko
        {
            get
            {
                return _resourceManager.GetString("import_config_ko");
            }
        }
        
        public string import_configuration_doWithSuccess
        {
            get
            {
                return _resourceManager.GetString("import_configuration_doWithSuccess");
            }
        }
        
        public string import_configuration_doWithError
        {
            get
            {
                return _resourceManager.GetString("import_configuration_doWithError");
            }
        }
        
        public string exportconfig
        {
            get
            {
                return _resourceManager.GetString("exportconfig");
            }
        }
        
        public string importconfig
        {
            get
            {
                return _resourceManager.GetString("importconfig");
            }
        }
        
        public string backup_paused_title
        {
            get
            {
                return _resourceManager.GetString("backup_paused_title");
            }
        }
        
        public string restore_paused_title
        {
            get
            {
                return _resourceManager.GetString("restore_paused_title");
            }
        }
        
        public string import_export_config
        {
            get
            {
                return _resourceManager.GetString("import_export_config");
            }
        }
        
        public string shell_add_to_saveset
        {
            get
            {
                return _resourceManager.GetString("shell_add_to_saveset");
            }
        }
        
        public string shell_create_new_saveset
        {
            get
            {
                return _resourceManager.GetString("shell_create_new_saveset");
            }
        }
        
        public string configuration_file_location
        {
            get
            {
                return _resourceManager.GetString("configuration_file_location");
            }
        }
        
        public string saveset_renamedto
        {
            get
            {
                return _resourceManager.GetString("saveset_renamedto");
            }
        }
        
        public string saveset_modified
        {
            get
            {
                return _resourceManager.GetString("saveset_modified");
            }
        }
        
        public string ApplicationEventType_Renamed
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Renamed");
            }
        }
        
        public string ApplicationEventType_Modified
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_Modified");
            }
        }
        
        public string application_Shutdown_Title
        {
            get
            {
                return _resourceManager.GetString("application_Shutdown_Title");
            }
        }
        
        public string shutdown_question
        {
            get
            {
                return _resourceManager.GetString("shutdown_question");
            }
        }
        
        public string shutdown_countdown
        {
            get
            {
                return _resourceManager.GetString("shutdown_countdown");
            }
        }
        
        /// <summary>
        /// The numbered status report keys are looked up by their literal names, so the order of
        /// the properties has no effect on which text is returned.
        /// </summary>
        public string STATUSREPORT_01
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_01");
            }
        }
        
        public string STATUSREPORT_02
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_02");
            }
        }
        
        public string STATUSREPORT_03
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_03");
            }
        }
        
        public string STATUSREPORT_04
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_04");
            }
        }
        
        public string STATUSREPORT_05
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_05");
            }
        }
        
        public string STATUSREPORT_06
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_06");
            }
        }
        
        public string STATUSREPORT_07
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_07");
            }
        }
        
        public string STATUSREPORT_08
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_08");
            }
        }
        
        public string STATUSREPORT_09
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_09");
            }
        }
        
        public string STATUSREPORT_10
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_10");
            }
        }
        
        public string STATUSREPORT_11
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_11");
            }
        }
        
        public string STATUSREPORT_12
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_12");
            }
        }
        
        public string STATUSREPORT_13
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_13");
            }
        }
        
        public string STATUSREPORT_14
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_14");
            }
        }
        
        public string STATUSREPORT_15
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_15");
            }
        }
        
        public string STATUSREPORT_16
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_16");
            }
        }
        
        public string STATUSREPORT_17
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_17");
            }
        }
        
        public string STATUSREPORT_18
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_18");
            }
        }
        
        public string STATUSREPORT_19
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_19");
            }
        }
        
        public string STATUSREPORT_20
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_20");
            }
        }
        
        public string STATUSREPORT_21
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_21");
            }
        }
        
        public string STATUSREPORT_22
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_22");
            }
        }
        
        public string STATUSREPORT_23
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_23");
            }
        }
        
        public string STATUSREPORT_24
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_24");
            }
        }
        
        public string STATUSREPORT_25
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_25");
            }
        }
        
        public string STATUSREPORT_26
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_26");
            }
        }
        
        public string STATUSREPORT_27
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_27");
            }
        }
        
        public string STATUSREPORT_28
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_28");
            }
        }
        
        public string STATUSREPORT_29
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_29");
            }
        }
        
        public string STATUSREPORT_30
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_30");
            }
        }
        
        public string STATUSREPORT_31
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_31");
            }
        }
        
        public string STATUSREPORT_32
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_32");
            }
        }
        
        public string STATUSREPORT_33
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_33");
            }
        }
        
        public string STATUSREPORT_34
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_34");
            }
        }
        
        public string STATUSREPORT_35
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_35");
            }
        }
        
        public string STATUSREPORT_36
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_36");
            }
        }
        
        public string STATUSREPORT_37
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_37");
            }
        }
        
        public string STATUSREPORT_38
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_38");
            }
        }
        
        public string STATUSREPORT_39
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_39");
            }
        }
        
        public string STATUSREPORT_40
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_40");
            }
        }
        
        public string STATUSREPORT_41
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_41");
            }
        }
        
        public string STATUSREPORT_42
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_42");
            }
        }
        
        public string STATUSREPORT_43
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_43");
            }
        }
        
        public string STATUSREPORT_47
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_47");
            }
        }
        
        public string STATUSREPORT_44
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_44");
            }
        }
        
        public string STATUSREPORT_45
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_45");
            }
        }
        
        public string STATUSREPORT_46
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_46");
            }
        }
        
        public string select_saveset_for_selection
        {
            get
            {
                return _resourceManager.GetString("select_saveset_for_selection");
            }
        }
        
        public string error_shell_selection_title
        {
            get
            {
                return _resourceManager.GetString("error_shell_selection_title");
            }
        }
        
        public string error_shell_selection
        {
            get
            {
                return _resourceManager.GetString("error_shell_selection");
            }
        }
        
        public string SendReportOptions_AfterEachBackup
        {
            get
            {
                return _resourceManager.GetString("SendReportOptions_AfterEachBackup");
            }
        }
        
        public string SendReportOptions_OnlyWhenErrorInBackup
        {
            get
            {
                return _resourceManager.GetString("SendReportOptions_OnlyWhenErrorInBackup");
            }
        }
        
        public string partialsave_warning
        {
            get
            {
                return _resourceManager.GetString("partialsave_warning");
            }
        }
        
        public string report_warning_detail
        {
            get
            {
                return _resourceManager.GetString("report_warning_detail");
            }
        }
        
        public string report_result_backup_manual_stop
        {
            get
            {
                return _resourceManager.GetString("report_result_backup_manual_stop");
            }
        }
        
        public string report_result_restore_manual_stop
        {
            get
            {
                return _resourceManager.GetString("report_result_restore_manual_stop");
            }
        }
        
        public string report_result_connection_lost_error
        {
            get
            {
                return _resourceManager.GetString("report_result_connection_lost_error");
            }
        }
        
        public string report_result_authentication_failed
        {
            get
            {
                return _resourceManager.GetString("report_result_authentication_failed");
            }
        }
        
        public string report_result_backup_failed_unknown_reason
        {
            get
            {
                return _resourceManager.GetString("report_result_backup_failed_unknown_reason");
            }
        }
        
        public string report_result_restore_failed_unknown_reason
        {
            get
            {
                return _resourceManager.GetString("report_result_restore_failed_unknown_reason");
            }
        }
        
        public string report_result_user_manual_stop
        {
            get
            {
                return _resourceManager.GetString("report_result_user_manual_stop");
            }
        }
        
        public string report_result_connection_lost
        {
            get
            {
                return _resourceManager.GetString("report_result_connection_lost");
            }
        }
        
        public string report_result_account_suspended
        {
            get
            {
                return _resourceManager.GetString("report_result_account_suspended");
            }
        }
        
        public string report_result_computer_on_battery
        {
            get
            {
                return _resourceManager.GetString("report_result_computer_on_battery");
            }
        }
        
        public string report_result_invalid_schedule
        {
            get
            {
                return _resourceManager.GetString("report_result_invalid_schedule");
            }
        }
        
        public string report_result_ransomware_warning
        {
            get
            {
                return _resourceManager.GetString("report_result_ransomware_warning");
            }
        }
        
        public string report_result_unauthorized_computer
        {
            get
            {
                return _resourceManager.GetString("report_result_unauthorized_computer");
            }
        }
        
        public string report_result_empty_selection
        {
            get
            {
                return _resourceManager.GetString("report_result_empty_selection");
            }
        }
        
        public string report_result_cannot_send_database
        {
            get
            {
                return _resourceManager.GetString("report_result_cannot_send_database");
            }
        }
        
        public string backup_complete
        {
            get
            {
                return _resourceManager.GetString("backup_complete");
            }
        }
        
        public string backup_warning
        {
            get
            {
                return _resourceManager.GetString("backup_warning");
            }
        }
        
        public string backup_error
        {
            get
            {
                return _resourceManager.GetString("backup_error");
            }
        }
        
        public string restore_complete
        {
            get
            {
                return _resourceManager.GetString("restore_complete");
            }
        }
        
        public string restore_warning
        {
            get
            {
                return _resourceManager.GetString("restore_warning");
            }
        }
        
        public string restore_error
        {
            get
            {
                return _resourceManager.GetString("restore_error");
            }
        }
        
        public string delete_complete
        {
            get
            {
                return _resourceManager.GetString("delete_complete");
            }
        }
        
        public string delete_error
        {
            get
            {
                return _resourceManager.GetString("delete_error");
            }
        }
        
        public string how_to_fix
        {
            get
            {
                return _resourceManager.GetString("how_to_fix");
            }
        }
        
        public string select_saveset_export_options
        {
            get
            {
                return _resourceManager.GetString("select_saveset_export_options");
            }
        }
        
        public string export_selection_option
        {
            get
            {
                return _resourceManager.GetString("export_selection_option");
            }
        }
        
        public string export_planification_option
        {
            get
            {
                return _resourceManager.GetString("export_planification_option");
            }
        }
        
        public string export_advanced_option
        {
            get
            {
                return _resourceManager.GetString("export_advanced_option");
            }
        }
        
        public string export_saveset_config_title
        {
            get
            {
                return _resourceManager.GetString("export_saveset_config_title");
            }
        }
        
        public string select_saveset_configuration
        {
            get
            {
                return _resourceManager.GetString("select_saveset_configuration");
            }
        }
        
        public string import_existing_saveset
        {
            get
            {
                return _resourceManager.GetString("import_existing_saveset");
            }
        }
        
        public string selection_import_empty
        {
            get
            {
                return _resourceManager.GetString("selection_import_empty");
            }
        }
        
        public string filter_import_error
        {
            get
            {
                return _resourceManager.GetString("filter_import_error");
            }
        }
        
        public string export_saveset_config
        {
            get
            {
                return _resourceManager.GetString("export_saveset_config");
            }
        }
        
        public string export_location_select
        {
            get
            {
                return _resourceManager.GetString("export_location_select");
            }
        }
        
        public string import_location_select
        {
            get
            {
                return _resourceManager.GetString("import_location_select");
            }
        }
        
        public string warning_versions
        {
            get
            {
                return _resourceManager.GetString("warning_versions");
            }
        }
        
        public string warning_retension
        {
            get
            {
                return _resourceManager.GetString("warning_retension");
            }
        }
        
        public string warning_versions_retension
        {
            get
            {
                return _resourceManager.GetString("warning_versions_retension");
            }
        }
        
        public string search_to_big
        {
            get
            {
                return _resourceManager.GetString("search_to_big");
            }
        }
        
        public string options_alert_retention_begin
        {
            get
            {
                return _resourceManager.GetString("options_alert_retention_begin");
            }
        }
        
        public string options_alert_retention_end
        {
            get
            {
                return _resourceManager.GetString("options_alert_retention_end");
            }
        }
        
        public string options_alert_retention_tooltip
        {
            get
            {
                return _resourceManager.GetString("options_alert_retention_tooltip");
            }
        }
        
        public string options_alert_selection_deleted
        {
            get
            {
                return _resourceManager.GetString("options_alert_selection_deleted");
            }
        }
        
        public string options_alert_selection_tooltip
        {
            get
            {
                return _resourceManager.GetString("options_alert_selection_tooltip");
            }
        }
        
        public string options_alert_storage_begin
        {
            get
            {
                return _resourceManager.GetString("options_alert_storage_begin");
            }
        }
        
        public string options_alert_storage_end
        {
            get
            {
                return _resourceManager.GetString("options_alert_storage_end");
            }
        }
        
        public string options_alert_storage_tooltip
        {
            get
            {
                return _resourceManager.GetString("options_alert_storage_tooltip");
            }
        }
        
        public string options_alert_automatic_analyze_begin
        {
            get
            {
                return _resourceManager.GetString("options_alert_automatic_analyze_begin");
            }
        }
        
        public string options_alert_automatic_analyze_end
        {
            get
            {
                return _resourceManager.GetString("options_alert_automatic_analyze_end");
            }
        }
        
        public string options_alert_automatic_analyze_tooltip
        {
            get
            {
                return _resourceManager.GetString("options_alert_automatic_analyze_tooltip");
            }
        }
        
        public string options_alert_corrupted_disk
        {
            get
            {
                return _resourceManager.GetString("options_alert_corrupted_disk");
            }
        }
        
        public string options_alert_corrupted_disk_tooltip
        {
            get
            {
                return _resourceManager.GetString("options_alert_corrupted_disk_tooltip");
            }
        }
        
        public string options_alert_ransomware
        {
            get
            {
                return _resourceManager.GetString("options_alert_ransomware");
            }
        }
        
        public string options_alert_ransomware_tooltip
        {
            get
            {
                return _resourceManager.GetString("options_alert_ransomware_tooltip");
            }
        }
        
        public string warning
        {
            get
            {
                return _resourceManager.GetString("warning");
            }
        }
        
        public string saveSet_autoanalysis
        {
            get
            {
                return _resourceManager.GetString("saveSet_autoanalysis");
            }
        }
        
        public string FileFilterTargetType_File
        {
            get
            {
                return _resourceManager.GetString("FileFilterTargetType_File");
            }
        }
        
        public string FileFilterTargetType_Directory
        {
            get
            {
                return _resourceManager.GetString("FileFilterTargetType_Directory");
            }
        }
        
        public string FileFilterTargetType_Any
        {
            get
            {
                return _resourceManager.GetString("FileFilterTargetType_Any");
            }
        }
        
        public string encryption_policy_error
        {
            get
            {
                return _resourceManager.GetString("encryption_policy_error");
            }
        }
        
        public string report_result_invalid_temp_folder
        {
            get
            {
                return _resourceManager.GetString("report_result_invalid_temp_folder");
            }
        }
        
        public string error_invalid_temp_folder
        {
            get
            {
                return _resourceManager.GetString("error_invalid_temp_folder");
            }
        }
        
        public string dialog_error_invalid_temp_folder
        {
            get
            {
                return _resourceManager.GetString("dialog_error_invalid_temp_folder");
            }
        }
        
        public string report_result_local_folder_not_found
        {
            get
            {
                return _resourceManager.GetString("report_result_local_folder_not_found");
            }
        }
        
        public string exclusion_selections
        {
            get
            {
                return _resourceManager.GetString("exclusion_selections");
            }
        }
        
        public string configuration_restrictedaccess
        {
            get
            {
                return _resourceManager.GetString("configuration_restrictedaccess");
            }
        }
        
        public string configuration_restrictedaccessdescription
        {
            get
            {
                return _resourceManager.GetString("configuration_restrictedaccessdescription");
            }
        }
        
        public string configuration_administrator_email
        {
            get
            {
                return _resourceManager.GetString("configuration_administrator_email");
            }
        }
        
        public string administrator_email
        {
            get
            {
                return _resourceManager.GetString("administrator_email");
            }
        }
        
        public string configuration_activate_restricted_access
        {
            get
            {
                return _resourceManager.GetString("configuration_activate_restricted_access");
            }
        }
        
        public string configuration_desactivate
        {
            get
            {
                return _resourceManager.GetString("configuration_desactivate");
            }
        }
        
        public string configuration_modify_administrator_email
        {
            get
            {
                return _resourceManager.GetString("configuration_modify_administrator_email");
            }
        }
        
        public string configuration_modify_administrator_lost_email
        {
            get
            {
                return _resourceManager.GetString("configuration_modify_administrator_lost_email");
            }
        }
        
        public string configuration_modify_administrator_password
        {
            get
            {
                return _resourceManager.GetString("configuration_modify_administrator_password");
            }
        }
        
        public string restricted_access_activated
        {
            get
            {
                return _resourceManager.GetString("restricted_access_activated");
            }
        }
        
        public string restricted_access_desactivated
        {
            get
            {
                return _resourceManager.GetString("restricted_access_desactivated");
            }
        }
        
        public string msexchange
        {
            get
            {
                return _resourceManager.GetString("msexchange");
            }
        }
        
        public string configuration_modifiedinserver
        {
            get
            {
                return _resourceManager.GetString("configuration_modifiedinserver");
            }
        }
        
        public string error_missingConfig
        {
            get
            {
                return _resourceManager.GetString("error_missingConfig");
            }
        }
        
        public string snapshot_download_title
        {
            get
            {
                return _resourceManager.GetString("snapshot_download_title");
            }
        }
        
        public string snapshot_downloading
        {
            get
            {
                return _resourceManager.GetString("snapshot_downloading");
            }
        }
        
        public string snapshotdownload_doWithError
        {
            get
            {
                return _resourceManager.GetString("snapshotdownload_doWithError");
            }
        }
        
        public string SoftwareVersion_Error
        {
            get
            {
                return _resourceManager.GetString("SoftwareVersion_Error");
            }
        }
        
        public string Error_Title
        {
            get
            {
                return _resourceManager.GetString("Error_Title");
            }
        }
        
        public string storage_location_local
        {
            get
            {
                return _resourceManager.GetString("storage_location_local");
            }
        }
        
        public string files_deleted_tooltip
        {
            get
            {
                return _resourceManager.GetString("files_deleted_tooltip");
            }
        }
        
        public string total_restore_size
        {
            get
            {
                return _resourceManager.GetString("total_restore_size");
            }
        }
        
        public string transfers_progress_size_sent
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_size_sent");
            }
        }
        
        public string transfers_progress_size_received
        {
            get
            {
                return _resourceManager.GetString("transfers_progress_size_received");
            }
        }
        
        public string scanned_files_to_restore
        {
            get
            {
                return _resourceManager.GetString("scanned_files_to_restore");
            }
        }
        
        public string report_result_maintenance_mode
        {
            get
            {
                return _resourceManager.GetString("report_result_maintenance_mode");
            }
        }
        
        public string restoration_disc
        {
            get
            {
                return _resourceManager.GetString("restoration_disc");
            }
        }
        
        public string restoration_drive
        {
            get
            {
                return _resourceManager.GetString("restoration_drive");
            }
        }
        
        public string restoration_drive_Tooltip
        {
            get
            {
                return _resourceManager.GetString("restoration_drive_Tooltip");
            }
        }
        
        public string end_offline_restoration_Message
        {
            get
            {
                return _resourceManager.GetString("end_offline_restoration_Message");
            }
        }
        
        public string offline_restoration_error_backup_list
        {
            get
            {
                return _resourceManager.GetString("offline_restoration_error_backup_list");
            }
        }
        
        public string offline_restoration_error_demand_id
        {
            get
            {
                return _resourceManager.GetString("offline_restoration_error_demand_id");
            }
        }
        
        public string offline_restoration_error_Path
        {
            get
            {
                return _resourceManager.GetString("offline_restoration_error_Path");
            }
        }
        
        public string change_backup_location
        {
            get
            {
                return _resourceManager.GetString("change_backup_location");
            }
        }
        
        public string change_backup_location_error1
        {
            get
            {
                return _resourceManager.GetString("change_backup_location_error1");
            }
        }
        
        public string change_backup_location_error2
        {
            get
            {
                return _resourceManager.GetString("change_backup_location_error2");
            }
        }
        
        public string change_backup_location_error3
        {
            get
            {
                return _resourceManager.GetString("change_backup_location_error3");
            }
        }
        
        public string change_backup_location_error4
        {
            get
            {
                return _resourceManager.GetString("change_backup_location_error4");
            }
        }
        
        public string network_desc
        {
            get
            {
                return _resourceManager.GetString("network_desc");
            }
        }
        
        public string network_adapter
        {
            get
            {
                return _resourceManager.GetString("network_adapter");
            }
        }
        
        public string network_automatic_ip
        {
            get
            {
                return _resourceManager.GetString("network_automatic_ip");
            }
        }
        
        public string network_manual_ip
        {
            get
            {
                return _resourceManager.GetString("network_manual_ip");
            }
        }
        
        public string network_ip_address
        {
            get
            {
                return _resourceManager.GetString("network_ip_address");
            }
        }
        
        public string network_subnet_mask
        {
            get
            {
                return _resourceManager.GetString("network_subnet_mask");
            }
        }
        
        public string network_default_gateway
        {
            get
            {
                return _resourceManager.GetString("network_default_gateway");
            }
        }
        
        public string network_automatic_dns
        {
            get
            {
                return _resourceManager.GetString("network_automatic_dns");
            }
        }
        
        public string network_manual_dns
        {
            get
            {
                return _resourceManager.GetString("network_manual_dns");
            }
        }
        
        public string network_prefered_dns
        {
            get
            {
                return _resourceManager.GetString("network_prefered_dns");
            }
        }
        
        public string network_alternate_dns
        {
            get
            {
                return _resourceManager.GetString("network_alternate_dns");
            }
        }
        
        public string passphrase_title
        {
            get
            {
                return _resourceManager.GetString("passphrase_title");
            }
        }
        
        public string account_authentification
        {
            get
            {
                return _resourceManager.GetString("account_authentification");
            }
        }
        
        public string data_selection
        {
            get
            {
                return _resourceManager.GetString("data_selection");
            }
        }
        
        public string restore_in_progress
        {
            get
            {
                return _resourceManager.GetString("restore_in_progress");
            }
        }
        
        public string destination_disk
        {
            get
            {
                return _resourceManager.GetString("destination_disk");
            }
        }
        
        public string network_settings
        {
            get
            {
                return _resourceManager.GetString("network_settings");
            }
        }
        
        public string restart_computer
        {
            get
            {
                return _resourceManager.GetString("restart_computer");
            }
        }
        
        public string wizard_diskstobesaved
        {
            get
            {
                return _resourceManager.GetString("wizard_diskstobesaved");
            }
        }
        
        public string menuitem_createnewsbmraveset
        {
            get
            {
                return _resourceManager.GetString("menuitem_createnewsbmraveset");
            }
        }
        
        public string freespaceondisk
        {
            get
            {
                return _resourceManager.GetString("freespaceondisk");
            }
        }
        
        public string scan_volumes
        {
            get
            {
                return _resourceManager.GetString("scan_volumes");
            }
        }
        
        public string volumes_tosave
        {
            get
            {
                return _resourceManager.GetString("volumes_tosave");
            }
        }
        
        public string volumes_deleted
        {
            get
            {
                return _resourceManager.GetString("volumes_deleted");
            }
        }
        
        public string saved_volumes
        {
            get
            {
                return _resourceManager.GetString("saved_volumes");
            }
        }
        
        public string unsaved_volumes
        {
            get
            {
                return _resourceManager.GetString("unsaved_volumes");
            }
        }
        
        public string volumes_torestore
        {
            get
            {
                return _resourceManager.GetString("volumes_torestore");
            }
        }
        
        public string volumes_restored
        {
            get
            {
                return _resourceManager.GetString("volumes_restored");
            }
        }
        
        public string volumes_notrestored
        {
            get
            {
                return _resourceManager.GetString("volumes_notrestored");
            }
        }
        
        public string error_disk_size
        {
            get
            {
                return _resourceManager.GetString("error_disk_size");
            }
        }
        
        public string error_no_disk_selected
        {
            get
            {
                return _resourceManager.GetString("error_no_disk_selected");
            }
        }
        
        public string error_no_driver_found
        {
            get
            {
                return _resourceManager.GetString("error_no_driver_found");
            }
        }
        
        public string warn_erase_disk_1
        {
            get
            {
                return _resourceManager.GetString("warn_erase_disk_1");
            }
        }
        
        public string warn_erase_disk_2
        {
            get
            {
                return _resourceManager.GetString("warn_erase_disk_2");
            }
        }
        
        public string messageBox_confirm
        {
            get
            {
                return _resourceManager.GetString("messageBox_confirm");
            }
        }
        
        public string device
        {
            get
            {
                return _resourceManager.GetString("device");
            }
        }
        
        public string driver_status
        {
            get
            {
                return _resourceManager.GetString("driver_status");
            }
        }
        
        public string preparation_trame
        {
            get
            {
                return _resourceManager.GetString("preparation_trame");
            }
        }
        
        public string sending_trame
        {
            get
            {
                return _resourceManager.GetString("sending_trame");
            }
        }
        
        public string downloading_trame
        {
            get
            {
                return _resourceManager.GetString("downloading_trame");
            }
        }
        
        public string scanFileToTransfert
        {
            get
            {
                return _resourceManager.GetString("scanFileToTransfert");
            }
        }
        
        public string backup_finalisation
        {
            get
            {
                return _resourceManager.GetString("backup_finalisation");
            }
        }
        
        public string restore_finalisation
        {
            get
            {
                return _resourceManager.GetString("restore_finalisation");
            }
        }
        
        public string Initialize_Backup
        {
            get
            {
                return _resourceManager.GetString("Initialize_Backup");
            }
        }
        
        public string Initialize_Restore
        {
            get
            {
                return _resourceManager.GetString("Initialize_Restore");
            }
        }
        
        public string login_workspace
        {
            get
            {
                return _resourceManager.GetString("login_workspace");
            }
        }
        
        public string confirm_remote_access
        {
            get
            {
                return _resourceManager.GetString("confirm_remote_access");
            }
        }
        
        public string login_forgottenPassword
        {
            get
            {
                return _resourceManager.GetString("login_forgottenPassword");
            }
        }
        
        public string report_result_restore_user_manual_stop
        {
            get
            {
                return _resourceManager.GetString("report_result_restore_user_manual_stop");
            }
        }
        
        public string reboot_computer
        {
            get
            {
                return _resourceManager.GetString("reboot_computer");
            }
        }
        
        public string disk_editor
        {
            get
            {
                return _resourceManager.GetString("disk_editor");
            }
        }
        
        public string disk_editor_disclaimer
        {
            get
            {
                return _resourceManager.GetString("disk_editor_disclaimer");
            }
        }
        
        public string backuptest_Mtu
        {
            get
            {
                return _resourceManager.GetString("backuptest_Mtu");
            }
        }
        
        public string backuptest_Mtu_desc
        {
            get
            {
                return _resourceManager.GetString("backuptest_Mtu_desc");
            }
        }
        
        public string backup_test_Success_Warning
        {
            get
            {
                return _resourceManager.GetString("backup_test_Success_Warning");
            }
        }
        
        public string backup_test_Success_Fail
        {
            get
            {
                return _resourceManager.GetString("backup_test_Success_Fail");
            }
        }
        
        public string report_result_network_limitation
        {
            get
            {
                return _resourceManager.GetString("report_result_network_limitation");
            }
        }
        
        public string gpt_partition_recovery
        {
            get
            {
                return _resourceManager.GetString("gpt_partition_recovery");
            }
        }
        
        public string gpt_partition_reserved
        {
            get
            {
                return _resourceManager.GetString("gpt_partition_reserved");
            }
        }
        
        public string gpt_partition_system
        {
            get
            {
                return _resourceManager.GetString("gpt_partition_system");
            }
        }
        
        public string repair
        {
            get
            {
                return _resourceManager.GetString("repair");
            }
        }
        
        public string select_os
        {
            get
            {
                return _resourceManager.GetString("select_os");
            }
        }
        
        public string repair_title_restore
        {
            get
            {
                return _resourceManager.GetString("repair_title_restore");
            }
        }
        
        public string lastBackup
        {
            get
            {
                return _resourceManager.GetString("lastBackup");
            }
        }
        
        public string nextBackup
        {
            get
            {
                return _resourceManager.GetString("nextBackup");
            }
        }
        
        public string error_incompatible_firmware
        {
            get
            {
                return _resourceManager.GetString("error_incompatible_firmware");
            }
        }
        
        public string restore_invalid_local_path
        {
            get
            {
                return _resourceManager.GetString("restore_invalid_local_path");
            }
        }
        
        public string keyboard_language
        {
            get
            {
                return _resourceManager.GetString("keyboard_language");
            }
        }
        
        public string operating_system_language
        {
            get
            {
                return _resourceManager.GetString("operating_system_language");
            }
        }
        
        public string WarningOffline_BackupQuestion
        {
            get
            {
                return _resourceManager.GetString("WarningOffline_BackupQuestion");
            }
        }
        
        public string usedStorage
        {
            get
            {
                return _resourceManager.GetString("usedStorage");
            }
        }
        
        public string BtnSelectionModifyTxt
        {
            get
            {
                return _resourceManager.GetString("BtnSelectionModifyTxt");
            }
        }
        
        public string BtnConfigureOptionsTxt
        {
            get
            {
                return _resourceManager.GetString("BtnConfigureOptionsTxt");
            }
        }
        
        public string BtnPlanificationModifyTxt
        {
            get
            {
                return _resourceManager.GetString("BtnPlanificationModifyTxt");
            }
        }
        
        public string Dashboard_EmptySelectionTxt
        {
            get
            {
                return _resourceManager.GetString("Dashboard_EmptySelectionTxt");
            }
        }
        
        public string Dashboard_SaveFilesTxt
        {
            get
            {
                return _resourceManager.GetString("Dashboard_SaveFilesTxt");
            }
        }
        
        public string Dashboard_BtnSaveTxt
        {
            get
            {
                return _resourceManager.GetString("Dashboard_BtnSaveTxt");
            }
        }
        
        public string account_msgReAssociateComputer
        {
            get
            {
                return _resourceManager.GetString("account_msgReAssociateComputer");
            }
        }
        
        public string saveSet_name
        {
            get
            {
                return _resourceManager.GetString("saveSet_name");
            }
        }
        
        public string reinstall_restore_data
        {
            get
            {
                return _resourceManager.GetString("reinstall_restore_data");
            }
        }
        
        public string msg_deleteComputer_reconfirm
        {
            get
            {
                return _resourceManager.GetString("msg_deleteComputer_reconfirm");
            }
        }
        
        public string licence_rebuy
        {
            get
            {
                return _resourceManager.GetString("licence_rebuy");
            }
        }
        
        public string group_application
        {
            get
            {
                return _resourceManager.GetString("group_application");
            }
        }
        
        public string group_quick_access
        {
            get
            {
                return _resourceManager.GetString("group_quick_access");
            }
        }
        
        public string group_application_navigator
        {
            get
            {
                return _resourceManager.GetString("group_application_navigator");
            }
        }
        
        public string group_application_email
        {
            get
            {
                return _resourceManager.GetString("group_application_email");
            }
        }
        
        public string group_application_server
        {
            get
            {
                return _resourceManager.GetString("group_application_server");
            }
        }
        
        public string enter_new_network_location
        {
            get
            {
                return _resourceManager.GetString("enter_new_network_location");
            }
        }
        
        public string network_location
        {
            get
            {
                return _resourceManager.GetString("network_location");
            }
        }
        
        public string check_network_location
        {
            get
            {
                return _resourceManager.GetString("check_network_location");
            }
        }
        
        public string explorer_exclusion_options
        {
            get
            {
                return _resourceManager.GetString("explorer_exclusion_options");
            }
        }
        
        public string explorer_filter_options
        {
            get
            {
                return _resourceManager.GetString("explorer_filter_options");
            }
        }
        
        public string selection_selectionOptions_description
        {
            get
            {
                return _resourceManager.GetString("selection_selectionOptions_description");
            }
        }
        
        public string schedule_day
        {
            get
            {
                return _resourceManager.GetString("schedule_day");
            }
        }
        
        public string schedule_day_of_week
        {
            get
            {
                return _resourceManager.GetString("schedule_day_of_week");
            }
        }
        
        public string schedule_first
        {
            get
            {
                return _resourceManager.GetString("schedule_first");
            }
        }
        
        public string schedule_second
        {
            get
            {
                return _resourceManager.GetString("schedule_second");
            }
        }
        
        public string schedule_third
        {
            get
            {
                return _resourceManager.GetString("schedule_third");
            }
        }
        
        public string schedule_fourth
        {
            get
            {
                return _resourceManager.GetString("schedule_fourth");
            }
        }
        
        public string schedule_last
        {
            get
            {
                return _resourceManager.GetString("schedule_last");
            }
        }
        
        public string schedule_month_summary_dayofweek
        {
            get
            {
                return _resourceManager.GetString("schedule_month_summary_dayofweek");
            }
        }
        
        public string ConfigExportTitle
        {
            get
            {
                return _resourceManager.GetString("ConfigExportTitle");
            }
        }
        
        public string ConfigExportSubtitle
        {
            get
            {
                return _resourceManager.GetString("ConfigExportSubtitle");
            }
        }
        
        public string ConfigExportSaveSets
        {
            get
            {
                return _resourceManager.GetString("ConfigExportSaveSets");
            }
        }
        
        public string ConfigExportGeneralConfig
        {
            get
            {
                return _resourceManager.GetString("ConfigExportGeneralConfig");
            }
        }
        
        public string ConfigExportToolTip
        {
            get
            {
                return _resourceManager.GetString("ConfigExportToolTip");
            }
        }
        
        public string ConfigExportToolTip2
        {
            get
            {
                return _resourceManager.GetString("ConfigExportToolTip2");
            }
        }
        
        public string ConfigImportToolTip
        {
            get
            {
                return _resourceManager.GetString("ConfigImportToolTip");
            }
        }
        
        public string ConfigImportSubtitle
        {
            get
            {
                return _resourceManager.GetString("ConfigImportSubtitle");
            }
        }
        
        public string Continued_planification_text
        {
            get
            {
                return _resourceManager.GetString("Continued_planification_text");
            }
        }
        
        public string Continued_planification_Hour
        {
            get
            {
                return _resourceManager.GetString("Continued_planification_Hour");
            }
        }
        
        public string Continued_planification_Minute
        {
            get
            {
                return _resourceManager.GetString("Continued_planification_Minute");
            }
        }
        
        public string schedule_continuously
        {
            get
            {
                return _resourceManager.GetString("schedule_continuously");
            }
        }
        
        public string Disconnected_storage_location
        {
            get
            {
                return _resourceManager.GetString("Disconnected_storage_location");
            }
        }
        
        public string Folder_not_found
        {
            get
            {
                return _resourceManager.GetString("Folder_not_found");
            }
        }
        
        public string menuitem_disconnectedoptions
        {
            get
            {
                return _resourceManager.GetString("menuitem_disconnectedoptions");
            }
        }
        
        public string disconnectedoptions_auto_sync
        {
            get
            {
                return _resourceManager.GetString("disconnectedoptions_auto_sync");
            }
        }
        
        public string disconnectedoptions_storage_path
        {
            get
            {
                return _resourceManager.GetString("disconnectedoptions_storage_path");
            }
        }
        
        public string disconnectedoptions_storage_quota
        {
            get
            {
                return _resourceManager.GetString("disconnectedoptions_storage_quota");
            }
        }
        
        public string configuration_disconnectedtitle
        {
            get
            {
                return _resourceManager.GetString("configuration_disconnectedtitle");
            }
        }
        
        public string configuration_disconnectedinfo
        {
            get
            {
                return _resourceManager.GetString("configuration_disconnectedinfo");
            }
        }
        
        public string local_folder_not_writable
        {
            get
            {
                return _resourceManager.GetString("local_folder_not_writable");
            }
        }
        
        public string disconnected_configuration_title
        {
            get
            {
                return _resourceManager.GetString("disconnected_configuration_title");
            }
        }
        
        public string OptionMenuItem_DisconnectedMode
        {
            get
            {
                return _resourceManager.GetString("OptionMenuItem_DisconnectedMode");
            }
        }
        
        public string DisconnectedOption_Description
        {
            get
            {
                return _resourceManager.GetString("DisconnectedOption_Description");
            }
        }
        
        public string DisconnectedOption_activation
        {
            get
            {
                return _resourceManager.GetString("DisconnectedOption_activation");
            }
        }
        
        public string msg_disconnectedaveset_confirm_title
        {
            get
            {
                return _resourceManager.GetString("msg_disconnectedaveset_confirm_title");
            }
        }
        
        public string msg_disconnectedaveset_confirm1
        {
            get
            {
                return _resourceManager.GetString("msg_disconnectedaveset_confirm1");
            }
        }
        
        public string msg_disconnectedaveset_confirm2
        {
            get
            {
                return _resourceManager.GetString("msg_disconnectedaveset_confirm2");
            }
        }
        
        public string msg_chagnge_disconnectedaveset_confirm1
        {
            get
            {
                return _resourceManager.GetString("msg_chagnge_disconnectedaveset_confirm1");
            }
        }
        
        public string disconnected_disclaimer
        {
            get
            {
                return _resourceManager.GetString("disconnected_disclaimer");
            }
        }
        
        public string disconnected_disclaimer_tooltip
        {
            get
            {
                return _resourceManager.GetString("disconnected_disclaimer_tooltip");
            }
        }
        
        public string Suspended_SaveSet_Exception_msg
        {
            get
            {
                return _resourceManager.GetString("Suspended_SaveSet_Exception_msg");
            }
        }
        
        public string STATUSREPORT_48
        {
            get
            {
                return _resourceManager.GetString("STATUSREPORT_48");
            }
        }
        
        public string report_offline_backup_active
        {
            get
            {
                return _resourceManager.GetString("report_offline_backup_active");
            }
        }
        
        public string report_offline_backup_inactive
        {
            get
            {
                return _resourceManager.GetString("report_offline_backup_inactive");
            }
        }
        
        public string Sync_title_format
        {
            get
            {
                return _resourceManager.GetString("Sync_title_format");
            }
        }
        
        public string dashboard_stopSync
        {
            get
            {
                return _resourceManager.GetString("dashboard_stopSync");
            }
        }
        
        public string saveSet_Sync
        {
            get
            {
                return _resourceManager.GetString("saveSet_Sync");
            }
        }
        
        public string Initialize_Sync
        {
            get
            {
                return _resourceManager.GetString("Initialize_Sync");
            }
        }
        
        public string sync_finalisation
        {
            get
            {
                return _resourceManager.GetString("sync_finalisation");
            }
        }
        
        public string saveSet_syncCancel
        {
            get
            {
                return _resourceManager.GetString("saveSet_syncCancel");
            }
        }
        
        public string syncStatus_Synchronized
        {
            get
            {
                return _resourceManager.GetString("syncStatus_Synchronized");
            }
        }
        
        public string syncStatus_NotSynchronized
        {
            get
            {
                return _resourceManager.GetString("syncStatus_NotSynchronized");
            }
        }
        
        public string syncStatus_Error
        {
            get
            {
                return _resourceManager.GetString("syncStatus_Error");
            }
        }
        
        public string synchro_complete
        {
            get
            {
                return _resourceManager.GetString("synchro_complete");
            }
        }
        
        public string synchro_error
        {
            get
            {
                return _resourceManager.GetString("synchro_error");
            }
        }
        
        public string transfere_continuesync
        {
            get
            {
                return _resourceManager.GetString("transfere_continuesync");
            }
        }
        
        public string confirm_abort_sync
        {
            get
            {
                return _resourceManager.GetString("confirm_abort_sync");
            }
        }
        
        public string synchronisation_reports
        {
            get
            {
                return _resourceManager.GetString("synchronisation_reports");
            }
        }
        
        public string BtnLastReport_ToolTip_NoBackup
        {
            get
            {
                return _resourceManager.GetString("BtnLastReport_ToolTip_NoBackup");
            }
        }
        
        public string group_application_custom
        {
            get
            {
                return _resourceManager.GetString("group_application_custom");
            }
        }
        
        public string AutoConfigureImport
        {
            get
            {
                return _resourceManager.GetString("AutoConfigureImport");
            }
        }
        
        public string disconnectedaveset_invalid_folder_location
        {
            get
            {
                return _resourceManager.GetString("disconnectedaveset_invalid_folder_location");
            }
        }
        
        public string configuration_customApptitle
        {
            get
            {
                return _resourceManager.GetString("configuration_customApptitle");
            }
        }
        
        public string configuration_customAppinfo
        {
            get
            {
                return _resourceManager.GetString("configuration_customAppinfo");
            }
        }
        
        public string menuitem_customappoptions
        {
            get
            {
                return _resourceManager.GetString("menuitem_customappoptions");
            }
        }
        
        public string test_custom_app_warning
        {
            get
            {
                return _resourceManager.GetString("test_custom_app_warning");
            }
        }
        
        public string test_custom_app_folder_not_found
        {
            get
            {
                return _resourceManager.GetString("test_custom_app_folder_not_found");
            }
        }
        
        public string configuration_customAppText
        {
            get
            {
                return _resourceManager.GetString("configuration_customAppText");
            }
        }
        
        public string list_customAppName_description
        {
            get
            {
                return _resourceManager.GetString("list_customAppName_description");
            }
        }
        
        public string list_customAppType_description
        {
            get
            {
                return _resourceManager.GetString("list_customAppType_description");
            }
        }
        
        public string customAppType_description
        {
            get
            {
                return _resourceManager.GetString("customAppType_description");
            }
        }
        
        public string CustomApplicationType_RemoteSqlServer
        {
            get
            {
                return _resourceManager.GetString("CustomApplicationType_RemoteSqlServer");
            }
        }
        
        public string CustomApplicationType_VMwareHypervisor
        {
            get
            {
                return _resourceManager.GetString("CustomApplicationType_VMwareHypervisor");
            }
        }
        
        public string customApp_description
        {
            get
            {
                return _resourceManager.GetString("customApp_description");
            }
        }
        
        public string customAppWindowsAuthentication_description
        {
            get
            {
                return _resourceManager.GetString("customAppWindowsAuthentication_description");
            }
        }
        
        public string customApp_test_connection
        {
            get
            {
                return _resourceManager.GetString("customApp_test_connection");
            }
        }
        
        public string customAppWindowsAuthentication_warning
        {
            get
            {
                return _resourceManager.GetString("customAppWindowsAuthentication_warning");
            }
        }
        
        public string customAppDelete_warning
        {
            get
            {
                return _resourceManager.GetString("customAppDelete_warning");
            }
        }
        
        public string customAppDelete_error
        {
            get
            {
                return _resourceManager.GetString("customAppDelete_error");
            }
        }
        
        public string schedule_task_retention
        {
            get
            {
                return _resourceManager.GetString("schedule_task_retention");
            }
        }
        
        public string schedule_Manually
        {
            get
            {
                return _resourceManager.GetString("schedule_Manually");
            }
        }
        
        public string schedule_task_execute_immediately
        {
            get
            {
                return _resourceManager.GetString("schedule_task_execute_immediately");
            }
        }
        
        public string schedule_task_status_active
        {
            get
            {
                return _resourceManager.GetString("schedule_task_status_active");
            }
        }
        
        public string schedule_task_status_suspended
        {
            get
            {
                return _resourceManager.GetString("schedule_task_status_suspended");
            }
        }
        
        public string customAppName_description
        {
            get
            {
                return _resourceManager.GetString("customAppName_description");
            }
        }
        
        public string customAppDatabaseName_description
        {
            get
            {
                return _resourceManager.GetString("customAppDatabaseName_description");
            }
        }
        
        public string customAppInstanceName_description
        {
            get
            {
                return _resourceManager.GetString("customAppInstanceName_description");
            }
        }
        
        public string customAppPort_description
        {
            get
            {
                return _resourceManager.GetString("customAppPort_description");
            }
        }
        
        public string customAppLogin_description
        {
            get
            {
                return _resourceManager.GetString("customAppLogin_description");
            }
        }
        
        public string customAppPassword_description
        {
            get
            {
                return _resourceManager.GetString("customAppPassword_description");
            }
        }
        
        public string customAppLocalDumpPath_description
        {
            get
            {
                return _resourceManager.GetString("customAppLocalDumpPath_description");
            }
        }
        
        public string customAppRemoteDumpPath_description
        {
            get
            {
                return _resourceManager.GetString("customAppRemoteDumpPath_description");
            }
        }
        
        public string customAppName
        {
            get
            {
                return _resourceManager.GetString("customAppName");
            }
        }
        
        public string customAppDatabaseName
        {
            get
            {
                return _resourceManager.GetString("customAppDatabaseName");
            }
        }
        
        public string customAppInstanceName
        {
            get
            {
                return _resourceManager.GetString("customAppInstanceName");
            }
        }
        
        public string customAppPort
        {
            get
            {
                return _resourceManager.GetString("customAppPort");
            }
        }
        
        public string customAppLogin
        {
            get
            {
                return _resourceManager.GetString("customAppLogin");
            }
        }
        
        public string customAppPassword
        {
            get
            {
                return _resourceManager.GetString("customAppPassword");
            }
        }
        
        public string customAppLocalDumpPath
        {
            get
            {
                return _resourceManager.GetString("customAppLocalDumpPath");
            }
        }
        
        public string customAppRemoteDumpPath
        {
            get
            {
                return _resourceManager.GetString("customAppRemoteDumpPath");
            }
        }
        
        public string vmWareAppNFCPort
        {
            get
            {
                return _resourceManager.GetString("vmWareAppNFCPort");
            }
        }
        
        public string vmWareAppIpAddressName
        {
            get
            {
                return _resourceManager.GetString("vmWareAppIpAddressName");
            }
        }
        
        public string vmWareAppHypervisorIpAddressName
        {
            get
            {
                return _resourceManager.GetString("vmWareAppHypervisorIpAddressName");
            }
        }
        
        public string vmWareAppHypervisorLogin
        {
            get
            {
                return _resourceManager.GetString("vmWareAppHypervisorLogin");
            }
        }
        
        public string vmWareAppHypervisorPassword
        {
            get
            {
                return _resourceManager.GetString("vmWareAppHypervisorPassword");
            }
        }
        
        public string custom_app_warning
        {
            get
            {
                return _resourceManager.GetString("custom_app_warning");
            }
        }
        
        public string planification_task_delete_confirm
        {
            get
            {
                return _resourceManager.GetString("planification_task_delete_confirm");
            }
        }
        
        public string planification_task_delete_confirm2
        {
            get
            {
                return _resourceManager.GetString("planification_task_delete_confirm2");
            }
        }
        
        public string BackupLocalDrivePathNotFoundException_msg
        {
            get
            {
                return _resourceManager.GetString("BackupLocalDrivePathNotFoundException_msg");
            }
        }
        
        public string snapshot_time
        {
            get
            {
                return _resourceManager.GetString("snapshot_time");
            }
        }
        
        public string file_number
        {
            get
            {
                return _resourceManager.GetString("file_number");
            }
        }
        
        public string snapshot_header
        {
            get
            {
                return _resourceManager.GetString("snapshot_header");
            }
        }
        
        public string planification_disable
        {
            get
            {
                return _resourceManager.GetString("planification_disable");
            }
        }
        
        public string planification_task_disable_confirm
        {
            get
            {
                return _resourceManager.GetString("planification_task_disable_confirm");
            }
        }
        
        public string msg_deletesnapshot_confirm
        {
            get
            {
                return _resourceManager.GetString("msg_deletesnapshot_confirm");
            }
        }
        
        public string msg_deletesnapshot_reconfirm
        {
            get
            {
                return _resourceManager.GetString("msg_deletesnapshot_reconfirm");
            }
        }
        
        public string msg_deletesnapshot_title
        {
            get
            {
                return _resourceManager.GetString("msg_deletesnapshot_title");
            }
        }
        
        public string msg_deletesnapshot_Error
        {
            get
            {
                return _resourceManager.GetString("msg_deletesnapshot_Error");
            }
        }
        
        public string SnapshotList_DialogTitle
        {
            get
            {
                return _resourceManager.GetString("SnapshotList_DialogTitle");
            }
        }
        
        public string custom_app_already_exist
        {
            get
            {
                return _resourceManager.GetString("custom_app_already_exist");
            }
        }
        
        public string custom_app_sql_connection_failed
        {
            get
            {
                return _resourceManager.GetString("custom_app_sql_connection_failed");
            }
        }
        
        public string customAppSqlServerAuthentication_description
        {
            get
            {
                return _resourceManager.GetString("customAppSqlServerAuthentication_description");
            }
        }
        
        public string customApp_profiles
        {
            get
            {
                return _resourceManager.GetString("customApp_profiles");
            }
        }
        
        public string main_menu_Advanced
        {
            get
            {
                return _resourceManager.GetString("main_menu_Advanced");
            }
        }
        
        public string SystematicExt_extensionexists
        {
            get
            {
                return _resourceManager.GetString("SystematicExt_extensionexists");
            }
        }
        
        public string menuitem_SystematicExtensions
        {
            get
            {
                return _resourceManager.GetString("menuitem_SystematicExtensions");
            }
        }
        
        public string configuration_SystematicExtensionstitle
        {
            get
            {
                return _resourceManager.GetString("configuration_SystematicExtensionstitle");
            }
        }
        
        public string configuration_SystematicExtensionsinfo
        {
            get
            {
                return _resourceManager.GetString("configuration_SystematicExtensionsinfo");
            }
        }
        
        public string configuration_SystematicExtensionsText
        {
            get
            {
                return _resourceManager.GetString("configuration_SystematicExtensionsText");
            }
        }
        
        public string configuration_SystematicExtensionsToolTip
        {
            get
            {
                return _resourceManager.GetString("configuration_SystematicExtensionsToolTip");
            }
        }
        
        public string configuration_SystematicExtensionsWarning
        {
            get
            {
                return _resourceManager.GetString("configuration_SystematicExtensionsWarning");
            }
        }
        
        public string bmr_granular_disclaimer
        {
            get
            {
                return _resourceManager.GetString("bmr_granular_disclaimer");
            }
        }
        
        public string restore_rule_disclaimer
        {
            get
            {
                return _resourceManager.GetString("restore_rule_disclaimer");
            }
        }
        
        public string planification_task_snapshotMax_warning
        {
            get
            {
                return _resourceManager.GetString("planification_task_snapshotMax_warning");
            }
        }
        
        public string invalid_folder_custom_app_warning
        {
            get
            {
                return _resourceManager.GetString("invalid_folder_custom_app_warning");
            }
        }
        
        public string deleteSnapshot_complete
        {
            get
            {
                return _resourceManager.GetString("deleteSnapshot_complete");
            }
        }
        
        public string deleteSnapshot_uncomplete
        {
            get
            {
                return _resourceManager.GetString("deleteSnapshot_uncomplete");
            }
        }
        
        public string saveSet_synchroFinish
        {
            get
            {
                return _resourceManager.GetString("saveSet_synchroFinish");
            }
        }
        
        public string wait_disclaimer
        {
            get
            {
                return _resourceManager.GetString("wait_disclaimer");
            }
        }
        
        public string restore_overwrite_warning
        {
            get
            {
                return _resourceManager.GetString("restore_overwrite_warning");
            }
        }
        
        public string planification_task_oldsnapshotMax_warning
        {
            get
            {
                return _resourceManager.GetString("planification_task_oldsnapshotMax_warning");
            }
        }
        
        public string granular_select
        {
            get
            {
                return _resourceManager.GetString("granular_select");
            }
        }
        
        public string unsuspported_file_system
        {
            get
            {
                return _resourceManager.GetString("unsuspported_file_system");
            }
        }
        
        public string local_backup_location
        {
            get
            {
                return _resourceManager.GetString("local_backup_location");
            }
        }
        
        public string backup_location_select
        {
            get
            {
                return _resourceManager.GetString("backup_location_select");
            }
        }
        
        public string popup_restrictedaccess_description
        {
            get
            {
                return _resourceManager.GetString("popup_restrictedaccess_description");
            }
        }
        
        public string popup_restrictedaccess_dontdisplaymessage
        {
            get
            {
                return _resourceManager.GetString("popup_restrictedaccess_dontdisplaymessage");
            }
        }
        
        public string transfers_title
        {
            get
            {
                return _resourceManager.GetString("transfers_title");
            }
        }
        
        public string transfers_duration
        {
            get
            {
                return _resourceManager.GetString("transfers_duration");
            }
        }
        
        public string report_saved
        {
            get
            {
                return _resourceManager.GetString("report_saved");
            }
        }
        
        public string report_removed
        {
            get
            {
                return _resourceManager.GetString("report_removed");
            }
        }
        
        public string report_error
        {
            get
            {
                return _resourceManager.GetString("report_error");
            }
        }
        
        public string report_warning
        {
            get
            {
                return _resourceManager.GetString("report_warning");
            }
        }
        
        public string report_restored
        {
            get
            {
                return _resourceManager.GetString("report_restored");
            }
        }
        
        public string Manual_Operation
        {
            get
            {
                return _resourceManager.GetString("Manual_Operation");
            }
        }
        
        public string Scheduled_Operation
        {
            get
            {
                return _resourceManager.GetString("Scheduled_Operation");
            }
        }
        
        public string report_volumes
        {
            get
            {
                return _resourceManager.GetString("report_volumes");
            }
        }
        
        public string start_backup
        {
            get
            {
                return _resourceManager.GetString("start_backup");
            }
        }
        
        public string consult_report
        {
            get
            {
                return _resourceManager.GetString("consult_report");
            }
        }
        
        public string more_details
        {
            get
            {
                return _resourceManager.GetString("more_details");
            }
        }
        
        public string ApplicationEventType_ConsoleActionRunBackup
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_ConsoleActionRunBackup");
            }
        }
        
        public string ApplicationEventType_ConsoleActionCreateSaveset
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_ConsoleActionCreateSaveset");
            }
        }
        
        public string ApplicationEventType_ConsoleActionConfig
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_ConsoleActionConfig");
            }
        }
        
        public string ApplicationEventType_ConsoleActionEnableRestrictedAccess
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_ConsoleActionEnableRestrictedAccess");
            }
        }
        
        public string ApplicationEventType_ConsoleActionDisableRestrictedAccess
        {
            get
            {
                return _resourceManager.GetString("ApplicationEventType_ConsoleActionDisableRestrictedAccess");
            }
        }
    }
}
