/*
 * Serves the assembly's localized text through one shared object. A private constructor builds a
 * single ResourceManager over the base name GarraLia.Localization.LocalizedStrings in this
 * assembly, and the static Instance property hands that one object to every caller. The indexer
 * and the named properties all read a string from that manager when they are called. Keys known at
 * compile time go through the named properties, each of which passes its own literal to GetString,
 * while keys built at run time go through the indexer. No text is stored in this class, so every
 * read asks ResourceManager again; it resolves the calling thread's current UI culture and falls
 * back toward the neutral resources. A key found in no resource set comes back as null rather than
 * as an exception.
 */
using System.Linq;
using System.Text;

namespace GarraLia.Localization
{
    /// <summary>
    /// Allow access to localized string used throughout the display assembly.
    /// 
    /// We use a singleton because sometimes the localized resources are needed
    /// from a static method. Furthermore this will result in allowing a single
    /// instance of the string to be accessible throughout the assembly possibly
    /// avoiding string object duplication.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Created by the type initializer, which the runtime runs once per application domain, so
        /// all users of Instance share this object and its single ResourceManager with no locking
        /// in this class. The class declares no static constructor, so the runtime may run that
        /// initializer at any moment before the field is first read, not necessarily at the first
        /// access.
        /// </summary>
        static readonly LocalizedStrings _instance = new LocalizedStrings();

        /// <summary>
        /// Assigned only in the constructor and read by every lookup below. Being readonly, it is
        /// never replaced, so a change of language is not done by swapping managers: the same
        /// manager picks the culture afresh on each GetString call.
        /// </summary>
        readonly System.Resources.ResourceManager _resourceManager;

        /// <summary>
        /// Private, so the Instance property is the only way to reach an object of this class;
        /// nothing in the class creates a second one.
        /// </summary>
        private LocalizedStrings()
        {
            // The base name has to equal the namespace-qualified name under which the neutral
            // .resources file is embedded in this assembly. The constructor does not open that
            // resource, so a wrong base name shows up later, as a MissingManifestResourceException
            // from the first GetString call that finds no resources anywhere in the culture chain.
            _resourceManager = new System.Resources.ResourceManager("GarraLia.Localization.LocalizedStrings", typeof(LocalizedStrings).Assembly);
        }

        /// <summary>
        /// Returns the instance of this class.
        /// </summary>
        public static LocalizedStrings Instance
        {
            get
            {
                // Always the object built by the field initializer, so two reads of Instance give
                // the same reference, and code in a static method can use it without creating or
                // passing anything.
                return _instance;
            }
        }

        /// <summary>
        /// Returns the resource manager instance.
        /// </summary>
        public System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Hands out the shared manager itself, for lookups the properties here do not
                // offer, such as GetString with an explicit CultureInfo or GetObject for resources
                // that are not strings. Settings a caller changes on it, such as IgnoreCase, also
                // change how every property and the indexer in this class resolve keys.
                return _resourceManager;
            }
        }

        /// <summary>
        /// Indexer on the name of the resource key.
        /// </summary>
        public string this[string name]
        {
            get
            {
                // Resolves the key for the current UI culture. A null name makes GetString throw
                // ArgumentNullException, and a name that exists in no resource set returns null,
                // so code that formats or displays the result has to handle null. Matching is
                // case-sensitive unless IgnoreCase has been set on the manager, so
                // "saveSet_Restore" and "saveset_restore" are two different lookups here.
                return _resourceManager.GetString(name);
            }
        }

        /// <summary>
        /// Like its neighbours, this property hard-codes its key as a string literal equal to its
        /// own name. The compiler checks the property name at every call site but not the literal,
        /// so if the literal and the resource entry drift apart, the getter returns null rather
        /// than failing.
        /// </summary>
        public string file
        {
            get { return _resourceManager.GetString("file"); }
        }

        /// <summary>
        /// Read again on every access. A change of Thread.CurrentThread.CurrentUICulture shows up
        /// on the next read, but text already copied into a control stays in the old language until
        /// it is read again.
        /// </summary>
        public string folder
        {
            get { return _resourceManager.GetString("folder"); }
        }

        /// <summary>
        /// Keys are case-sensitive by default. This group uses the prefix saveSet_ with a capital
        /// S, while saveset_selection_modify, saveset_location and saveset_priority further down
        /// use a lowercase s, and each entry has to exist in the resources with exactly the casing
        /// written here.
        /// </summary>
        public string saveSet_checkAuth
        {
            get { return _resourceManager.GetString("saveSet_checkAuth"); }
        }

        /// <summary>
        /// The capital R belongs to the key, so a resource entry named saveSet_restore would not be
        /// found by this getter unless IgnoreCase is turned on through the ResourceManager
        /// property.
        /// </summary>
        public string saveSet_Restore
        {
            get { return _resourceManager.GetString("saveSet_Restore"); }
        }

        /// <summary>
        /// Fallback works per key: if a satellite assembly translates saveSet_Restore but not this
        /// key, this getter returns the neutral text while the one above returns the translation,
        /// so one dialog can mix two languages.
        /// </summary>
        public string saveSet_restoreCancel
        {
            get { return _resourceManager.GetString("saveSet_restoreCancel"); }
        }

        public string saveSet_restoreFinish
        {
            get { return _resourceManager.GetString("saveSet_restoreFinish"); }
        }

        public string saveSet_restoreError
        {
            get { return _resourceManager.GetString("saveSet_restoreError"); }
        }

        /// <summary>
        /// saveSet_Backup and main_menu_backup, backup and backup_save further down are separate
        /// entries, even though the names overlap; editing the text of one leaves the others
        /// unchanged.
        /// </summary>
        public string saveSet_Backup
        {
            get { return _resourceManager.GetString("saveSet_Backup"); }
        }

        public string saveSet_saveCancel
        {
            get { return _resourceManager.GetString("saveSet_saveCancel"); }
        }

        public string saveSet_saveError
        {
            get { return _resourceManager.GetString("saveSet_saveError"); }
        }

        public string saveSet_saveFinish
        {
            get { return _resourceManager.GetString("saveSet_saveFinish"); }
        }

        /// <summary>
        /// The value comes back as stored. GetString throws InvalidOperationException if the entry
        /// under this key is not a string, so changing a resource's type breaks every getter that
        /// reads it.
        /// </summary>
        public string saveSet_sendFile
        {
            get { return _resourceManager.GetString("saveSet_sendFile"); }
        }

        /// <summary>
        /// The KO and OK forms are two keys read by two getters; nothing here chooses between them,
        /// so the caller decides which one to read.
        /// </summary>
        public string saveSet_restoreShortReportKO
        {
            get { return _resourceManager.GetString("saveSet_restoreShortReportKO"); }
        }

        public string saveSet_restoreShortReportOK
        {
            get { return _resourceManager.GetString("saveSet_restoreShortReportOK"); }
        }


        /// <summary>
        /// connection_lost, error_connectionLost, wait_connectionLost, connection_lost_event and
        /// report_result_connection_lost are five independent keys; each can carry different text
        /// and a different degree of translation.
        /// </summary>
        public string connection_lost
        {
            get { return _resourceManager.GetString("connection_lost"); }
        }

        /// <summary>
        /// Only the raw resource text is returned. Nothing in this class substitutes arguments, so
        /// any placeholders the localized pattern holds are left for the caller to fill, and a
        /// translation that drops or renumbers a placeholder is not detected here.
        /// </summary>
        public string BFormatPattern
        {
            get { return _resourceManager.GetString("BFormatPattern"); }
        }

        /// <summary>
        /// BFormatPattern, KBFormatPattern, MBFormatPattern and GBFormatPattern are four separate
        /// keys with no shared parameter, so supporting a further pattern needs both a new resource
        /// entry and a new property in this shape.
        /// </summary>
        public string GBFormatPattern
        {
            get { return _resourceManager.GetString("GBFormatPattern"); }
        }

        public string KBFormatPattern
        {
            get { return _resourceManager.GetString("KBFormatPattern"); }
        }

        /// <summary>
        /// Returned unchanged; whether the text is used as a pattern or shown directly is decided
        /// by the caller, since this getter only performs the lookup.
        /// </summary>
        public string longDate_no
        {
            get { return _resourceManager.GetString("longDate_no"); }
        }

        public string MBFormatPattern
        {
            get { return _resourceManager.GetString("MBFormatPattern"); }
        }

        /// <summary>
        /// timeFormat_day, timeFormat_hour and timeFormat_minute sit together here, while
        /// timeFormat_second is declared much further down. Declaration order has no effect on
        /// lookups, because each getter names its own key.
        /// </summary>
        public string timeFormat_day
        {
            get { return _resourceManager.GetString("timeFormat_day"); }
        }

        public string timeFormat_hour
        {
            get { return _resourceManager.GetString("timeFormat_hour"); }
        }

        public string timeFormat_minute
        {
            get { return _resourceManager.GetString("timeFormat_minute"); }
        }

        /// <summary>
        /// The checkUpdate_ keys are read one by one, so a caller that shows one of them for a
        /// given outcome makes a single lookup and gets null if only that entry is absent.
        /// </summary>
        public string checkUpdate_error
        {
            get { return _resourceManager.GetString("checkUpdate_error"); }
        }

        public string checkUpdate_maj
        {
            get { return _resourceManager.GetString("checkUpdate_maj"); }
        }

        public string checkUpdate_majCritical
        {
            get { return _resourceManager.GetString("checkUpdate_majCritical"); }
        }

        public string checkUpdate_no
        {
            get { return _resourceManager.GetString("checkUpdate_no"); }
        }

        /// <summary>
        /// error_connectionLost is written in camel case after the underscore, unlike
        /// connection_lost above; the two are separate keys, so renaming either literal to match
        /// the other changes which text is shown.
        /// </summary>
        public string error_connectionLost
        {
            get { return _resourceManager.GetString("error_connectionLost"); }
        }

        /// <summary>
        /// Begins with a capital T, unlike most keys around it; the literal is used exactly as
        /// written.
        /// </summary>
        public string Time_Template
        {
            get { return _resourceManager.GetString("Time_Template"); }
        }

        /// <summary>
        /// messageBox_no and messageBox_yes are separate from the plain no and yes keys declared
        /// further down; the two pairs are looked up independently and may hold different text.
        /// </summary>
        public string messageBox_no
        {
            get { return _resourceManager.GetString("messageBox_no"); }
        }

        public string messageBox_yes
        {
            get { return _resourceManager.GetString("messageBox_yes"); }
        }

        /// <summary>
        /// error_copy_details and error_view_details, declared later, are separate keys, so each
        /// button or label that uses them reads its own entry.
        /// </summary>
        public string error_copy_details
        {
            get { return _resourceManager.GetString("error_copy_details"); }
        }
        
        public string other
        {
            get { return _resourceManager.GetString("other"); }
        }

        /// <summary>
        /// The main_menu_ keys and the menuitem_ keys below are independent entries even where the
        /// names overlap, as with main_menu_restore and menuitem_restore.
        /// </summary>
        public string main_menu_agenda
        {
            get { return _resourceManager.GetString("main_menu_agenda"); }
        }

        public string main_menu_backup
        {
            get { return _resourceManager.GetString("main_menu_backup"); }
        }

        public string main_menu_configuration
        {
            get { return _resourceManager.GetString("main_menu_configuration"); }
        }

        public string main_menu_dashboard
        {
            get { return _resourceManager.GetString("main_menu_dashboard"); }
        }

        public string main_menu_restore
        {
            get { return _resourceManager.GetString("main_menu_restore"); }
        }

        /// <summary>
        /// Each getter is a property with no parameters, so text that varies with a count or a time
        /// has to be assembled by the caller around what this lookup returns.
        /// </summary>
        public string wait_retry
        {
            get { return _resourceManager.GetString("wait_retry"); }
        }

        public string menuitem_agenda
        {
            get { return _resourceManager.GetString("menuitem_agenda"); }
        }

        public string menuitem_restore
        {
            get { return _resourceManager.GetString("menuitem_restore"); }
        }

        public string menuitem_createnewsaveset
        {
            get { return _resourceManager.GetString("menuitem_createnewsaveset"); }
        }

        public string menuitem_mycomputer
        {
            get { return _resourceManager.GetString("menuitem_mycomputer"); }
        }

        public string menuitem_mysavesetlist
        {
            get { return _resourceManager.GetString("menuitem_mysavesetlist"); }
        }

        public string menuitem_reports
        {
            get { return _resourceManager.GetString("menuitem_reports"); }
        }

        /// <summary>
        /// Returns whatever text the resource holds under this key; no version attribute of the
        /// assembly is read in this class.
        /// </summary>
        public string app_version
        {
            get { return _resourceManager.GetString("app_version"); }
        }

        /// <summary>
        /// Like app_version, a plain lookup: the getter adds nothing to the stored text.
        /// </summary>
        public string app_build
        {
            get { return _resourceManager.GetString("app_build"); }
        }

        public string btn_checkupdates
        {
            get { return _resourceManager.GetString("btn_checkupdates"); }
        }

        public string btn_install
        {
            get { return _resourceManager.GetString("btn_install"); }
        }

        /// <summary>
        /// files and file are different keys. The getter does no pluralising, so choosing between
        /// them by a count is up to the caller.
        /// </summary>
        public string files
        {
            get { return _resourceManager.GetString("files"); }
        }
        /// <summary>
        /// Declared directly after files with no blank line; spacing between declarations has no
        /// effect, each property being a standalone getter.
        /// </summary>
        public string last_update_check
        {
            get { return _resourceManager.GetString("last_update_check"); }
        }

        public string title_activities
        {
            get { return _resourceManager.GetString("title_activities"); }
        }

        public string title_mysavesets
        {
            get { return _resourceManager.GetString("title_mysavesets"); }
        }

        public string title_storage
        {
            get { return _resourceManager.GetString("title_storage"); }
        }

        public string update_date
        {
            get { return _resourceManager.GetString("update_date"); }
        }

        /// <summary>
        /// main_popupMessage and main_popupTitle are read separately, so a popup built from both
        /// makes two lookups, each with its own culture fallback.
        /// </summary>
        public string main_popupMessage
        {
            get { return _resourceManager.GetString("main_popupMessage"); }
        }
        
        public string main_popupTitle
        {
            get { return _resourceManager.GetString("main_popupTitle"); }
        }
        
        public string mysavesetlist
        {
            get { return _resourceManager.GetString("mysavesetlist"); }
        }
        
        /// <summary>
        /// One of several cancel keys: cancel, global_cancel, messageBox_cancel and cancel_title
        /// are each read on their own, so changing one label leaves the other three untouched.
        /// </summary>
        public string cancel
        {
            get { return _resourceManager.GetString("cancel"); }
        }

        public string delete
        {
            get { return _resourceManager.GetString("delete"); }
        }

        public string rename
        {
            get { return _resourceManager.GetString("rename"); }
        }

        public string displaybackups
        {
            get { return _resourceManager.GetString("displaybackups"); }
        }

        /// <summary>
        /// Begins with a capital letter, like TotalSize and LastCompleteBackupDate nearby, while
        /// most keys in this class begin lowercase; lookup uses each casing exactly.
        /// </summary>
        public string LastBackupState
        {
            get { return _resourceManager.GetString("LastBackupState"); }
        }

        public string LastCompleteBackupDate
        {
            get { return _resourceManager.GetString("LastCompleteBackupDate"); }
        }

        public string notsaved
        {
            get { return _resourceManager.GetString("notsaved"); }
        }

        public string TotalSize
        {
            get { return _resourceManager.GetString("TotalSize"); }
        }

        /// <summary>
        /// filestosave and filesToSave_format, declared later, differ in more than case; they are
        /// two keys and two lookups.
        /// </summary>
        public string filestosave
        {
            get { return _resourceManager.GetString("filestosave"); }
        }

        /// <summary>
        /// A pattern handed back as stored text; any arguments it expects are supplied by the
        /// caller, and this getter cannot check whether a translation keeps them.
        /// </summary>
        public string numberoffilesformat
        {
            get { return _resourceManager.GetString("numberoffilesformat"); }
        }

        /// <summary>
        /// Uses the lowercase saveset_ prefix, unlike the saveSet_ group at the top of the class;
        /// each literal must match its resource entry exactly.
        /// </summary>
        public string saveset_selection_modify
        {
            get { return _resourceManager.GetString("saveset_selection_modify"); }
        }
        
        public string saveset_planification_modify
        {
            get { return _resourceManager.GetString("saveset_planification_modify"); }
        }

        public string saveset_location
        {
            get { return _resourceManager.GetString("saveset_location"); }
        }

        public string options_saveNow
        {
            get { return _resourceManager.GetString("options_saveNow"); }
        }

        public string update_title
        {
            get { return _resourceManager.GetString("update_title"); }
        }

        /// <summary>
        /// The key is read with its mixed casing as written; a resource entry spelled with other
        /// casing would not be found while IgnoreCase stays off.
        /// </summary>
        public string pUse_DontDisplay
        {
            get { return _resourceManager.GetString("pUse_DontDisplay"); }
        }

        public string progress_file
        {
            get { return _resourceManager.GetString("progress_file"); }
        }

        public string dashboard_welcome
        {
            get { return _resourceManager.GetString("dashboard_welcome"); }
        }

        /// <summary>
        /// global_cancel is not the same entry as cancel; two controls labelled with these keys can
        /// show different text.
        /// </summary>
        public string global_cancel
        {
            get { return _resourceManager.GetString("global_cancel"); }
        }

        public string global_connection
        {
            get { return _resourceManager.GetString("global_connection"); }
        }

        public string login_describe
        {
            get { return _resourceManager.GetString("login_describe"); }
        }

        /// <summary>
        /// login_forgotten_password and login_forgottenPassword further down are two different
        /// keys; the underscore and capital P make them separate lookups.
        /// </summary>
        public string login_forgotten_password
        {
            get { return _resourceManager.GetString("login_forgotten_password"); }
        }

        /// <summary>
        /// Declared beside the password variant but read independently, so each entry can be
        /// translated or left in the neutral language on its own.
        /// </summary>
        public string login_forgotten_passphrase
        {
            get { return _resourceManager.GetString("login_forgotten_passphrase"); }
        }

        public string login_nickDescribe
        {
            get { return _resourceManager.GetString("login_nickDescribe"); }
        }

        /// <summary>
        /// A short generic key. Many longer keys in the class begin with backup_, but none is
        /// derived from this one; each is resolved on its own.
        /// </summary>
        public string backup
        {
            get { return _resourceManager.GetString("backup"); }
        }

        public string date
        {
            get { return _resourceManager.GetString("date"); }
        }

        public string display_reports
        {
            get { return _resourceManager.GetString("display_reports"); }
        }

        public string myreportlist
        {
            get { return _resourceManager.GetString("myreportlist"); }
        }

        public string savesetname
        {
            get { return _resourceManager.GetString("savesetname"); }
        }

        public string type
        {
            get { return _resourceManager.GetString("type"); }
        }

        public string restoration
        {
            get { return _resourceManager.GetString("restoration"); }
        }

        public string backup_method
        {
            get { return _resourceManager.GetString("backup_method"); }
        }

        /// <summary>
        /// begin and end are separate keys, so a span shown from both is built by the caller from
        /// two lookups.
        /// </summary>
        public string begin
        {
            get { return _resourceManager.GetString("begin"); }
        }

        public string end
        {
            get { return _resourceManager.GetString("end"); }
        }

        public string scanned_files
        {
            get { return _resourceManager.GetString("scanned_files"); }
        }

        public string unsaved_files
        {
            get { return _resourceManager.GetString("unsaved_files"); }
        }

        /// <summary>
        /// confnewsaveset and newsaveset are distinct literals, read one at a time with no relation
        /// enforced between them.
        /// </summary>
        public string confnewsaveset
        {
            get { return _resourceManager.GetString("confnewsaveset"); }
        }

        public string newsaveset
        {
            get { return _resourceManager.GetString("newsaveset"); }
        }

        public string save
        {
            get { return _resourceManager.GetString("save"); }
        }

        public string configure
        {
            get { return _resourceManager.GetString("configure"); }
        }

        /// <summary>
        /// Only the stored text is returned; if a caller uses it as the starting value of a name,
        /// any check on that name happens elsewhere.
        /// </summary>
        public string defaultsavesetname
        {
            get { return _resourceManager.GetString("defaultsavesetname"); }
        }

        public string wizard_filestobesaved
        {
            get { return _resourceManager.GetString("wizard_filestobesaved"); }
        }

        public string modify
        {
            get { return _resourceManager.GetString("modify"); }
        }

        public string wizard_newsavesetname
        {
            get { return _resourceManager.GetString("wizard_newsavesetname"); }
        }

        public string select
        {
            get { return _resourceManager.GetString("select"); }
        }

        /// <summary>
        /// options_and and transfer_speed_and, declared further down, are separate keys, so one
        /// connecting word can be translated differently in the two settings.
        /// </summary>
        public string options_and
        {
            get { return _resourceManager.GetString("options_and"); }
        }

        public string options_battery
        {
            get { return _resourceManager.GetString("options_battery"); }
        }

        /// <summary>
        /// The stored text is all this getter yields; the times that may surround it on screen are
        /// not part of this lookup.
        /// </summary>
        public string options_neverLaunchBackupBetween
        {
            get { return _resourceManager.GetString("options_neverLaunchBackupBetween"); }
        }

        public string options_shutdown
        {
            get { return _resourceManager.GetString("options_shutdown"); }
        }

        /// <summary>
        /// options_shutdown and options_shutdown_help are two entries, so a label and the text next
        /// to it can fall back to different cultures if only one is translated.
        /// </summary>
        public string options_shutdown_help
        {
            get { return _resourceManager.GetString("options_shutdown_help"); }
        }

        public string wizard_options
        {
            get { return _resourceManager.GetString("wizard_options"); }
        }

        public string wizard_planification
        {
            get { return _resourceManager.GetString("wizard_planification"); }
        }

        /// <summary>
        /// restore_title and restore_description are separate entries read by separate getters.
        /// </summary>
        public string restore_title
        {
            get { return _resourceManager.GetString("restore_title"); }
        }

        public string restore_description
        {
            get { return _resourceManager.GetString("restore_description"); }
        }

        public string accept
        {
            get { return _resourceManager.GetString("accept"); }
        }

        public string restore_select_saveset
        {
            get { return _resourceManager.GetString("restore_select_saveset"); }
        }

        public string files_to_restore
        {
            get { return _resourceManager.GetString("files_to_restore"); }
        }

        public string none_backup
        {
            get { return _resourceManager.GetString("none_backup"); }
        }

        public string older_backup
        {
            get { return _resourceManager.GetString("older_backup"); }
        }

        public string restore_custom_location
        {
            get { return _resourceManager.GetString("restore_custom_location"); }
        }

        public string restore_location
        {
            get { return _resourceManager.GetString("restore_location"); }
        }

        public string restore_rule
        {
            get { return _resourceManager.GetString("restore_rule"); }
        }

        /// <summary>
        /// The three RestoreRule_ properties are separate lookups. Nothing here builds a key from a
        /// value, so code that picks one by a computed name has to use the indexer with the same
        /// literal, and any name with no entry returns null.
        /// </summary>
        public string RestoreRule_AlwaysReplace
        {
            get { return _resourceManager.GetString("RestoreRule_AlwaysReplace"); }
        }

        public string RestoreRule_NeverReplace
        {
            get { return _resourceManager.GetString("RestoreRule_NeverReplace"); }
        }

        public string RestoreRule_ReplaceLocalIfOlder
        {
            get { return _resourceManager.GetString("RestoreRule_ReplaceLocalIfOlder"); }
        }

        /// <summary>
        /// no, ok and yes are plain keys, distinct from messageBox_no, messageBox_ok and
        /// messageBox_yes, which are resolved independently.
        /// </summary>
        public string no
        {
            get { return _resourceManager.GetString("no"); }
        }

        public string ok
        {
            get { return _resourceManager.GetString("ok"); }
        }

        public string yes
        {
            get { return _resourceManager.GetString("yes"); }
        }

        /// <summary>
        /// Written messagebox_ with a lowercase b, unlike messageBox_no and messageBox_yes; with
        /// case-sensitive lookup the resource entry must use exactly this casing.
        /// </summary>
        public string messagebox_timeout_format
        {
            get { return _resourceManager.GetString("messagebox_timeout_format"); }
        }

        public string date_modified
        {
            get { return _resourceManager.GetString("date_modified"); }
        }

        /// <summary>
        /// filesToSave_format and filesToRestore_format return pattern text untouched; counts or
        /// sizes are inserted by the caller, not here.
        /// </summary>
        public string filesToSave_format
        {
            get { return _resourceManager.GetString("filesToSave_format"); }
        }

        public string filesToRestore_format
        {
            get { return _resourceManager.GetString("filesToRestore_format"); }
        }

        /// <summary>
        /// name and size are short, generic keys; any screen that uses them shares the same text,
        /// because the getter applies no context.
        /// </summary>
        public string name
        {
            get { return _resourceManager.GetString("name"); }
        }

        public string size
        {
            get { return _resourceManager.GetString("size"); }
        }

        /// <summary>
        /// A stored pattern. The getter neither formats nor checks it, so a size the caller
        /// substitutes depends entirely on the placeholders the translation keeps.
        /// </summary>
        public string selection_size_format
        {
            get { return _resourceManager.GetString("selection_size_format"); }
        }

        /// <summary>
        /// The FileFilterCriteria_, FileFilterOperandHelp_, FileFilterOperator_ and FileFilterType_
        /// groups follow a Prefix_Subject_Operator naming. Because every getter here is a literal,
        /// a caller could also build names such as FileFilterOperator_Size_Equal at run time and
        /// read them through the indexer, where a combination with no entry returns null.
        /// </summary>
        public string FileFilterCriteria_FileName
        {
            get { return _resourceManager.GetString("FileFilterCriteria_FileName"); }
        }

        public string FileFilterCriteria_ModificationDate
        {
            get { return _resourceManager.GetString("FileFilterCriteria_ModificationDate"); }
        }

        public string FileFilterCriteria_Size
        {
            get { return _resourceManager.GetString("FileFilterCriteria_Size"); }
        }

        public string FileFilterCriteria_Type
        {
            get { return _resourceManager.GetString("FileFilterCriteria_Type"); }
        }

        public string FileFilterCriteria_State
        {
            get { return _resourceManager.GetString("FileFilterCriteria_State"); }
        }

        /// <summary>
        /// The OperandHelp entries are keyed by the FileName operator names and by Size and Type;
        /// the indexer finds any other name only if the resources define it.
        /// </summary>
        public string FileFilterOperandHelp_FileName_Contains
        {
            get { return _resourceManager.GetString("FileFilterOperandHelp_FileName_Contains"); }
        }

        public string FileFilterOperandHelp_FileName_EndsWith
        {
            get { return _resourceManager.GetString("FileFilterOperandHelp_FileName_EndsWith"); }
        }

        public string FileFilterOperandHelp_FileName_MatchesWildcard
        {
            get { return _resourceManager.GetString("FileFilterOperandHelp_FileName_MatchesWildcard"); }
        }

        public string FileFilterOperandHelp_FileName_MatchesRegEx
        {
            get { return _resourceManager.GetString("FileFilterOperandHelp_FileName_MatchesRegEx"); }
        }

        public string FileFilterOperandHelp_FileName_StartsWith
        {
            get { return _resourceManager.GetString("FileFilterOperandHelp_FileName_StartsWith"); }
        }

        public string FileFilterOperandHelp_Size
        {
            get { return _resourceManager.GetString("FileFilterOperandHelp_Size"); }
        }

        public string FileFilterOperandHelp_Type
        {
            get { return _resourceManager.GetString("FileFilterOperandHelp_Type"); }
        }

        /// <summary>
        /// The FileName operators appear in the same order here as in the OperandHelp group above,
        /// but the order has no effect; each getter fetches its own key.
        /// </summary>
        public string FileFilterOperator_FileName_Contains
        {
            get { return _resourceManager.GetString("FileFilterOperator_FileName_Contains"); }
        }

        public string FileFilterOperator_FileName_EndsWith
        {
            get { return _resourceManager.GetString("FileFilterOperator_FileName_EndsWith"); }
        }

        public string FileFilterOperator_FileName_MatchesWildcard
        {
            get { return _resourceManager.GetString("FileFilterOperator_FileName_MatchesWildcard"); }
        }

        public string FileFilterOperator_FileName_MatchesRegEx
        {
            get { return _resourceManager.GetString("FileFilterOperator_FileName_MatchesRegEx"); }
        }

        public string FileFilterOperator_FileName_StartsWith
        {
            get { return _resourceManager.GetString("FileFilterOperator_FileName_StartsWith"); }
        }

        /// <summary>
        /// ModificationDate offers Equal, GreaterThan and LessThan, the same three suffixes as Size
        /// below; the two triples are separate keys even where their text may coincide.
        /// </summary>
        public string FileFilterOperator_ModificationDate_Equal
        {
            get { return _resourceManager.GetString("FileFilterOperator_ModificationDate_Equal"); }
        }

        public string FileFilterOperator_ModificationDate_GreaterThan
        {
            get { return _resourceManager.GetString("FileFilterOperator_ModificationDate_GreaterThan"); }
        }

        public string FileFilterOperator_ModificationDate_LessThan
        {
            get { return _resourceManager.GetString("FileFilterOperator_ModificationDate_LessThan"); }
        }

        public string FileFilterOperator_Size_Equal
        {
            get { return _resourceManager.GetString("FileFilterOperator_Size_Equal"); }
        }

        public string FileFilterOperator_Size_GreaterThan
        {
            get { return _resourceManager.GetString("FileFilterOperator_Size_GreaterThan"); }
        }

        public string FileFilterOperator_Size_LessThan
        {
            get { return _resourceManager.GetString("FileFilterOperator_Size_LessThan"); }
        }

        /// <summary>
        /// Type and State each offer Equal and NotEqual; four keys, four lookups.
        /// </summary>
        public string FileFilterOperator_Type_Equal
        {
            get { return _resourceManager.GetString("FileFilterOperator_Type_Equal"); }
        }

        public string FileFilterOperator_Type_NotEqual
        {
            get { return _resourceManager.GetString("FileFilterOperator_Type_NotEqual"); }
        }

        public string FileFilterOperator_State_Equal
        {
            get { return _resourceManager.GetString("FileFilterOperator_State_Equal"); }
        }

        public string FileFilterOperator_State_NotEqual
        {
            get { return _resourceManager.GetString("FileFilterOperator_State_NotEqual"); }
        }

        /// <summary>
        /// FileFilterType_Exclude and FileFilterType_Include are two entries; any mapping from a
        /// filter's kind to one of them lives outside this class.
        /// </summary>
        public string FileFilterType_Exclude
        {
            get { return _resourceManager.GetString("FileFilterType_Exclude"); }
        }

        public string FileFilterType_Include
        {
            get { return _resourceManager.GetString("FileFilterType_Include"); }
        }

        /// <summary>
        /// filefilter_ here is all lowercase, unlike the FileFilter prefixes above; with
        /// case-sensitive matching these keys are distinct from any FileFilter-cased name.
        /// </summary>
        public string filefilter_add
        {
            get { return _resourceManager.GetString("filefilter_add"); }
        }

        public string filefilter_remove
        {
            get { return _resourceManager.GetString("filefilter_remove"); }
        }

        public string filefilter_validate
        {
            get { return _resourceManager.GetString("filefilter_validate"); }
        }

        /// <summary>
        /// selection_selectionFilters_description and search_selectionFilters_description below are
        /// different keys, so the selection and search screens can carry different text.
        /// </summary>
        public string selection_selectionFilters_description
        {
            get { return _resourceManager.GetString("selection_selectionFilters_description"); }
        }

        public string search_no_results
        {
            get { return _resourceManager.GetString("search_no_results"); }
        }

        public string search_column_filename
        {
            get { return _resourceManager.GetString("search_column_filename"); }
        }

        public string search_column_moddate
        {
            get { return _resourceManager.GetString("search_column_moddate"); }
        }

        public string search_column_size
        {
            get { return _resourceManager.GetString("search_column_size"); }
        }

        /// <summary>
        /// Pattern text for a header, returned unformatted; the values placed into it come from the
        /// caller.
        /// </summary>
        public string search_group_header_format
        {
            get { return _resourceManager.GetString("search_group_header_format"); }
        }

        public string search_description
        {
            get { return _resourceManager.GetString("search_description"); }
        }

        public string search_title
        {
            get { return _resourceManager.GetString("search_title"); }
        }

        public string search_selectionFilters
        {
            get { return _resourceManager.GetString("search_selectionFilters"); }
        }

        public string search_selectionFilters_description
        {
            get { return _resourceManager.GetString("search_selectionFilters_description"); }
        }

        /// <summary>
        /// Each filteringoptions_ key is its own entry; adding a further option means adding both a
        /// resource entry and a getter in this shape.
        /// </summary>
        public string filteringoptions_savehiddenfiles
        {
            get { return _resourceManager.GetString("filteringoptions_savehiddenfiles"); }
        }

        public string filteringoptions_saveopenfiles
        {
            get { return _resourceManager.GetString("filteringoptions_saveopenfiles"); }
        }

        public string filteringoptions_savesystemfiles
        {
            get { return _resourceManager.GetString("filteringoptions_savesystemfiles"); }
        }

        public string filteringoptions_savepathtoolongfiles
        {
            get { return _resourceManager.GetString("filteringoptions_savepathtoolongfiles"); }
        }

        public string filteringoptions_saveaccessdeniedfiles
        {
            get { return _resourceManager.GetString("filteringoptions_saveaccessdeniedfiles"); }
        }

        public string apply
        {
            get { return _resourceManager.GetString("apply"); }
        }

        /// <summary>
        /// configuration_emailtitle and configuration_encryptiontitle use lowercase title suffixes,
        /// as does the rest of this configuration_ group.
        /// </summary>
        public string configuration_emailtitle
        {
            get { return _resourceManager.GetString("configuration_emailtitle"); }
        }

        public string configuration_encryptiontitle
        {
            get { return _resourceManager.GetString("configuration_encryptiontitle"); }
        }

        public string configuration_executeinforeground
        {
            get { return _resourceManager.GetString("configuration_executeinforeground"); }
        }

        /// <summary>
        /// configuration_show_on_start is followed with no blank line by
        /// configuration_show_splash_screen; layout aside, each getter stands alone.
        /// </summary>
        public string configuration_show_on_start
        {
            get { return _resourceManager.GetString("configuration_show_on_start"); }
        }
        public string configuration_show_splash_screen
        {
            get { return _resourceManager.GetString("configuration_show_splash_screen"); }
        }

        public string configuration_executionoptionstitle
        {
            get { return _resourceManager.GetString("configuration_executionoptionstitle"); }
        }

        public string configuration_alertsoptionstitle
        {
            get { return _resourceManager.GetString("configuration_alertsoptionstitle"); }
        }

        public string configuration_alertsoptions
        {
            get { return _resourceManager.GetString("configuration_alertsoptions"); }
        }

        public string menuitem_executionoptions
        {
            get { return _resourceManager.GetString("menuitem_executionoptions"); }
        }

        public string configuration_generaltitle
        {
            get { return _resourceManager.GetString("configuration_generaltitle"); }
        }

        /// <summary>
        /// emailaddress, administrator_email and configuration_administrator_email are three
        /// separate keys.
        /// </summary>
        public string emailaddress
        {
            get { return _resourceManager.GetString("emailaddress"); }
        }

        public string info_encryption_auto
        {
            get { return _resourceManager.GetString("info_encryption_auto"); }
        }

        public string info_encryption_manual
        {
            get { return _resourceManager.GetString("info_encryption_manual"); }
        }

        /// <summary>
        /// password, login_password, customAppPassword and vmWareAppHypervisorPassword are four
        /// different entries; a translation change to one does not reach the others.
        /// </summary>
        public string password
        {
            get { return _resourceManager.GetString("password"); }
        }

        public string username
        {
            get { return _resourceManager.GetString("username"); }
        }

        /// <summary>
        /// script_after_backup and script_before_backup pair with script_after_empty and
        /// script_before_empty further down; all four are independent keys.
        /// </summary>
        public string script_after_backup
        {
            get { return _resourceManager.GetString("script_after_backup"); }
        }

        public string script_before_backup
        {
            get { return _resourceManager.GetString("script_before_backup"); }
        }

        public string export
        {
            get { return _resourceManager.GetString("export"); }
        }

        public string import
        {
            get { return _resourceManager.GetString("import"); }
        }

        public string script_options_title
        {
            get { return _resourceManager.GetString("script_options_title"); }
        }

        /// <summary>
        /// script_run and script_abort are separate labels; the getter says nothing about whether a
        /// script is running.
        /// </summary>
        public string script_run
        {
            get { return _resourceManager.GetString("script_run"); }
        }

        public string script_abort
        {
            get { return _resourceManager.GetString("script_abort"); }
        }

        public string script_stderror
        {
            get { return _resourceManager.GetString("script_stderror"); }
        }

        public string script_stdoutput
        {
            get { return _resourceManager.GetString("script_stdoutput"); }
        }

        public string menuitem_protection
        {
            get { return _resourceManager.GetString("menuitem_protection"); }
        }

        public string configuration_protectioninfo
        {
            get { return _resourceManager.GetString("configuration_protectioninfo"); }
        }

        public string configuration_protectiontitle
        {
            get { return _resourceManager.GetString("configuration_protectiontitle"); }
        }

        public string confirmation
        {
            get { return _resourceManager.GetString("confirmation"); }
        }

        /// <summary>
        /// A pattern stored under a key that mixes capitals and underscores; the literal must be
        /// matched exactly.
        /// </summary>
        public string KBytesPerSecond_format
        {
            get { return _resourceManager.GetString("KBytesPerSecond_format"); }
        }

        public string performance_options_title
        {
            get { return _resourceManager.GetString("performance_options_title"); }
        }

        /// <summary>
        /// The transfer_speed_ keys form one settings block; each piece is fetched separately, so
        /// the caller arranges them around any values between them.
        /// </summary>
        public string transfer_speed_always_use
        {
            get { return _resourceManager.GetString("transfer_speed_always_use"); }
        }

        public string transfer_speed_enable_limit
        {
            get { return _resourceManager.GetString("transfer_speed_enable_limit"); }
        }

        public string transfer_speed_use_only_in_interval
        {
            get { return _resourceManager.GetString("transfer_speed_use_only_in_interval"); }
        }

        /// <summary>
        /// transfer_speed_and is not the same entry as options_and.
        /// </summary>
        public string transfer_speed_and
        {
            get { return _resourceManager.GetString("transfer_speed_and"); }
        }

        public string transfer_speed_between
        {
            get { return _resourceManager.GetString("transfer_speed_between"); }
        }

        public string add
        {
            get { return _resourceManager.GetString("add"); }
        }

        public string menuitem_performance
        {
            get { return _resourceManager.GetString("menuitem_performance"); }
        }

        public string menuitem_alerts
        {
            get { return _resourceManager.GetString("menuitem_alerts"); }
        }

        /// <summary>
        /// The configuration_*info and configuration_*title pairs are separate keys, so a page's
        /// heading and description can fall back to different cultures.
        /// </summary>
        public string configuration_performanceinfo
        {
            get { return _resourceManager.GetString("configuration_performanceinfo"); }
        }

        public string configuration_performancetitle
        {
            get { return _resourceManager.GetString("configuration_performancetitle"); }
        }

        public string configuration_profilesinfo
        {
            get { return _resourceManager.GetString("configuration_profilesinfo"); }
        }

        public string configuration_profilestitle
        {
            get { return _resourceManager.GetString("configuration_profilestitle"); }
        }

        public string menuitem_profiles
        {
            get { return _resourceManager.GetString("menuitem_profiles"); }
        }

        /// <summary>
        /// The profiles_ group is read key by key; none of these getters depends on which profile,
        /// if any, is selected.
        /// </summary>
        public string profiles_delete
        {
            get { return _resourceManager.GetString("profiles_delete"); }
        }

        public string profiles_displaylist
        {
            get { return _resourceManager.GetString("profiles_displaylist"); }
        }

        /// <summary>
        /// profiles_displaypassword and profiles_hidepassword are two keys, so a toggle that
        /// switches between them reads a fresh entry on each switch.
        /// </summary>
        public string profiles_displaypassword
        {
            get { return _resourceManager.GetString("profiles_displaypassword"); }
        }

        public string profiles_domain
        {
            get { return _resourceManager.GetString("profiles_domain"); }
        }

        public string profiles_gridDirectoryHeader
        {
            get { return _resourceManager.GetString("profiles_gridDirectoryHeader"); }
        }

        public string profiles_gridProfileHeader
        {
            get { return _resourceManager.GetString("profiles_gridProfileHeader"); }
        }

        public string profiles_info
        {
            get { return _resourceManager.GetString("profiles_info"); }
        }

        public string profiles_managedirectoryinfo
        {
            get { return _resourceManager.GetString("profiles_managedirectoryinfo"); }
        }

        public string profiles_managedirectorytitle
        {
            get { return _resourceManager.GetString("profiles_managedirectorytitle"); }
        }

        public string profiles_validate
        {
            get { return _resourceManager.GetString("profiles_validate"); }
        }

        public string profiles_title
        {
            get { return _resourceManager.GetString("profiles_title"); }
        }

        public string profiles_hidepassword
        {
            get { return _resourceManager.GetString("profiles_hidepassword"); }
        }
        /// <summary>
        /// Declared with no blank line after profiles_hidepassword; the layout has no effect on
        /// lookups.
        /// </summary>
        public string configuration_filegroupsinfo
        {
            get { return _resourceManager.GetString("configuration_filegroupsinfo"); }
        }

        public string configuration_filegroupstitle
        {
            get { return _resourceManager.GetString("configuration_filegroupstitle"); }
        }

        public string filegroups_info
        {
            get { return _resourceManager.GetString("filegroups_info"); }
        }

        public string filegroups_title
        {
            get { return _resourceManager.GetString("filegroups_title"); }
        }

        public string menuitem_filegroups
        {
            get { return _resourceManager.GetString("menuitem_filegroups"); }
        }

        /// <summary>
        /// The filegroups_ add, delete and modify labels are separate entries, as are
        /// filegroups_modifyext here and filegroups_modifyfileextension further down.
        /// </summary>
        public string filegroups_addext
        {
            get { return _resourceManager.GetString("filegroups_addext"); }
        }

        public string filegroups_addgroup
        {
            get { return _resourceManager.GetString("filegroups_addgroup"); }
        }

        public string filegroups_deleteext
        {
            get { return _resourceManager.GetString("filegroups_deleteext"); }
        }

        public string filegroups_deletegroup
        {
            get { return _resourceManager.GetString("filegroups_deletegroup"); }
        }

        public string filegroups_headerdescription
        {
            get { return _resourceManager.GetString("filegroups_headerdescription"); }
        }

        public string filegroups_headerextension
        {
            get { return _resourceManager.GetString("filegroups_headerextension"); }
        }

        public string filegroups_modifyext
        {
            get { return _resourceManager.GetString("filegroups_modifyext"); }
        }

        public string error_view_details
        {
            get { return _resourceManager.GetString("error_view_details"); }
        }

        /// <summary>
        /// menuitem_agent sits between the configuration_connection keys, but declaration position
        /// has no effect on which text is returned.
        /// </summary>
        public string configuration_connectioninfo
        {
            get { return _resourceManager.GetString("configuration_connectioninfo"); }
        }

        public string menuitem_agent
        {
            get { return _resourceManager.GetString("menuitem_agent"); }
        }

        public string configuration_connectiontitle
        {
            get { return _resourceManager.GetString("configuration_connectiontitle"); }
        }

        public string address
        {
            get { return _resourceManager.GetString("address"); }
        }

        /// <summary>
        /// connection_changepassword differs from connection_cannotchangepassword and from the
        /// newpassword and oldpassword keys below; all are separate lookups.
        /// </summary>
        public string connection_changepassword
        {
            get { return _resourceManager.GetString("connection_changepassword"); }
        }

        public string connection_title_backupaccount
        {
            get { return _resourceManager.GetString("connection_title_backupaccount"); }
        }

        public string connection_title_httpproxy
        {
            get { return _resourceManager.GetString("connection_title_httpproxy"); }
        }

        public string connection_useproxy
        {
            get { return _resourceManager.GetString("connection_useproxy"); }
        }

        public string domain
        {
            get { return _resourceManager.GetString("domain"); }
        }

        public string loginname
        {
            get { return _resourceManager.GetString("loginname"); }
        }

        /// <summary>
        /// port and customAppPort are separate keys.
        /// </summary>
        public string port
        {
            get { return _resourceManager.GetString("port"); }
        }

        public string newpassword
        {
            get { return _resourceManager.GetString("newpassword"); }
        }

        public string oldpassword
        {
            get { return _resourceManager.GetString("oldpassword"); }
        }

        /// <summary>
        /// confirm_new_password, newpassword and oldpassword are three distinct entries.
        /// </summary>
        public string confirm_new_password
        {
            get { return _resourceManager.GetString("confirm_new_password"); }
        }

        /// <summary>
        /// saveset_scheduleManual and schedule_Manually are different keys, with different casing
        /// and spelling.
        /// </summary>
        public string saveset_scheduleManual
        {
            get { return _resourceManager.GetString("saveset_scheduleManual"); }
        }

        public string backup_NotDone
        {
            get { return _resourceManager.GetString("backup_NotDone"); }
        }

        /// <summary>
        /// Read under the key exactly as spelled; changing the literal would require changing the
        /// resource entry to match.
        /// </summary>
        public string title_operationUnpossible
        {
            get { return _resourceManager.GetString("title_operationUnpossible"); }
        }

        /// <summary>
        /// restore_no_backup and restore_no_backup_title are two lookups, one for the message and
        /// one for its title.
        /// </summary>
        public string restore_no_backup
        {
            get { return _resourceManager.GetString("restore_no_backup"); }
        }

        public string restore_no_backup_title
        {
            get { return _resourceManager.GetString("restore_no_backup_title"); }
        }

        public string restore_select_files
        {
            get { return _resourceManager.GetString("restore_select_files"); }
        }

        public string backup_select_files
        {
            get { return _resourceManager.GetString("backup_select_files"); }
        }

        public string report_title_restore
        {
            get { return _resourceManager.GetString("report_title_restore"); }
        }

        public string credentials_needed
        {
            get { return _resourceManager.GetString("credentials_needed"); }
        }

        /// <summary>
        /// A confirmation message and its title live under separate keys. A dialog built from both
        /// makes two lookups, and each falls back independently, so a partly translated culture can
        /// show the title and the body in different languages.
        /// </summary>
        public string msg_deletesaveset_confirm
        {
            get { return _resourceManager.GetString("msg_deletesaveset_confirm"); }
        }

        public string msg_deletesaveset_confirm_title
        {
            get { return _resourceManager.GetString("msg_deletesaveset_confirm_title"); }
        }

        public string create_saveset_invalid_name
        {
            get { return _resourceManager.GetString("create_saveset_invalid_name"); }
        }

        public string create_saveset_invalid_name_title
        {
            get { return _resourceManager.GetString("create_saveset_invalid_name_title"); }
        }

        /// <summary>
        /// create_saveset_already_exist and create_saveset_invalid_name each have a _title
        /// companion; the four keys are read separately.
        /// </summary>
        public string create_saveset_already_exist
        {
            get { return _resourceManager.GetString("create_saveset_already_exist"); }
        }

        public string create_saveset_already_exist_title
        {
            get { return _resourceManager.GetString("create_saveset_already_exist_title"); }
        }

        public string rename_saveset_error_title
        {
            get { return _resourceManager.GetString("rename_saveset_error_title"); }
        }

        public string rename_saveset_title
        {
            get { return _resourceManager.GetString("rename_saveset_title"); }
        }

        public string enter_new_name
        {
            get { return _resourceManager.GetString("enter_new_name"); }
        }

        /// <summary>
        /// Returns a pattern; any drive label shown with it is substituted by the caller.
        /// </summary>
        public string networkDrive_labelFormat
        {
            get { return _resourceManager.GetString("networkDrive_labelFormat"); }
        }

        /// <summary>
        /// The FileFilterError_ keys each have their own getter; a caller that selects a message by
        /// a computed suffix would have to go through the indexer instead.
        /// </summary>
        public string FileFilterError_Criteria
        {
            get { return _resourceManager.GetString("FileFilterError_Criteria"); }
        }

        public string FileFilterError_DateOperand
        {
            get { return _resourceManager.GetString("FileFilterError_DateOperand"); }
        }

        public string FileFilterError_Extension
        {
            get { return _resourceManager.GetString("FileFilterError_Extension"); }
        }

        public string FileFilterError_Operator
        {
            get { return _resourceManager.GetString("FileFilterError_Operator"); }
        }

        public string FileFilterError_SizeOperand
        {
            get { return _resourceManager.GetString("FileFilterError_SizeOperand"); }
        }

        public string FileFilterError_TypeFilter
        {
            get { return _resourceManager.GetString("FileFilterError_TypeFilter"); }
        }

        public string FileFilterError_TypeOperator
        {
            get { return _resourceManager.GetString("FileFilterError_TypeOperator"); }
        }

        public string FileFilterError_State
        {
            get { return _resourceManager.GetString("FileFilterError_State"); }
        }

        /// <summary>
        /// validation_error is a single generic key; the properties in this class add no detail to
        /// the text.
        /// </summary>
        public string validation_error
        {
            get { return _resourceManager.GetString("validation_error"); }
        }

        public string schedule_options
        {
            get { return _resourceManager.GetString("schedule_options"); }
        }

        /// <summary>
        /// dashboard_RestoreQuestion here and dashboard_BackupQuestion further down are separate
        /// keys with different capitalisation rules from the other dashboard_ entries.
        /// </summary>
        public string dashboard_RestoreQuestion
        {
            get { return _resourceManager.GetString("dashboard_RestoreQuestion"); }
        }

        public string restore_no_saveset_selected
        {
            get { return _resourceManager.GetString("restore_no_saveset_selected"); }
        }

        public string restore_no_files_selected
        {
            get { return _resourceManager.GetString("restore_no_files_selected"); }
        }

        /// <summary>
        /// email_format_error and EmailFormatErrorTitle, declared a little later, use different
        /// naming styles; both literals must match their resource entries exactly.
        /// </summary>
        public string email_format_error
        {
            get { return _resourceManager.GetString("email_format_error"); }
        }

        public string msg_deletesaveset_Error
        {
            get { return _resourceManager.GetString("msg_deletesaveset_Error"); }
        }

        public string msg_deletesaveset_Error_title
        {
            get { return _resourceManager.GetString("msg_deletesaveset_Error_title"); }
        }

        public string restore_options
        {
            get { return _resourceManager.GetString("restore_options"); }
        }

        /// <summary>
        /// error_cant_start_process, error_cant_migrate and error_running_script return plain text
        /// only; any detail from the failed operation is added by the caller.
        /// </summary>
        public string error_cant_start_process
        {
            get { return _resourceManager.GetString("error_cant_start_process"); }
        }

        public string error_cant_migrate
        {
            get { return _resourceManager.GetString("error_cant_migrate"); }
        }

        public string error_running_script
        {
            get { return _resourceManager.GetString("error_running_script"); }
        }

        public string script_running
        {
            get { return _resourceManager.GetString("script_running"); }
        }

        public string script_running_title
        {
            get { return _resourceManager.GetString("script_running_title"); }
        }

        /// <summary>
        /// script_completed_format and script_aborted_format are patterns returned without
        /// substitution.
        /// </summary>
        public string script_completed_format
        {
            get { return _resourceManager.GetString("script_completed_format"); }
        }

        public string script_aborted_format
        {
            get { return _resourceManager.GetString("script_aborted_format"); }
        }

        /// <summary>
        /// script_after_empty and script_before_empty are separate from the script_after_backup and
        /// script_before_backup labels earlier in the class.
        /// </summary>
        public string script_after_empty
        {
            get { return _resourceManager.GetString("script_after_empty"); }
        }

        public string script_before_empty
        {
            get { return _resourceManager.GetString("script_before_empty"); }
        }

        public string EmailFormatErrorTitle
        {
            get { return _resourceManager.GetString("EmailFormatErrorTitle"); }
        }

        /// <summary>
        /// Uses access_ as its prefix, unlike the connection_ password keys; lookup depends only on
        /// the exact literal.
        /// </summary>
        public string access_passworderrortitle
        {
            get { return _resourceManager.GetString("access_passworderrortitle"); }
        }

        public string profiles_deleteerror
        {
            get { return _resourceManager.GetString("profiles_deleteerror"); }
        }

        public string profiles_invalidcredentials
        {
            get { return _resourceManager.GetString("profiles_invalidcredentials"); }
        }

        public string profiles_pathaccesserror
        {
            get { return _resourceManager.GetString("profiles_pathaccesserror"); }
        }

        public string profiles_userpatherror
        {
            get { return _resourceManager.GetString("profiles_userpatherror"); }
        }

        public string profiles_userpatherrorinfo
        {
            get { return _resourceManager.GetString("profiles_userpatherrorinfo"); }
        }

        /// <summary>
        /// filegroups_extensionexists and SystematicExt_extensionexists, declared near the end of
        /// the class, are separate entries.
        /// </summary>
        public string filegroups_extensionexists
        {
            get { return _resourceManager.GetString("filegroups_extensionexists"); }
        }

        public string filegroups_extensionformaterror
        {
            get { return _resourceManager.GetString("filegroups_extensionformaterror"); }
        }

        public string filegroups_fileextension
        {
            get { return _resourceManager.GetString("filegroups_fileextension"); }
        }

        public string filegroups_grouperrors
        {
            get { return _resourceManager.GetString("filegroups_grouperrors"); }
        }

        public string filegroups_groupname
        {
            get { return _resourceManager.GetString("filegroups_groupname"); }
        }

        public string filegroups_groupnameexists
        {
            get { return _resourceManager.GetString("filegroups_groupnameexists"); }
        }

        public string filegroups_invalidextensions
        {
            get { return _resourceManager.GetString("filegroups_invalidextensions"); }
        }

        public string filegroups_modifyfileextension
        {
            get { return _resourceManager.GetString("filegroups_modifyfileextension"); }
        }

        public string filegroups_newfileextension
        {
            get { return _resourceManager.GetString("filegroups_newfileextension"); }
        }

        public string filegroups_newgroupname
        {
            get { return _resourceManager.GetString("filegroups_newgroupname"); }
        }

        /// <summary>
        /// The connection_ error keys and their connection_title* companions are read separately,
        /// message and title each by its own key.
        /// </summary>
        public string connection_cannotchangepassword
        {
            get { return _resourceManager.GetString("connection_cannotchangepassword"); }
        }

        public string connection_enterpassword
        {
            get { return _resourceManager.GetString("connection_enterpassword"); }
        }

        public string connection_passwordincorrect
        {
            get { return _resourceManager.GetString("connection_passwordincorrect"); }
        }

        public string connection_passwordmismatch
        {
            get { return _resourceManager.GetString("connection_passwordmismatch"); }
        }

        public string connection_proxyerror
        {
            get { return _resourceManager.GetString("connection_proxyerror"); }
        }

        public string connection_titlepassworderror
        {
            get { return _resourceManager.GetString("connection_titlepassworderror"); }
        }

        public string connection_titleproxyerror
        {
            get { return _resourceManager.GetString("connection_titleproxyerror"); }
        }

        /// <summary>
        /// configuration_canexitwarningmessage and configuration_exitcaption are two entries read
        /// independently.
        /// </summary>
        public string configuration_canexitwarningmessage
        {
            get { return _resourceManager.GetString("configuration_canexitwarningmessage"); }
        }

        public string configuration_exitcaption
        {
            get { return _resourceManager.GetString("configuration_exitcaption"); }
        }

        /// <summary>
        /// The menu_ keys are separate from both main_menu_ and menuitem_; three prefixes, three
        /// sets of entries.
        /// </summary>
        public string menu_exit
        {
            get { return _resourceManager.GetString("menu_exit"); }
        }

        public string menu_test
        {
            get { return _resourceManager.GetString("menu_test"); }
        }

        public string menu_statusreport
        {
            get { return _resourceManager.GetString("menu_statusreport"); }
        }

        public string menu_help
        {
            get { return _resourceManager.GetString("menu_help"); }
        }

        public string menu_open
        {
            get { return _resourceManager.GetString("menu_open"); }
        }

        /// <summary>
        /// Declared far from timeFormat_day, timeFormat_hour and timeFormat_minute near the top;
        /// location in the class has no effect.
        /// </summary>
        public string timeFormat_second
        {
            get { return _resourceManager.GetString("timeFormat_second"); }
        }

        /// <summary>
        /// account and the account_ keys below are independent; account_files is not the same as
        /// files or file.
        /// </summary>
        public string account
        {
            get { return _resourceManager.GetString("account"); }
        }

        public string account_addComputerBox
        {
            get { return _resourceManager.GetString("account_addComputerBox"); }
        }

        public string account_computerExist
        {
            get { return _resourceManager.GetString("account_computerExist"); }
        }

        public string account_computerNameExist
        {
            get { return _resourceManager.GetString("account_computerNameExist"); }
        }

        public string account_deleteBox
        {
            get { return _resourceManager.GetString("account_deleteBox"); }
        }

        public string account_deleteInfo
        {
            get { return _resourceManager.GetString("account_deleteInfo"); }
        }

        public string account_errorSelect
        {
            get { return _resourceManager.GetString("account_errorSelect"); }
        }

        public string account_files
        {
            get { return _resourceManager.GetString("account_files"); }
        }

        public string account_msgDeletedComputer
        {
            get { return _resourceManager.GetString("account_msgDeletedComputer"); }
        }

        /// <summary>
        /// Read under the key exactly as spelled; the spelling of the literal decides whether the
        /// entry is found.
        /// </summary>
        public string account_msgNotReconizeTitle
        {
            get { return _resourceManager.GetString("account_msgNotReconizeTitle"); }
        }

        /// <summary>
        /// Returns stored text only; any percentage value is produced elsewhere.
        /// </summary>
        public string account_percentSpace
        {
            get { return _resourceManager.GetString("account_percentSpace"); }
        }

        /// <summary>
        /// The doWithError, doWithSuccess and doWithWarning suffixes recur for backup_, restore_,
        /// update_ and other prefixes; every combination is its own key, so there is no shared
        /// entry that they fall back to.
        /// </summary>
        public string backup_doWithError
        {
            get { return _resourceManager.GetString("backup_doWithError"); }
        }

        public string backup_doWithSuccess
        {
            get { return _resourceManager.GetString("backup_doWithSuccess"); }
        }

        public string backup_doWithWarning
        {
            get { return _resourceManager.GetString("backup_doWithWarning"); }
        }

        public string backup_migration
        {
            get { return _resourceManager.GetString("backup_migration"); }
        }

        public string backup_restore
        {
            get { return _resourceManager.GetString("backup_restore"); }
        }

        public string backup_save
        {
            get { return _resourceManager.GetString("backup_save"); }
        }

        public string backup_title
        {
            get { return _resourceManager.GetString("backup_title"); }
        }

        /// <summary>
        /// dashboard_BackupQuestion uses a capital B after the underscore; the lookup is as
        /// written.
        /// </summary>
        public string dashboard_BackupQuestion
        {
            get { return _resourceManager.GetString("dashboard_BackupQuestion"); }
        }

        public string dashboard_noUpdate
        {
            get { return _resourceManager.GetString("dashboard_noUpdate"); }
        }

        public string dashboard_stopRestore
        {
            get { return _resourceManager.GetString("dashboard_stopRestore"); }
        }

        public string dashboard_stopSave
        {
            get { return _resourceManager.GetString("dashboard_stopSave"); }
        }

        public string dashboard_update
        {
            get { return _resourceManager.GetString("dashboard_update"); }
        }

        public string dashboard_updateInstallAffirmation
        {
            get { return _resourceManager.GetString("dashboard_updateInstallAffirmation"); }
        }

        public string dashboard_updateInstallQuestion
        {
            get { return _resourceManager.GetString("dashboard_updateInstallQuestion"); }
        }

        /// <summary>
        /// doc, img, vid and mus are four short keys spread over this part of the class; their text
        /// comes only from the resources.
        /// </summary>
        public string doc
        {
            get { return _resourceManager.GetString("doc"); }
        }

        /// <summary>
        /// error and Error_Title, declared much later, are different keys that differ in more than
        /// case.
        /// </summary>
        public string error
        {
            get { return _resourceManager.GetString("error"); }
        }

        public string error_appRestart
        {
            get { return _resourceManager.GetString("error_appRestart"); }
        }

        public string finish
        {
            get { return _resourceManager.GetString("finish"); }
        }

        public string img
        {
            get { return _resourceManager.GetString("img"); }
        }

        public string vid
        {
            get { return _resourceManager.GetString("vid"); }
        }

        /// <summary>
        /// The licence_reason_ and licence_suggestion_ pairs, each with ending and finished forms,
        /// are four separate lookups.
        /// </summary>
        public string licence_reason_ending
        {
            get { return _resourceManager.GetString("licence_reason_ending"); }
        }

        public string licence_reason_finished
        {
            get { return _resourceManager.GetString("licence_reason_finished"); }
        }

        public string licence_suggestion_ending
        {
            get { return _resourceManager.GetString("licence_suggestion_ending"); }
        }

        public string licence_suggestion_finished
        {
            get { return _resourceManager.GetString("licence_suggestion_finished"); }
        }

        /// <summary>
        /// login_badPassword and login_badPassword_workspace further down are distinct keys.
        /// </summary>
        public string login_badPassword
        {
            get { return _resourceManager.GetString("login_badPassword"); }
        }

        public string login_login
        {
            get { return _resourceManager.GetString("login_login"); }
        }

        public string login_password
        {
            get { return _resourceManager.GetString("login_password"); }
        }

        public string login_suspended_account
        {
            get { return _resourceManager.GetString("login_suspended_account"); }
        }

        public string manual_select
        {
            get { return _resourceManager.GetString("manual_select"); }
        }

        /// <summary>
        /// messageBox_cancel and messageBox_ok complete the messageBox_ set begun with
        /// messageBox_no and messageBox_yes near the top; each is resolved alone.
        /// </summary>
        public string messageBox_cancel
        {
            get { return _resourceManager.GetString("messageBox_cancel"); }
        }

        public string messageBox_ok
        {
            get { return _resourceManager.GetString("messageBox_ok"); }
        }

        public string mus
        {
            get { return _resourceManager.GetString("mus"); }
        }

        public string next
        {
            get { return _resourceManager.GetString("next"); }
        }

        public string passd_invalid
        {
            get { return _resourceManager.GetString("passd_invalid"); }
        }

        public string progression_hide
        {
            get { return _resourceManager.GetString("progression_hide"); }
        }

        public string reinstall_title
        {
            get { return _resourceManager.GetString("reinstall_title"); }
        }

        public string restore
        {
            get { return _resourceManager.GetString("restore"); }
        }

        /// <summary>
        /// restore_doWithError, restore_doWithSuccess and restore_doWithWarning mirror the backup_
        /// triple above but are separate entries.
        /// </summary>
        public string restore_doWithError
        {
            get { return _resourceManager.GetString("restore_doWithError"); }
        }

        public string restore_doWithSuccess
        {
            get { return _resourceManager.GetString("restore_doWithSuccess"); }
        }

        public string restore_doWithWarning
        {
            get { return _resourceManager.GetString("restore_doWithWarning"); }
        }

        /// <summary>
        /// schedule_allDays, schedule_allMonth and schedule_allWeek are three lookups; nothing here
        /// ties them to a scheduling value.
        /// </summary>
        public string schedule_allDays
        {
            get { return _resourceManager.GetString("schedule_allDays"); }
        }

        public string schedule_allMonth
        {
            get { return _resourceManager.GetString("schedule_allMonth"); }
        }

        public string schedule_allWeek
        {
            get { return _resourceManager.GetString("schedule_allWeek"); }
        }

        public string sync_synchronise
        {
            get { return _resourceManager.GetString("sync_synchronise"); }
        }

        public string to
        {
            get { return _resourceManager.GetString("to"); }
        }

        /// <summary>
        /// The getter returns no countdown; any time shown with this text is added by the caller.
        /// </summary>
        public string wait_reconnectionIn
        {
            get { return _resourceManager.GetString("wait_reconnectionIn"); }
        }

        public string error_networkErrorMessageTitle
        {
            get { return _resourceManager.GetString("error_networkErrorMessageTitle"); }
        }

        public string account_replaceBox
        {
            get { return _resourceManager.GetString("account_replaceBox"); }
        }

        public string close
        {
            get { return _resourceManager.GetString("close"); }
        }

        /// <summary>
        /// last_backup and lastBackup, declared much later, are two different keys.
        /// </summary>
        public string last_backup
        {
            get { return _resourceManager.GetString("last_backup"); }
        }

        /// <summary>
        /// backup_daytimeformat and backup_date_format are stored pattern texts; how they are
        /// applied to a date is up to the caller.
        /// </summary>
        public string backup_daytimeformat
        {
            get { return _resourceManager.GetString("backup_daytimeformat"); }
        }

        public string backup_date_format
        {
            get { return _resourceManager.GetString("backup_date_format"); }
        }

        public string restore_original_location
        {
            get { return _resourceManager.GetString("restore_original_location"); }
        }

        public string restore_location_select
        {
            get { return _resourceManager.GetString("restore_location_select"); }
        }

        /// <summary>
        /// A key whose text stands in for an empty value on screen; if the entry is missing the
        /// getter returns null, not an empty string.
        /// </summary>
        public string txt_none
        {
            get { return _resourceManager.GetString("txt_none"); }
        }

        public string browse
        {
            get { return _resourceManager.GetString("browse"); }
        }

        public string configure_options
        {
            get { return _resourceManager.GetString("configure_options"); }
        }

        /// <summary>
        /// login_connection_error, login_identify, login_authentification and
        /// login_encryption_error are separate keys read one at a time.
        /// </summary>
        public string login_connection_error
        {
            get { return _resourceManager.GetString("login_connection_error"); }
        }

        public string login_identify
        {
            get { return _resourceManager.GetString("login_identify"); }
        }

        public string login_authentification
        {
            get { return _resourceManager.GetString("login_authentification"); }
        }

        public string login_encryption_error
        {
            get { return _resourceManager.GetString("login_encryption_error"); }
        }

        public string previous
        {
            get { return _resourceManager.GetString("previous"); }
        }

        public string open_terminal
        {
            get { return _resourceManager.GetString("open_terminal"); }
        }

        public string search_search
        {
            get { return _resourceManager.GetString("search_search"); }
        }

        public string wait_connectionLost
        {
            get { return _resourceManager.GetString("wait_connectionLost"); }
        }

        /// <summary>
        /// All_SaveSets begins with capitals while all_files does not; each literal is matched with
        /// its exact casing.
        /// </summary>
        public string All_SaveSets
        {
            get { return _resourceManager.GetString("All_SaveSets"); }
        }

        public string all_files
        {
            get { return _resourceManager.GetString("all_files"); }
        }

        public string profiles_add
        {
            get { return _resourceManager.GetString("profiles_add"); }
        }

        public string profiles_pathnotassociated
        {
            get { return _resourceManager.GetString("profiles_pathnotassociated"); }
        }

        public string profiles_user
        {
            get { return _resourceManager.GetString("profiles_user"); }
        }

        /// <summary>
        /// encryption_mode_auto, encryption_mode_manual and encryption_mode_title are three
        /// independent entries.
        /// </summary>
        public string encryption_mode_auto
        {
            get { return _resourceManager.GetString("encryption_mode_auto"); }
        }

        public string encryption_mode_manual
        {
            get { return _resourceManager.GetString("encryption_mode_manual"); }
        }

        public string encryption_mode_title
        {
            get { return _resourceManager.GetString("encryption_mode_title"); }
        }

        public string encryption_passphrase
        {
            get { return _resourceManager.GetString("encryption_passphrase"); }
        }

        public string encryption_reset_passphrase
        {
            get { return _resourceManager.GetString("encryption_reset_passphrase"); }
        }

        /// <summary>
        /// The two halves of this message sit under two keys; if only one is translated, each falls
        /// back on its own, so the assembled text can mix languages.
        /// </summary>
        public string encryption_passphrase_forgotten_1
        {
            get { return _resourceManager.GetString("encryption_passphrase_forgotten_1"); }
        }

        public string encryption_passphrase_forgotten_2
        {
            get { return _resourceManager.GetString("encryption_passphrase_forgotten_2"); }
        }

        public string encryption_passphrase_error
        {
            get { return _resourceManager.GetString("encryption_passphrase_error"); }
        }

        public string encryption_passphrase_prompt
        {
            get { return _resourceManager.GetString("encryption_passphrase_prompt"); }
        }

        public string encryption_confirm_passphrase_prompt
        {
            get { return _resourceManager.GetString("encryption_confirm_passphrase_prompt"); }
        }

        public string encryption_passphrase_restrictions
        {
            get { return _resourceManager.GetString("encryption_passphrase_restrictions"); }
        }

        public string encryption_passphrase_title
        {
            get { return _resourceManager.GetString("encryption_passphrase_title"); }
        }

        public string encryption_selection
        {
            get { return _resourceManager.GetString("encryption_selection"); }
        }

        /// <summary>
        /// backup_title_format, restore_title_format and Sync_title_format return patterns; the
        /// values that fill them come from the caller.
        /// </summary>
        public string backup_title_format
        {
            get { return _resourceManager.GetString("backup_title_format"); }
        }

        public string restore_title_format
        {
            get { return _resourceManager.GetString("restore_title_format"); }
        }

        public string credentials_required_for
        {
            get { return _resourceManager.GetString("credentials_required_for"); }
        }

        public string enter_new_credentials
        {
            get { return _resourceManager.GetString("enter_new_credentials"); }
        }

        public string use_existing_credentials
        {
            get { return _resourceManager.GetString("use_existing_credentials"); }
        }

        public string saveSet_NameMatchingExpression
        {
            get { return _resourceManager.GetString("saveSet_NameMatchingExpression"); }
        }

        public string display_last_report
        {
            get { return _resourceManager.GetString("display_last_report"); }
        }

        public string proxy
        {
            get { return _resourceManager.GetString("proxy"); }
        }

        public string wizard_create
        {
            get { return _resourceManager.GetString("wizard_create"); }
        }

        /// <summary>
        /// The message and its _title companion are fetched separately, as with the other title
        /// pairs.
        /// </summary>
        public string cant_launch_task_whileOnBattery
        {
            get { return _resourceManager.GetString("cant_launch_task_whileOnBattery"); }
        }

        public string cant_launch_task_whileOnBattery_title
        {
            get { return _resourceManager.GetString("cant_launch_task_whileOnBattery_title"); }
        }

        public string planification_task_time_error
        {
            get { return _resourceManager.GetString("planification_task_time_error"); }
        }

        public string planification_task_time_error_title
        {
            get { return _resourceManager.GetString("planification_task_time_error_title"); }
        }

        public string create_saveset_failed
        {
            get { return _resourceManager.GetString("create_saveset_failed"); }
        }

        public string create_saveset_failed_title
        {
            get { return _resourceManager.GetString("create_saveset_failed_title"); }
        }

        /// <summary>
        /// Read with its mixed casing exactly as written.
        /// </summary>
        public string FullReport_FileStateInvalidFile
        {
            get { return _resourceManager.GetString("FullReport_FileStateInvalidFile"); }
        }

        public string retrieve_database_error
        {
            get { return _resourceManager.GetString("retrieve_database_error"); }
        }

        public string retrieve_database_error_title
        {
            get { return _resourceManager.GetString("retrieve_database_error_title"); }
        }

        public string networkLimitation_DontAskAgain
        {
            get { return _resourceManager.GetString("networkLimitation_DontAskAgain"); }
        }

        /// <summary>
        /// configuration_temppath, select_temppath, temppath_error_title and temppath_must_be_local
        /// are four entries.
        /// </summary>
        public string configuration_temppath
        {
            get { return _resourceManager.GetString("configuration_temppath"); }
        }

        public string select_temppath
        {
            get { return _resourceManager.GetString("select_temppath"); }
        }

        public string temppath_error_title
        {
            get { return _resourceManager.GetString("temppath_error_title"); }
        }

        public string temppath_must_be_local
        {
            get { return _resourceManager.GetString("temppath_must_be_local"); }
        }

        public string backup_in_progress_title
        {
            get { return _resourceManager.GetString("backup_in_progress_title"); }
        }

        public string restore_in_progress_title
        {
            get { return _resourceManager.GetString("restore_in_progress_title"); }
        }

        public string cancel_title
        {
            get { return _resourceManager.GetString("cancel_title"); }
        }
        /// <summary>
        /// Declared without a blank line after cancel_title; spacing has no effect.
        /// </summary>
        public string transfers_description
        {
            get { return _resourceManager.GetString("transfers_description"); }
        }

        /// <summary>
        /// The transfers_progress_ keys come back as raw text; any counts or sizes are substituted
        /// by the caller.
        /// </summary>
        public string transfers_progress_sent
        {
            get { return _resourceManager.GetString("transfers_progress_sent"); }
        }

        public string transfers_progress_received
        {
            get { return _resourceManager.GetString("transfers_progress_received"); }
        }

        public string transfers_progress_filestosave
        {
            get { return _resourceManager.GetString("transfers_progress_filestosave"); }
        }

        public string transfers_progress_filestorestore
        {
            get { return _resourceManager.GetString("transfers_progress_filestorestore"); }
        }

        public string transfers_progress_elapsed
        {
            get { return _resourceManager.GetString("transfers_progress_elapsed"); }
        }

        public string transfers_calculating_totalsize
        {
            get { return _resourceManager.GetString("transfers_calculating_totalsize"); }
        }

        /// <summary>
        /// The wizard_header_ keys are independent of the wizard_ keys without header_, even where
        /// the rest of the name matches.
        /// </summary>
        public string wizard_header_newsavesetname
        {
            get { return _resourceManager.GetString("wizard_header_newsavesetname"); }
        }

        public string wizard_header_savesetselection
        {
            get { return _resourceManager.GetString("wizard_header_savesetselection"); }
        }

        public string wizard_header_newsavesetoptions
        {
            get { return _resourceManager.GetString("wizard_header_newsavesetoptions"); }
        }

        public string wizard_header_newsavesetplan
        {
            get { return _resourceManager.GetString("wizard_header_newsavesetplan"); }
        }

        public string wizard_header_newsavesetselection
        {
            get { return _resourceManager.GetString("wizard_header_newsavesetselection"); }
        }

        public string wizard_header_storagetype
        {
            get { return _resourceManager.GetString("wizard_header_storagetype"); }
        }
        /// <summary>
        /// Follows wizard_header_storagetype directly; declaration order is irrelevant to the
        /// lookup.
        /// </summary>
        public string wizard_backup_offline
        {
            get { return _resourceManager.GetString("wizard_backup_offline"); }
        }

        public string wizard_createnewsaveset
        {
            get { return _resourceManager.GetString("wizard_createnewsaveset"); }
        }

        public string networkConnected_BackupQuestion
        {
            get { return _resourceManager.GetString("networkConnected_BackupQuestion"); }
        }

        public string unavailable_during_transfer
        {
            get { return _resourceManager.GetString("unavailable_during_transfer"); }
        }
        /// <summary>
        /// backup_filter_not_done, backup_filter_complete and backup_filter_failed are three
        /// lookups, with no state chosen here.
        /// </summary>
        public string backup_filter_not_done
        {
            get { return _resourceManager.GetString("backup_filter_not_done"); }
        }

        public string backup_filter_complete
        {
            get { return _resourceManager.GetString("backup_filter_complete"); }
        }

        public string backup_filter_failed
        {
            get { return _resourceManager.GetString("backup_filter_failed"); }
        }

        public string remote_host_unreachable
        {
            get { return _resourceManager.GetString("remote_host_unreachable"); }
        }

        public string web_interface
        {
            get { return _resourceManager.GetString("web_interface"); }
        }

        public string newschedule_title
        {
            get { return _resourceManager.GetString("newschedule_title"); }
        }

        public string lastdayofmonth
        {
            get { return _resourceManager.GetString("lastdayofmonth"); }
        }

        public string schedule_backup
        {
            get { return _resourceManager.GetString("schedule_backup"); }
        }

        public string schedule_addtask
        {
            get { return _resourceManager.GetString("schedule_addtask"); }
        }

        public string schedule_modifytask
        {
            get { return _resourceManager.GetString("schedule_modifytask"); }
        }

        public string schedule_deletetask
        {
            get { return _resourceManager.GetString("schedule_deletetask"); }
        }

        public string schedule_task_type
        {
            get { return _resourceManager.GetString("schedule_task_type"); }
        }

        public string schedule_task_span
        {
            get { return _resourceManager.GetString("schedule_task_span"); }
        }

        public string schedule_task_status
        {
            get { return _resourceManager.GetString("schedule_task_status"); }
        }

        /// <summary>
        /// schedule_day_summary_format and schedule_month_summary_format are patterns returned
        /// unformatted.
        /// </summary>
        public string schedule_day_summary_format
        {
            get { return _resourceManager.GetString("schedule_day_summary_format"); }
        }

        public string schedule_month_summary_format
        {
            get { return _resourceManager.GetString("schedule_month_summary_format"); }
        }

        public string schedule_noplanning
        {
            get { return _resourceManager.GetString("schedule_noplanning"); }
        }

        public string status
        {
            get { return _resourceManager.GetString("status"); }
        }

        public string path
        {
            get { return _resourceManager.GetString("path"); }
        }

        public string datetime
        {
            get { return _resourceManager.GetString("datetime"); }
        }

        public string filename
        {
            get { return _resourceManager.GetString("filename"); }
        }

        public string directory
        {
            get { return _resourceManager.GetString("directory"); }
        }

        /// <summary>
        /// The separator comes from the resources rather than being written as a literal in calling
        /// code, so it can differ by culture; like any other key it reads as null if the entry is
        /// absent.
        /// </summary>
        public string colon_separator
        {
            get { return _resourceManager.GetString("colon_separator"); }
        }

        public string summary
        {
            get { return _resourceManager.GetString("summary"); }
        }

        public string backup_offline_disk_not_found
        {
            get { return _resourceManager.GetString("backup_offline_disk_not_found"); }
        }
        public string filters
        {
            get { return _resourceManager.GetString("filters"); }
        }

        /// <summary>
        /// The backuptest_ prefix differs from the backup_test_ prefix used further down; they are
        /// separate sets of keys.
        /// </summary>
        public string backuptest_stopTest
        {
            get { return _resourceManager.GetString("backuptest_stopTest"); }
        }

        public string backuptest_quickTest
        {
            get { return _resourceManager.GetString("backuptest_quickTest"); }
        }

        public string backuptest_completeTest
        {
            get { return _resourceManager.GetString("backuptest_completeTest"); }
        }

        public string backuptest_createSaveSet
        {
            get { return _resourceManager.GetString("backuptest_createSaveSet"); }
        }

        public string backuptest_createSaveSet_desc
        {
            get { return _resourceManager.GetString("backuptest_createSaveSet_desc"); }
        }

        /// <summary>
        /// Each backuptest_ step has a label key and some have a _desc key;
        /// backuptest_backupFile_desc, for example, is shared by name with no step key of the same
        /// stem.
        /// </summary>
        public string backuptest_backupSmallFile
        {
            get { return _resourceManager.GetString("backuptest_backupSmallFile"); }
        }

        public string backuptest_backupFile_desc
        {
            get { return _resourceManager.GetString("backuptest_backupFile_desc"); }
        }

        public string backuptest_restoreSmallFile
        {
            get { return _resourceManager.GetString("backuptest_restoreSmallFile"); }
        }

        public string backuptest_restoreFile_desc
        {
            get { return _resourceManager.GetString("backuptest_restoreFile_desc"); }
        }

        public string backuptest_compareSmallFile
        {
            get { return _resourceManager.GetString("backuptest_compareSmallFile"); }
        }

        public string backuptest_compareFile_desc
        {
            get { return _resourceManager.GetString("backuptest_compareFile_desc"); }
        }

        public string backuptest_backupLargeFile
        {
            get { return _resourceManager.GetString("backuptest_backupLargeFile"); }
        }

        public string backuptest_restoreLargeFile
        {
            get { return _resourceManager.GetString("backuptest_restoreLargeFile"); }
        }

        public string backuptest_compareLargeFile
        {
            get { return _resourceManager.GetString("backuptest_compareLargeFile"); }
        }

        public string backuptest_deleteSaveSet
        {
            get { return _resourceManager.GetString("backuptest_deleteSaveSet"); }
        }

        public string backuptest_deleteSaveSet_desc
        {
            get { return _resourceManager.GetString("backuptest_deleteSaveSet_desc"); }
        }

        public string backuptest_title
        {
            get { return _resourceManager.GetString("backuptest_title"); }
        }

        /// <summary>
        /// backup_date_description_format and backup_date_specific_version_format are two patterns;
        /// any dates they show are filled in by the caller.
        /// </summary>
        public string backup_date_description_format
        {
            get { return _resourceManager.GetString("backup_date_description_format"); }
        }

        public string backup_date_specific_version_format
        {
            get { return _resourceManager.GetString("backup_date_specific_version_format"); }
        }

        public string add_network_location
        {
            get { return _resourceManager.GetString("add_network_location"); }
        }

        public string invalid_network_location_title
        {
            get { return _resourceManager.GetString("invalid_network_location_title"); }
        }

        public string invalid_network_location
        {
            get { return _resourceManager.GetString("invalid_network_location"); }
        }

        /// <summary>
        /// backup_test_title here and backuptest_title above are two entries.
        /// </summary>
        public string backup_test_title
        {
            get { return _resourceManager.GetString("backup_test_title"); }
        }

        public string backup_test_description
        {
            get { return _resourceManager.GetString("backup_test_description"); }
        }

        public string backup_test_Success
        {
            get { return _resourceManager.GetString("backup_test_Success"); }
        }

        /// <summary>
        /// backup_test_Fail1 and backup_test_Fail2 are two keys. If a caller joins them, each half
        /// falls back separately.
        /// </summary>
        public string backup_test_Fail1
        {
            get { return _resourceManager.GetString("backup_test_Fail1"); }
        }

        public string backup_test_Fail2
        {
            get { return _resourceManager.GetString("backup_test_Fail2"); }
        }
        public string saveset_priority
        {
            get { return _resourceManager.GetString("saveset_priority"); }
        }

        public string stateform_conservefiles
        {
            get { return _resourceManager.GetString("stateform_conservefiles"); }
        }

        public string filestorestore
        {
            get { return _resourceManager.GetString("filestorestore"); }
        }
        /// <summary>
        /// Declared between two properties with no blank line; layout does not matter to the
        /// lookups.
        /// </summary>
        public string backuptest_Notice
        {
            get { return _resourceManager.GetString("backuptest_Notice"); }
        }
        public string schedule_plan_error_title
        {
            get { return _resourceManager.GetString("schedule_plan_error_title"); }
        }

        public string schedule_plan_error
        {
            get { return _resourceManager.GetString("schedule_plan_error"); }
        }
        /// <summary>
        /// downloading_update and error_launching_update return stored text; nothing here reads the
        /// state of any update.
        /// </summary>
        public string downloading_update
        {
            get { return _resourceManager.GetString("downloading_update"); }
        }

        public string error_launching_update
        {
            get { return _resourceManager.GetString("error_launching_update"); }
        }
        public string connection_lost_event
        {
            get { return _resourceManager.GetString("connection_lost_event"); }
        }

        public string connection_restored_event
        {
            get { return _resourceManager.GetString("connection_restored_event"); }
        }
        /// <summary>
        /// update_doWithSuccess, update_doWithError and update_doWithWarning repeat the doWithX
        /// suffix pattern with their own entries.
        /// </summary>
        public string update_doWithSuccess
        {
            get { return _resourceManager.GetString("update_doWithSuccess"); }
        }

        public string update_doWithError
        {
            get { return _resourceManager.GetString("update_doWithError"); }
        }

        public string update_doWithWarning
        {
            get { return _resourceManager.GetString("update_doWithWarning"); }
        }

        public string install_doWithSuccess
        {
            get { return _resourceManager.GetString("install_doWithSuccess"); }
        }
        public string display_all
        {
            get { return _resourceManager.GetString("display_all"); }
        }
        /// <summary>
        /// The ApplicationEventType_ keys continue later with Renamed, Modified and several
        /// ConsoleAction names. Each getter is fixed, so code that derives a key from an event kind
        /// must use the indexer with the same Prefix_Name literal and receives null for any name
        /// not in the resources.
        /// </summary>
        public string ApplicationEventType_Creation
        {
            get { return _resourceManager.GetString("ApplicationEventType_Creation"); }
        }

        public string ApplicationEventType_Backup
        {
            get { return _resourceManager.GetString("ApplicationEventType_Backup"); }
        }

        public string ApplicationEventType_Restore
        {
            get { return _resourceManager.GetString("ApplicationEventType_Restore"); }
        }

        public string ApplicationEventType_Deletion
        {
            get { return _resourceManager.GetString("ApplicationEventType_Deletion"); }
        }

        public string ApplicationEventType_Update
        {
            get { return _resourceManager.GetString("ApplicationEventType_Update"); }
        }

        public string ApplicationEventType_ImportConfiguration
        {
            get { return _resourceManager.GetString("ApplicationEventType_ImportConfiguration"); }
        }

        public string ApplicationEventType_NetworkConnection
        {
            get { return _resourceManager.GetString("ApplicationEventType_NetworkConnection"); }
        }

        public string ApplicationEventType_ReportUpload
        {
            get { return _resourceManager.GetString("ApplicationEventType_ReportUpload"); }
        }

        public string ApplicationEventType_ReportDownload
        {
            get { return _resourceManager.GetString("ApplicationEventType_ReportDownload"); }
        }

        public string ApplicationEventType_Install
        {
            get { return _resourceManager.GetString("ApplicationEventType_Install"); }
        }

        public string ApplicationEventType_Synchro
        {
            get { return _resourceManager.GetString("ApplicationEventType_Synchro"); }
        }
        /// <summary>
        /// Declared with no blank line after ApplicationEventType_Synchro; the layout does not
        /// affect anything.
        /// </summary>
        public string ApplicationEventType_DeleteSnapshot
        {
            get { return _resourceManager.GetString("ApplicationEventType_DeleteSnapshot"); }
        }
        /// <summary>
        /// reportupload_doWithError and reportdownload_doWithError are separate keys from
        /// report_error and report_warning near the end of the class.
        /// </summary>
        public string reportupload_doWithError
        {
            get { return _resourceManager.GetString("reportupload_doWithError"); }
        }

        public string reportdownload_doWithError
        {
            get { return _resourceManager.GetString("reportdownload_doWithError"); }
        }

        public string addsaveset_doWithError
        {
            get { return _resourceManager.GetString("addsaveset_doWithError"); }
        }

        public string addsaveset_doWithSuccess
        {
            get { return _resourceManager.GetString("addsaveset_doWithSuccess"); }
        }
        public string manual_backup_during_standby_period
        {
            get { return _resourceManager.GetString("manual_backup_during_standby_period"); }
        }

        public string confirm_operation_not_complete
        {
            get { return _resourceManager.GetString("confirm_operation_not_complete"); }
        }

        /// <summary>
        /// The account_ list and button keys here are independent of the account_ keys declared
        /// earlier.
        /// </summary>
        public string account_listComputer
        {
            get { return _resourceManager.GetString("account_listComputer"); }
        }

        public string account_warningDelete
        {
            get { return _resourceManager.GetString("account_warningDelete"); }
        }

        /// <summary>
        /// txt_help_accountview and txt_help_accountviewEmpty are two entries, so an empty list and
        /// a filled one read different keys.
        /// </summary>
        public string txt_help_accountview
        {
            get { return _resourceManager.GetString("txt_help_accountview"); }
        }

        public string txt_help_accountviewEmpty
        {
            get { return _resourceManager.GetString("txt_help_accountviewEmpty"); }
        }

        public string account_accessAccountButton
        {
            get { return _resourceManager.GetString("account_accessAccountButton"); }
        }

        public string account_addButton
        {
            get { return _resourceManager.GetString("account_addButton"); }
        }

        public string account_deleteButton
        {
            get { return _resourceManager.GetString("account_deleteButton"); }
        }

        public string select_computerName
        {
            get { return _resourceManager.GetString("select_computerName"); }
        }

        public string command_validate
        {
            get { return _resourceManager.GetString("command_validate"); }
        }

        public string select_all
        {
            get { return _resourceManager.GetString("select_all"); }
        }

        public string access_denied
        {
            get { return _resourceManager.GetString("access_denied"); }
        }
        /// <summary>
        /// unreachable_location and unreachable_location_description are separate lookups.
        /// </summary>
        public string unreachable_location
        {
            get { return _resourceManager.GetString("unreachable_location"); }
        }

        public string unreachable_location_description
        {
            get { return _resourceManager.GetString("unreachable_location_description"); }
        }

        public string deselect_unreachable_locations
        {
            get { return _resourceManager.GetString("deselect_unreachable_locations"); }
        }

        public string caps_lock_on
        {
            get { return _resourceManager.GetString("caps_lock_on"); }
        }

        /// <summary>
        /// caps_lock_on_description1 and caps_lock_on_description2 are two numbered keys, read one
        /// by one rather than as a list.
        /// </summary>
        public string caps_lock_on_description1
        {
            get { return _resourceManager.GetString("caps_lock_on_description1"); }
        }

        public string caps_lock_on_description2
        {
            get { return _resourceManager.GetString("caps_lock_on_description2"); }
        }

        public string browseSaveSet
        {
            get { return _resourceManager.GetString("browseSaveSet"); }
        }

        public string browseSaveSet_title
        {
            get { return _resourceManager.GetString("browseSaveSet_title"); }
        }

        public string options_starttime
        {
            get { return _resourceManager.GetString("options_starttime"); }
        }

        public string configuration_executionoptions
        {
            get { return _resourceManager.GetString("configuration_executionoptions"); }
        }
        /// <summary>
        /// password_not_complex_enough and password_special_chars return plain text; no check on a
        /// password is made here.
        /// </summary>
        public string password_not_complex_enough
        {
            get { return _resourceManager.GetString("password_not_complex_enough"); }
        }

        public string password_special_chars
        {
            get { return _resourceManager.GetString("password_special_chars"); }
        }
        public string analyse_selection
        {
            get { return _resourceManager.GetString("analyse_selection"); }
        }

        public string selection_analyzing
        {
            get { return _resourceManager.GetString("selection_analyzing"); }
        }

        public string selection_analyzer
        {
            get { return _resourceManager.GetString("selection_analyzer"); }
        }

        public string analysis_column_action
        {
            get { return _resourceManager.GetString("analysis_column_action"); }
        }

        /// <summary>
        /// SaveSetStorageType_Local and SaveSetStorageType_Online are separate from the plain local
        /// and online keys that follow.
        /// </summary>
        public string SaveSetStorageType_Local
        {
            get { return _resourceManager.GetString("SaveSetStorageType_Local"); }
        }

        public string SaveSetStorageType_Online
        {
            get { return _resourceManager.GetString("SaveSetStorageType_Online"); }
        }

        public string local
        {
            get { return _resourceManager.GetString("local"); }
        }

        public string online
        {
            get { return _resourceManager.GetString("online"); }
        }

        /// <summary>
        /// storage_online, storage_local_bmr and storage_local are three distinct entries.
        /// </summary>
        public string storage_online
        {
            get { return _resourceManager.GetString("storage_online"); }
        }

        public string storage_local_bmr
        {
            get { return _resourceManager.GetString("storage_local_bmr"); }
        }

        public string storage_local
        {
            get { return _resourceManager.GetString("storage_local"); }
        }

        public string storage_location_question
        {
            get { return _resourceManager.GetString("storage_location_question"); }
        }

        public string storage_free_space
        {
            get { return _resourceManager.GetString("storage_free_space"); }
        }

        public string storage_used_space
        {
            get { return _resourceManager.GetString("storage_used_space"); }
        }

        /// <summary>
        /// Returns stored text only; any numbers shown with it are supplied elsewhere.
        /// </summary>
        public string storage_free_space_subscription
        {
            get { return _resourceManager.GetString("storage_free_space_subscription"); }
        }

        public string storage_location_description
        {
            get { return _resourceManager.GetString("storage_location_description"); }
        }

        public string storage_location_pathnotset
        {
            get { return _resourceManager.GetString("storage_location_pathnotset"); }
        }

        /// <summary>
        /// selection_name_rule1 to selection_name_rule10 are ten separate properties, not a list. A
        /// loop over rule numbers has to use the indexer with names such as "selection_name_rule" +
        /// 3, and an eleventh rule needs its own resource entry.
        /// </summary>
        public string selection_name_rule1
        {
            get { return _resourceManager.GetString("selection_name_rule1"); }
        }

        public string selection_name_rule2
        {
            get { return _resourceManager.GetString("selection_name_rule2"); }
        }

        public string selection_name_rule3
        {
            get { return _resourceManager.GetString("selection_name_rule3"); }
        }

        public string selection_name_rule4
        {
            get { return _resourceManager.GetString("selection_name_rule4"); }
        }

        /// <summary>
        /// An extra key alongside rule4, with its own text; the numbering elsewhere in the series
        /// is unaffected.
        /// </summary>
        public string selection_name_rule4_video
        {
            get { return _resourceManager.GetString("selection_name_rule4_video"); }
        }

        public string selection_name_rule5
        {
            get { return _resourceManager.GetString("selection_name_rule5"); }
        }

        public string selection_name_rule6
        {
            get { return _resourceManager.GetString("selection_name_rule6"); }
        }

        public string selection_name_rule7
        {
            get { return _resourceManager.GetString("selection_name_rule7"); }
        }

        public string selection_name_rule8
        {
            get { return _resourceManager.GetString("selection_name_rule8"); }
        }

        public string selection_name_rule9
        {
            get { return _resourceManager.GetString("selection_name_rule9"); }
        }

        public string selection_name_rule10
        {
            get { return _resourceManager.GetString("selection_name_rule10"); }
        }

        /// <summary>
        /// selection_tooltip_rule1 to selection_tooltip_rule10 pair by number with the name keys
        /// above, but nothing here enforces that pairing; a tooltip with no entry reads as null.
        /// </summary>
        public string selection_tooltip_rule1
        {
            get { return _resourceManager.GetString("selection_tooltip_rule1"); }
        }

        public string selection_tooltip_rule2
        {
            get { return _resourceManager.GetString("selection_tooltip_rule2"); }
        }

        public string selection_tooltip_rule3
        {
            get { return _resourceManager.GetString("selection_tooltip_rule3"); }
        }

        public string selection_tooltip_rule4
        {
            get { return _resourceManager.GetString("selection_tooltip_rule4"); }
        }

        public string selection_tooltip_rule5
        {
            get { return _resourceManager.GetString("selection_tooltip_rule5"); }
        }

        public string selection_tooltip_rule6
        {
            get { return _resourceManager.GetString("selection_tooltip_rule6"); }
        }

        public string selection_tooltip_rule7
        {
            get { return _resourceManager.GetString("selection_tooltip_rule7"); }
        }

        public string selection_tooltip_rule8
        {
            get { return _resourceManager.GetString("selection_tooltip_rule8"); }
        }

        public string selection_tooltip_rule9
        {
            get { return _resourceManager.GetString("selection_tooltip_rule9"); }
        }

        public string selection_tooltip_rule10
        {
            get { return _resourceManager.GetString("selection_tooltip_rule10"); }
        }

        /// <summary>
        /// load_saveset_error, analysis_error and analysis_error_title are independent entries.
        /// </summary>
        public string load_saveset_error
        {
            get { return _resourceManager.GetString("load_saveset_error"); }
        }

        public string analysis_error
        {
            get { return _resourceManager.GetString("analysis_error"); }
        }

        public string analysis_error_title
        {
            get { return _resourceManager.GetString("analysis_error_title"); }
        }

        public string local_storage_evaluating_necessary_space
        {
            get { return _resourceManager.GetString("local_storage_evaluating_necessary_space"); }
        }

        public string local_storage_not_enough_free_space
        {
            get { return _resourceManager.GetString("local_storage_not_enough_free_space"); }
        }

        public string backup_local_disk_not_found
        {
            get { return _resourceManager.GetString("backup_local_disk_not_found"); }
        }

        public string manual_selection
        {
            get { return _resourceManager.GetString("manual_selection"); }
        }

        public string import_existing_selection
        {
            get { return _resourceManager.GetString("import_existing_selection"); }
        }

        /// <summary>
        /// Returns the stored message only; no time is checked here.
        /// </summary>
        public string schedule_backup_time_out_of_range
        {
            get { return _resourceManager.GetString("schedule_backup_time_out_of_range"); }
        }

        public string storagetype
        {
            get { return _resourceManager.GetString("storagetype"); }
        }

        public string operation_result
        {
            get { return _resourceManager.GetString("operation_result"); }
        }

        public string analyse_warning
        {
            get { return _resourceManager.GetString("analyse_warning"); }
        }

        public string analyse_tooltip
        {
            get { return _resourceManager.GetString("analyse_tooltip"); }
        }

        /// <summary>
        /// Read under the key exactly as spelled.
        /// </summary>
        public string unkownFilterType
        {
            get { return _resourceManager.GetString("unkownFilterType"); }
        }

        public string group_deletion_error
        {
            get { return _resourceManager.GetString("group_deletion_error"); }
        }

        public string group_deletion_error_Title
        {
            get { return _resourceManager.GetString("group_deletion_error_Title"); }
        }

        public string select_folder_location
        {
            get { return _resourceManager.GetString("select_folder_location"); }
        }

        public string invalid_folder_location_title
        {
            get { return _resourceManager.GetString("invalid_folder_location_title"); }
        }

        public string invalid_folder_location
        {
            get { return _resourceManager.GetString("invalid_folder_location"); }
        }

        public string available_space
        {
            get { return _resourceManager.GetString("available_space"); }
        }

        public string low_free_space
        {
            get { return _resourceManager.GetString("low_free_space"); }
        }

        /// <summary>
        /// storage_space_already_used_format, storage_space_for_new_saveset_format and
        /// storage_space_overflow_format are patterns whose sizes are substituted by the caller.
        /// </summary>
        public string storage_space_already_used_format
        {
            get { return _resourceManager.GetString("storage_space_already_used_format"); }
        }

        public string storage_space_for_new_saveset_format
        {
            get { return _resourceManager.GetString("storage_space_for_new_saveset_format"); }
        }

        public string storage_space_overflow_format
        {
            get { return _resourceManager.GetString("storage_space_overflow_format"); }
        }

        public string filter_analyzer
        {
            get { return _resourceManager.GetString("filter_analyzer"); }
        }

        public string share
        {
            get { return _resourceManager.GetString("share"); }
        }

        public string deleting_file
        {
            get { return _resourceManager.GetString("deleting_file"); }
        }

        /// <summary>
        /// confirm_abort_backup and confirm_abort_restore pair with confirm_abort_sync further
        /// down; three keys.
        /// </summary>
        public string confirm_abort_backup
        {
            get { return _resourceManager.GetString("confirm_abort_backup"); }
        }

        public string confirm_abort_restore
        {
            get { return _resourceManager.GetString("confirm_abort_restore"); }
        }

        public string progression_reconnect
        {
            get { return _resourceManager.GetString("progression_reconnect"); }
        }

        public string msg_deletesaveset_reconfirm
        {
            get { return _resourceManager.GetString("msg_deletesaveset_reconfirm"); }
        }

        public string encryption_passphrasemismatcherror
        {
            get { return _resourceManager.GetString("encryption_passphrasemismatcherror"); }
        }

        public string encryption_checkpassphrase
        {
            get { return _resourceManager.GetString("encryption_checkpassphrase"); }
        }

        /// <summary>
        /// The transfere_ keys are read exactly as spelled; changing a literal would require
        /// changing the resource entry to match.
        /// </summary>
        public string transfere_pause
        {
            get { return _resourceManager.GetString("transfere_pause"); }
        }

        public string transfere_continuebackup
        {
            get { return _resourceManager.GetString("transfere_continuebackup"); }
        }

        public string transfere_continuerestore
        {
            get { return _resourceManager.GetString("transfere_continuerestore"); }
        }

        public string application_closewithpause
        {
            get { return _resourceManager.GetString("application_closewithpause"); }
        }

        /// <summary>
        /// export_config_ and import_config_ title, ok and ko keys are six separate entries.
        /// </summary>
        public string export_config_title
        {
            get { return _resourceManager.GetString("export_config_title"); }
        }

        public string export_config_ok
        {
            get { return _resourceManager.GetString("export_config_ok"); }
        }

        public string export_config_ko
        {
            get { return _resourceManager.GetString("export_config_ko"); }
        }

        public string import_config_title
        {
            get { return _resourceManager.GetString("import_config_title"); }
        }

        public string import_config_ok
        {
            get { return _resourceManager.GetString("import_config_ok"); }
        }

        public string import_config_ko
        {
            get { return _resourceManager.GetString("import_config_ko"); }
        }

        /// <summary>
        /// import_configuration_doWithSuccess and import_configuration_doWithError differ from
        /// import_config_ok and import_config_ko; four distinct keys.
        /// </summary>
        public string import_configuration_doWithSuccess
        {
            get { return _resourceManager.GetString("import_configuration_doWithSuccess"); }
        }

        public string import_configuration_doWithError
        {
            get { return _resourceManager.GetString("import_configuration_doWithError"); }
        }

        public string exportconfig
        {
            get { return _resourceManager.GetString("exportconfig"); }
        }

        public string importconfig
        {
            get { return _resourceManager.GetString("importconfig"); }
        }

        public string import_config_need_password_warning
        {
            get { return _resourceManager.GetString("import_config_need_password_warning"); }
        }

        public string backup_paused_title
        {
            get { return _resourceManager.GetString("backup_paused_title"); }
        }

        public string restore_paused_title
        {
            get { return _resourceManager.GetString("restore_paused_title"); }
        }

        public string import_export_config
        {
            get { return _resourceManager.GetString("import_export_config"); }
        }
        
        /// <summary>
        /// shell_add_to_saveset and shell_create_new_saveset are plain lookups; this getter plays
        /// no part in any menu registration.
        /// </summary>
        public string shell_add_to_saveset
        {
            get { return _resourceManager.GetString("shell_add_to_saveset"); }
        }
        
        public string shell_create_new_saveset
        {
            get { return _resourceManager.GetString("shell_create_new_saveset"); }
        }

        public string saveset_renamedto
        {
            get { return _resourceManager.GetString("saveset_renamedto"); }
        }

        public string saveset_modified
        {
            get { return _resourceManager.GetString("saveset_modified"); }
        }

        /// <summary>
        /// ApplicationEventType_Renamed and ApplicationEventType_Modified continue the
        /// ApplicationEventType_ set declared earlier.
        /// </summary>
        public string ApplicationEventType_Renamed
        {
            get { return _resourceManager.GetString("ApplicationEventType_Renamed"); }
        }

        public string ApplicationEventType_Modified
        {
            get { return _resourceManager.GetString("ApplicationEventType_Modified"); }
        }
        
        public string application_Shutdown_Title
        {
            get { return _resourceManager.GetString("application_Shutdown_Title"); }
        }
        public string shutdown_question
        {
            get { return _resourceManager.GetString("shutdown_question"); }
        }
        /// <summary>
        /// Returns the stored text only; no countdown value is kept in this class.
        /// </summary>
        public string shutdown_countdown
        {
            get { return _resourceManager.GetString("shutdown_countdown"); }
        }

        public string select_saveset_for_selection
        {
            get { return _resourceManager.GetString("select_saveset_for_selection"); }
        }
        public string error_shell_selection_title
        {
            get { return _resourceManager.GetString("error_shell_selection_title"); }
        }

        public string error_shell_selection
        {
            get { return _resourceManager.GetString("error_shell_selection"); }
        }

        /// <summary>
        /// SendReportOptions_AfterEachBackup and SendReportOptions_OnlyWhenErrorInBackup are two
        /// lookups; nothing here maps a setting to one of them.
        /// </summary>
        public string SendReportOptions_AfterEachBackup
        {
            get { return _resourceManager.GetString("SendReportOptions_AfterEachBackup"); }
        }

        public string SendReportOptions_OnlyWhenErrorInBackup
        {
            get { return _resourceManager.GetString("SendReportOptions_OnlyWhenErrorInBackup"); }
        }

        /// <summary>
        /// The report_result_ keys each have a fixed getter; a caller that picks one by a result
        /// name has to use the indexer and handle null for names with no entry.
        /// </summary>
        public string report_result_connection_lost_error
        {
            get { return _resourceManager.GetString("report_result_connection_lost_error"); }
        }

        public string report_result_authentication_failed
        {
            get { return _resourceManager.GetString("report_result_authentication_failed"); }
        }

        public string report_result_backup_failed_unknown_reason
        {
            get { return _resourceManager.GetString("report_result_backup_failed_unknown_reason"); }
        }

        public string report_result_restore_failed_unknown_reason
        {
            get { return _resourceManager.GetString("report_result_restore_failed_unknown_reason"); }
        }

        public string report_result_user_manual_stop
        {
            get { return _resourceManager.GetString("report_result_user_manual_stop"); }
        }

        public string report_result_connection_lost
        {
            get { return _resourceManager.GetString("report_result_connection_lost"); }
        }

        public string report_result_account_suspended
        {
            get { return _resourceManager.GetString("report_result_account_suspended"); }
        }

        public string report_result_computer_on_battery
        {
            get { return _resourceManager.GetString("report_result_computer_on_battery"); }
        }

        public string report_result_invalid_schedule
        {
            get { return _resourceManager.GetString("report_result_invalid_schedule"); }
        }

        public string report_result_ransomware_warning
        {
            get { return _resourceManager.GetString("report_result_ransomware_warning"); }
        }

        public string report_result_unauthorized_computer
        {
            get { return _resourceManager.GetString("report_result_unauthorized_computer"); }
        }

        public string report_result_empty_selection
        {
            get { return _resourceManager.GetString("report_result_empty_selection"); }
        }

        public string report_result_cannot_send_database
        {
            get { return _resourceManager.GetString("report_result_cannot_send_database"); }
        }

        /// <summary>
        /// backup_complete, backup_warning and backup_error differ from the backup_doWith keys;
        /// separate entries.
        /// </summary>
        public string backup_complete
        {
            get { return _resourceManager.GetString("backup_complete"); }
        }

        public string backup_warning
        {
            get { return _resourceManager.GetString("backup_warning"); }
        }

        public string backup_error
        {
            get { return _resourceManager.GetString("backup_error"); }
        }

        public string restore_complete
        {
            get { return _resourceManager.GetString("restore_complete"); }
        }

        public string restore_warning
        {
            get { return _resourceManager.GetString("restore_warning"); }
        }

        public string restore_error
        {
            get { return _resourceManager.GetString("restore_error"); }
        }

        public string delete_complete
        {
            get { return _resourceManager.GetString("delete_complete"); }
        }

        public string delete_error
        {
            get { return _resourceManager.GetString("delete_error"); }
        }

        public string select_saveset_configuration
        {
            get { return _resourceManager.GetString("select_saveset_configuration"); }
        }
        
        public string export_location_select
        {
            get { return _resourceManager.GetString("export_location_select"); }
        }
        
        public string import_location_select
        {
            get { return _resourceManager.GetString("import_location_select"); }
        }

        /// <summary>
        /// Read under the key exactly as spelled.
        /// </summary>
        public string search_to_big
        {
            get { return _resourceManager.GetString("search_to_big"); }
        }

        /// <summary>
        /// The _begin and _end halves are separate keys; each can fall back to a different culture
        /// on its own, and the caller places whatever goes between them.
        /// </summary>
        public string options_alert_retention_begin
        {
            get { return _resourceManager.GetString("options_alert_retention_begin"); }
        }

        public string options_alert_retention_end
        {
            get { return _resourceManager.GetString("options_alert_retention_end"); }
        }

        public string options_alert_retention_tooltip
        {
            get { return _resourceManager.GetString("options_alert_retention_tooltip"); }
        }

        public string options_alert_selection_deleted
        {
            get { return _resourceManager.GetString("options_alert_selection_deleted"); }
        }

        public string options_alert_selection_tooltip
        {
            get { return _resourceManager.GetString("options_alert_selection_tooltip"); }
        }

        public string options_alert_storage_begin
        {
            get { return _resourceManager.GetString("options_alert_storage_begin"); }
        }

        public string options_alert_storage_end
        {
            get { return _resourceManager.GetString("options_alert_storage_end"); }
        }

        public string options_alert_storage_tooltip
        {
            get { return _resourceManager.GetString("options_alert_storage_tooltip"); }
        }

        public string options_alert_automatic_analyze_begin
        {
            get { return _resourceManager.GetString("options_alert_automatic_analyze_begin"); }
        }

        public string options_alert_automatic_analyze_end
        {
            get { return _resourceManager.GetString("options_alert_automatic_analyze_end"); }
        }

        public string options_alert_automatic_analyze_tooltip
        {
            get { return _resourceManager.GetString("options_alert_automatic_analyze_tooltip"); }
        }

        /// <summary>
        /// options_alert_corrupted_disk and its _tooltip are two entries, as with the other alert
        /// pairs.
        /// </summary>
        public string options_alert_corrupted_disk
        {
            get { return _resourceManager.GetString("options_alert_corrupted_disk"); }
        }

        public string options_alert_corrupted_disk_tooltip
        {
            get { return _resourceManager.GetString("options_alert_corrupted_disk_tooltip"); }
        }

        public string options_alert_ransomware
        {
            get { return _resourceManager.GetString("options_alert_ransomware"); }
        }

        public string options_alert_ransomware_tooltip
        {
            get { return _resourceManager.GetString("options_alert_ransomware_tooltip"); }
        }

        public string warning
        {
            get { return _resourceManager.GetString("warning"); }
        }

        /// <summary>
        /// FileFilterTargetType_File, FileFilterTargetType_Directory and FileFilterTargetType_Any
        /// are three lookups with no value-to-key mapping here.
        /// </summary>
        public string FileFilterTargetType_File
        {
            get { return _resourceManager.GetString("FileFilterTargetType_File"); }
        }

        public string FileFilterTargetType_Directory
        {
            get { return _resourceManager.GetString("FileFilterTargetType_Directory"); }
        }

        public string FileFilterTargetType_Any
        {
            get { return _resourceManager.GetString("FileFilterTargetType_Any"); }
        }

        public string encryption_policy_error
        {
            get { return _resourceManager.GetString("encryption_policy_error"); }
        }

        public string report_result_invalid_temp_folder
        {
            get { return _resourceManager.GetString("report_result_invalid_temp_folder"); }
        }

        /// <summary>
        /// error_invalid_temp_folder, dialog_error_invalid_temp_folder and
        /// report_result_invalid_temp_folder are three separate entries.
        /// </summary>
        public string error_invalid_temp_folder
        {
            get { return _resourceManager.GetString("error_invalid_temp_folder"); }
        }

        public string dialog_error_invalid_temp_folder
        {
            get { return _resourceManager.GetString("dialog_error_invalid_temp_folder"); }
        }

        public string report_result_local_folder_not_found
        {
            get { return _resourceManager.GetString("report_result_local_folder_not_found"); }
        }

        public string report_result_local_snapshot_synchronisation
        {
            get { return _resourceManager.GetString("report_result_local_snapshot_synchronisation"); }
        }

        public string exclusion_selections
        {
            get { return _resourceManager.GetString("exclusion_selections"); }
        }

        /// <summary>
        /// The configuration_restrictedaccess keys are read independently; nothing here reflects
        /// whether restricted access is active.
        /// </summary>
        public string configuration_restrictedaccess
        {
            get { return _resourceManager.GetString("configuration_restrictedaccess"); }
        }

        public string configuration_restrictedaccessdescription
        {
            get { return _resourceManager.GetString("configuration_restrictedaccessdescription"); }
        }

        public string configuration_administrator_email
        {
            get { return _resourceManager.GetString("configuration_administrator_email"); }
        }

        public string administrator_email
        {
            get { return _resourceManager.GetString("administrator_email"); }
        }

        public string configuration_restrictedaccess_allow_backup
        {
            get { return _resourceManager.GetString("configuration_restrictedaccess_allow_backup"); }
        }

        public string configuration_restrictedaccess_allow_restore
        {
            get { return _resourceManager.GetString("configuration_restrictedaccess_allow_restore"); }
        }

        public string configuration_restrictedaccess_allow_backup_restore_description
        {
            get { return _resourceManager.GetString("configuration_restrictedaccess_allow_backup_restore_description"); }
        }

        public string configuration_activate_restricted_access
        {
            get { return _resourceManager.GetString("configuration_activate_restricted_access"); }
        }

        /// <summary>
        /// Read under the key exactly as spelled, as are restricted_access_desactivated and
        /// configuration_desactivate elsewhere.
        /// </summary>
        public string configuration_desactivate
        {
            get { return _resourceManager.GetString("configuration_desactivate"); }
        }

        public string configuration_modify_administrator_email
        {
            get { return _resourceManager.GetString("configuration_modify_administrator_email"); }
        }

        public string configuration_modify_administrator_lost_email
        {
            get { return _resourceManager.GetString("configuration_modify_administrator_lost_email"); }
        }

        public string configuration_modify_administrator_password
        {
            get { return _resourceManager.GetString("configuration_modify_administrator_password"); }
        }

        public string restricted_access_activated
        {
            get { return _resourceManager.GetString("restricted_access_activated"); }
        }

        public string restricted_access_desactivated
        {
            get { return _resourceManager.GetString("restricted_access_desactivated"); }
        }

        public string msexchange
        {
            get { return _resourceManager.GetString("msexchange"); }
        }

        public string configuration_modifiedinserver
        {
            get { return _resourceManager.GetString("configuration_modifiedinserver"); }
        }

        public string error_missingConfig
        {
            get { return _resourceManager.GetString("error_missingConfig"); }
        }

        /// <summary>
        /// snapshot_download_title, snapshot_downloading and snapshotdownload_doWithError use
        /// differing prefixes; each literal must match its resource entry exactly.
        /// </summary>
        public string snapshot_download_title
        {
            get { return _resourceManager.GetString("snapshot_download_title"); }
        }

        public string snapshot_downloading
        {
            get { return _resourceManager.GetString("snapshot_downloading"); }
        }

        public string snapshotdownload_doWithError
        {
            get { return _resourceManager.GetString("snapshotdownload_doWithError"); }
        }

        public string SoftwareVersion_Error
        {
            get { return _resourceManager.GetString("SoftwareVersion_Error"); }
        }
        /// <summary>
        /// Error_Title is separate from error and from every _title key.
        /// </summary>
        public string Error_Title
        {
            get { return _resourceManager.GetString("Error_Title"); }
        }

        public string transfers_progress_size_sent
        {
            get { return _resourceManager.GetString("transfers_progress_size_sent"); }
        }

        public string transfers_progress_size_received
        {
            get { return _resourceManager.GetString("transfers_progress_size_received"); }
        }

        public string scanned_files_to_restore
        {
            get { return _resourceManager.GetString("scanned_files_to_restore"); }
        }

        public string report_result_maintenance_mode
        {
            get { return _resourceManager.GetString("report_result_maintenance_mode"); }
        }

        /// <summary>
        /// restoration_disc, restoration_drive and restoration_drive_Tooltip are three independent
        /// entries.
        /// </summary>
        public string restoration_disc
        {
            get { return _resourceManager.GetString("restoration_disc"); }
        }

        public string restoration_drive
        {
            get { return _resourceManager.GetString("restoration_drive"); }
        }

        public string restoration_drive_Tooltip
        {
            get { return _resourceManager.GetString("restoration_drive_Tooltip"); }
        }

        public string end_offline_restoration_Message
        {
            get { return _resourceManager.GetString("end_offline_restoration_Message"); }
        }

        public string offline_restoration_error_backup_list
        {
            get { return _resourceManager.GetString("offline_restoration_error_backup_list"); }
        }

        public string offline_restoration_error_demand_id
        {
            get { return _resourceManager.GetString("offline_restoration_error_demand_id"); }
        }

        public string offline_restoration_error_Path
        {
            get { return _resourceManager.GetString("offline_restoration_error_Path"); }
        }

        public string change_backup_location
        {
            get { return _resourceManager.GetString("change_backup_location"); }
        }

        /// <summary>
        /// change_backup_location_error1 to error4 are four numbered keys, not a collection;
        /// choosing one by number means either these getters or the indexer.
        /// </summary>
        public string change_backup_location_error1
        {
            get { return _resourceManager.GetString("change_backup_location_error1"); }
        }

        public string change_backup_location_error2
        {
            get { return _resourceManager.GetString("change_backup_location_error2"); }
        }

        public string change_backup_location_error3
        {
            get { return _resourceManager.GetString("change_backup_location_error3"); }
        }

        public string change_backup_location_error4
        {
            get { return _resourceManager.GetString("change_backup_location_error4"); }
        }

        public string network_desc
        {
            get { return _resourceManager.GetString("network_desc"); }
        }

        /// <summary>
        /// The network_ keys return labels only; no adapter or address is read here.
        /// </summary>
        public string network_adapter
        {
            get { return _resourceManager.GetString("network_adapter"); }
        }

        public string network_automatic_ip
        {
            get { return _resourceManager.GetString("network_automatic_ip"); }
        }

        public string network_manual_ip
        {
            get { return _resourceManager.GetString("network_manual_ip"); }
        }

        public string network_ip_address
        {
            get { return _resourceManager.GetString("network_ip_address"); }
        }

        public string network_subnet_mask
        {
            get { return _resourceManager.GetString("network_subnet_mask"); }
        }

        public string network_default_gateway
        {
            get { return _resourceManager.GetString("network_default_gateway"); }
        }

        public string network_automatic_dns
        {
            get { return _resourceManager.GetString("network_automatic_dns"); }
        }

        public string network_manual_dns
        {
            get { return _resourceManager.GetString("network_manual_dns"); }
        }

        public string network_prefered_dns
        {
            get { return _resourceManager.GetString("network_prefered_dns"); }
        }

        public string network_alternate_dns
        {
            get { return _resourceManager.GetString("network_alternate_dns"); }
        }

        /// <summary>
        /// passphrase_title is separate from encryption_passphrase_title.
        /// </summary>
        public string passphrase_title
        {
            get { return _resourceManager.GetString("passphrase_title"); }
        }

        public string account_authentification
        {
            get { return _resourceManager.GetString("account_authentification"); }
        }

        public string data_selection
        {
            get { return _resourceManager.GetString("data_selection"); }
        }

        public string restore_in_progress
        {
            get { return _resourceManager.GetString("restore_in_progress"); }
        }

        public string destination_disk
        {
            get { return _resourceManager.GetString("destination_disk"); }
        }

        public string network_settings
        {
            get { return _resourceManager.GetString("network_settings"); }
        }

        public string restart_computer
        {
            get { return _resourceManager.GetString("restart_computer"); }
        }

        public string wizard_diskstobesaved
        {
            get { return _resourceManager.GetString("wizard_diskstobesaved"); }
        }

        /// <summary>
        /// Read under the key exactly as spelled.
        /// </summary>
        public string menuitem_createnewsbmraveset
        {
            get { return _resourceManager.GetString("menuitem_createnewsbmraveset"); }
        }

        public string freespaceondisk
        {
            get { return _resourceManager.GetString("freespaceondisk"); }
        }

        public string error_disk_size
        {
            get { return _resourceManager.GetString("error_disk_size"); }
        }

        public string error_no_disk_selected
        {
            get { return _resourceManager.GetString("error_no_disk_selected"); }
        }

        public string error_no_partition_selected
        {
            get { return _resourceManager.GetString("error_no_partition_selected"); }
        }

        public string error_no_driver_found
        {
            get { return _resourceManager.GetString("error_no_driver_found"); }
        }

        /// <summary>
        /// warn_erase_disk_1 and warn_erase_disk_2 are two halves under two keys, each with its own
        /// fallback.
        /// </summary>
        public string warn_erase_disk_1
        {
            get { return _resourceManager.GetString("warn_erase_disk_1"); }
        }

        public string warn_erase_disk_2
        {
            get { return _resourceManager.GetString("warn_erase_disk_2"); }
        }

        public string messageBox_confirm
        {
            get { return _resourceManager.GetString("messageBox_confirm"); }
        }

        public string device
        {
            get { return _resourceManager.GetString("device"); }
        }

        public string driver_status
        {
            get { return _resourceManager.GetString("driver_status"); }
        }

        /// <summary>
        /// preparation_trame, sending_trame and downloading_trame are read exactly as spelled.
        /// </summary>
        public string preparation_trame
        {
            get { return _resourceManager.GetString("preparation_trame"); }
        }

        public string sending_trame
        {
            get { return _resourceManager.GetString("sending_trame"); }
        }

        public string downloading_trame
        {
            get { return _resourceManager.GetString("downloading_trame"); }
        }

        public string scanFileToTransfert
        {
            get { return _resourceManager.GetString("scanFileToTransfert"); }
        }

        public string backup_finalisation
        {
            get { return _resourceManager.GetString("backup_finalisation"); }
        }

        public string restore_finalisation
        {
            get { return _resourceManager.GetString("restore_finalisation"); }
        }

        /// <summary>
        /// Initialize_Backup and Initialize_Restore begin with a capital letter, as does
        /// Initialize_Sync further down; the casing is part of each key.
        /// </summary>
        public string Initialize_Backup
        {
            get { return _resourceManager.GetString("Initialize_Backup"); }
        }

        public string Initialize_Restore
        {
            get { return _resourceManager.GetString("Initialize_Restore"); }
        }

        public string login_workspace
        {
            get { return _resourceManager.GetString("login_workspace"); }
        }

        public string confirm_remote_access
        {
            get { return _resourceManager.GetString("confirm_remote_access"); }
        }

        public string show_ip_adress
        {
            get { return _resourceManager.GetString("show_ip_adress"); }
        }

        /// <summary>
        /// Not the same key as login_forgotten_password declared earlier; the underscore and
        /// capital P make it a separate lookup.
        /// </summary>
        public string login_forgottenPassword
        {
            get { return _resourceManager.GetString("login_forgottenPassword"); }
        }

        public string report_result_restore_user_manual_stop
        {
            get { return _resourceManager.GetString("report_result_restore_user_manual_stop"); }
        }

        public string reboot_computer
        {
            get { return _resourceManager.GetString("reboot_computer"); }
        }

        public string disk_editor
        {
            get { return _resourceManager.GetString("disk_editor"); }
        }

        public string disk_editor_disclaimer
        {
            get { return _resourceManager.GetString("disk_editor_disclaimer"); }
        }

        /// <summary>
        /// backuptest_Mtu and backuptest_Mtu_desc extend the backuptest_ set declared earlier.
        /// </summary>
        public string backuptest_Mtu
        {
            get { return _resourceManager.GetString("backuptest_Mtu"); }
        }

        public string backuptest_Mtu_desc
        {
            get { return _resourceManager.GetString("backuptest_Mtu_desc"); }
        }
        /// <summary>
        /// backup_test_Success_Warning and backup_test_Success_Fail sit with no blank line between
        /// them; each is its own entry.
        /// </summary>
        public string backup_test_Success_Warning
        {
            get { return _resourceManager.GetString("backup_test_Success_Warning"); }
        }
        public string backup_test_Success_Fail
        {
            get { return _resourceManager.GetString("backup_test_Success_Fail"); }
        }

        /// <summary>
        /// The gpt_partition_ keys return labels only; no partition is inspected here.
        /// </summary>
        public string gpt_partition_recovery
        {
            get { return _resourceManager.GetString("gpt_partition_recovery"); }
        }

        public string gpt_partition_reserved
        {
            get { return _resourceManager.GetString("gpt_partition_reserved"); }
        }

        public string gpt_partition_system
        {
            get { return _resourceManager.GetString("gpt_partition_system"); }
        }

        public string repair
        {
            get { return _resourceManager.GetString("repair"); }
        }

        public string select_os
        {
            get { return _resourceManager.GetString("select_os"); }
        }

        public string repair_title_restore
        {
            get { return _resourceManager.GetString("repair_title_restore"); }
        }

        /// <summary>
        /// lastBackup and nextBackup differ from last_backup; separate keys.
        /// </summary>
        public string lastBackup
        {
            get { return _resourceManager.GetString("lastBackup"); }
        }

        public string nextBackup
        {
            get { return _resourceManager.GetString("nextBackup"); }
        }

        public string error_incompatible_firmware
        {
            get { return _resourceManager.GetString("error_incompatible_firmware"); }
        }
        
        public string restore_invalid_local_path
        {
            get { return _resourceManager.GetString("restore_invalid_local_path"); }
        }

        public string keyboard_language
        {
            get { return _resourceManager.GetString("keyboard_language"); }
        }

        public string operating_system_language
        {
            get { return _resourceManager.GetString("operating_system_language"); }
        }

        public string WarningOffline_BackupQuestion
        {
            get { return _resourceManager.GetString("WarningOffline_BackupQuestion"); }
        }

        public string usedStorage
        {
            get { return _resourceManager.GetString("usedStorage"); }
        }

        /// <summary>
        /// The Btn...Txt keys follow a naming style unlike the rest of the class; each literal is
        /// used as written.
        /// </summary>
        public string BtnSelectionModifyTxt
        {
            get { return _resourceManager.GetString("BtnSelectionModifyTxt"); }
        }

        public string BtnConfigureOptionsTxt
        {
            get { return _resourceManager.GetString("BtnConfigureOptionsTxt"); }
        }

        public string BtnPlanificationModifyTxt
        {
            get { return _resourceManager.GetString("BtnPlanificationModifyTxt"); }
        }

        public string Dashboard_EmptySelectionTxt
        {
            get { return _resourceManager.GetString("Dashboard_EmptySelectionTxt"); }
        }

        public string Dashboard_SaveFilesTxt
        {
            get { return _resourceManager.GetString("Dashboard_SaveFilesTxt"); }
        }

        public string Dashboard_BtnSaveTxt
        {
            get { return _resourceManager.GetString("Dashboard_BtnSaveTxt"); }
        }

        public string account_msgReAssociateComputer
        {
            get { return _resourceManager.GetString("account_msgReAssociateComputer"); }
        }

        public string saveSet_name
        {
            get { return _resourceManager.GetString("saveSet_name"); }
        }

        public string reinstall_restore_data
        {
            get { return _resourceManager.GetString("reinstall_restore_data"); }
        }

        public string msg_deleteComputer_reconfirm
        {
            get { return _resourceManager.GetString("msg_deleteComputer_reconfirm"); }
        }

        public string licence_rebuy
        {
            get { return _resourceManager.GetString("licence_rebuy"); }
        }

        /// <summary>
        /// The group_application_ keys include a _custom variant declared later; all are
        /// independent.
        /// </summary>
        public string group_application
        {
            get { return _resourceManager.GetString("group_application"); }
        }

        public string group_quick_access
        {
            get { return _resourceManager.GetString("group_quick_access"); }
        }

        public string group_application_navigator
        {
            get { return _resourceManager.GetString("group_application_navigator"); }
        }

        public string group_application_email
        {
            get { return _resourceManager.GetString("group_application_email"); }
        }

        public string group_application_server
        {
            get { return _resourceManager.GetString("group_application_server"); }
        }

        public string enter_new_network_location
        {
            get { return _resourceManager.GetString("enter_new_network_location"); }
        }

        public string network_location
        {
            get { return _resourceManager.GetString("network_location"); }
        }

        public string check_network_location
        {
            get { return _resourceManager.GetString("check_network_location"); }
        }

        public string explorer_exclusion_options
        {
            get { return _resourceManager.GetString("explorer_exclusion_options"); }
        }

        public string explorer_filter_options
        {
            get { return _resourceManager.GetString("explorer_filter_options"); }
        }

        public string selection_selectionOptions_description
        {
            get { return _resourceManager.GetString("selection_selectionOptions_description"); }
        }

        /// <summary>
        /// schedule_first to schedule_last are five separate keys; a caller that picks one by
        /// position must map the position to a key itself.
        /// </summary>
        public string schedule_day
        {
            get { return _resourceManager.GetString("schedule_day"); }
        }

        public string schedule_day_of_week
        {
            get { return _resourceManager.GetString("schedule_day_of_week"); }
        }

        public string schedule_first
        {
            get { return _resourceManager.GetString("schedule_first"); }
        }

        public string schedule_second
        {
            get { return _resourceManager.GetString("schedule_second"); }
        }

        public string schedule_third
        {
            get { return _resourceManager.GetString("schedule_third"); }
        }

        public string schedule_fourth
        {
            get { return _resourceManager.GetString("schedule_fourth"); }
        }

        public string schedule_last
        {
            get { return _resourceManager.GetString("schedule_last"); }
        }

        public string schedule_month_summary_dayofweek
        {
            get { return _resourceManager.GetString("schedule_month_summary_dayofweek"); }
        }

        /// <summary>
        /// The ConfigExport and ConfigImport keys begin with capitals; matching stays
        /// case-sensitive.
        /// </summary>
        public string ConfigExportSubtitle
        {
            get { return _resourceManager.GetString("ConfigExportSubtitle"); }
        }

        public string ConfigExportSaveSets
        {
            get { return _resourceManager.GetString("ConfigExportSaveSets"); }
        }

        public string ConfigExportGeneralConfig
        {
            get { return _resourceManager.GetString("ConfigExportGeneralConfig"); }
        }

        public string ConfigExportToolTip
        {
            get { return _resourceManager.GetString("ConfigExportToolTip"); }
        }

        public string ConfigExportToolTip2
        {
            get { return _resourceManager.GetString("ConfigExportToolTip2"); }
        }

        public string ConfigImportToolTip
        {
            get { return _resourceManager.GetString("ConfigImportToolTip"); }
        }

        public string ConfigImportSubtitle
        {
            get { return _resourceManager.GetString("ConfigImportSubtitle"); }
        }

        public string ConfigCustomApplicationExportToolTip
        {
            get { return _resourceManager.GetString("ConfigCustomApplicationExportToolTip"); }
        }

        /// <summary>
        /// Continued_planification_text, _Hour and _Minute are three lookups; any numbers shown
        /// with them come from the caller.
        /// </summary>
        public string Continued_planification_text
        {
            get { return _resourceManager.GetString("Continued_planification_text"); }
        }

        public string Continued_planification_Hour
        {
            get { return _resourceManager.GetString("Continued_planification_Hour"); }
        }

        public string Continued_planification_Minute
        {
            get { return _resourceManager.GetString("Continued_planification_Minute"); }
        }

        public string schedule_continuously
        {
            get { return _resourceManager.GetString("schedule_continuously"); }
        }

        public string Folder_not_found
        {
            get { return _resourceManager.GetString("Folder_not_found"); }
        }

        /// <summary>
        /// menuitem_disconnectedoptions and OptionMenuItem_DisconnectedMode are two different keys.
        /// </summary>
        public string menuitem_disconnectedoptions
        {
            get { return _resourceManager.GetString("menuitem_disconnectedoptions"); }
        }

        public string disconnectedoptions_auto_sync
        {
            get { return _resourceManager.GetString("disconnectedoptions_auto_sync"); }
        }

        public string disconnectedoptions_storage_path
        {
            get { return _resourceManager.GetString("disconnectedoptions_storage_path"); }
        }

        public string disconnectedoptions_storage_quota
        {
            get { return _resourceManager.GetString("disconnectedoptions_storage_quota"); }
        }

        public string configuration_disconnectedtitle
        {
            get { return _resourceManager.GetString("configuration_disconnectedtitle"); }
        }

        public string configuration_disconnectedinfo
        {
            get { return _resourceManager.GetString("configuration_disconnectedinfo"); }
        }

        public string local_folder_not_writable
        {
            get { return _resourceManager.GetString("local_folder_not_writable"); }
        }
        /// <summary>
        /// Follows local_folder_not_writable with no blank line; the layout has no effect.
        /// </summary>
        public string disconnected_configuration_title
        {
            get { return _resourceManager.GetString("disconnected_configuration_title"); }
        }

        public string OptionMenuItem_DisconnectedMode
        {
            get { return _resourceManager.GetString("OptionMenuItem_DisconnectedMode"); }
        }

        public string DisconnectedOption_Description
        {
            get { return _resourceManager.GetString("DisconnectedOption_Description"); }
        }
        public string DisconnectedOption_activation
        {
            get { return _resourceManager.GetString("DisconnectedOption_activation"); }
        }



        /// <summary>
        /// Read under the key exactly as spelled, as are the confirm1 and confirm2 keys that follow
        /// it.
        /// </summary>
        public string msg_disconnectedaveset_confirm_title
        {
            get { return _resourceManager.GetString("msg_disconnectedaveset_confirm_title"); }
        }

        public string msg_disconnectedaveset_confirm1
        {
            get { return _resourceManager.GetString("msg_disconnectedaveset_confirm1"); }
        }

        public string msg_disconnectedaveset_confirm2
        {
            get { return _resourceManager.GetString("msg_disconnectedaveset_confirm2"); }
        }
        /// <summary>
        /// Read under the key exactly as spelled.
        /// </summary>
        public string msg_chagnge_disconnectedaveset_confirm1
        {
            get { return _resourceManager.GetString("msg_chagnge_disconnectedaveset_confirm1"); }
        }

        public string disconnected_disclaimer
        {
            get { return _resourceManager.GetString("disconnected_disclaimer"); }
        }
        public string disconnected_disclaimer_tooltip
        {
            get { return _resourceManager.GetString("disconnected_disclaimer_tooltip"); }
        }

        public string Suspended_SaveSet_Exception_msg
        {
            get { return _resourceManager.GetString("Suspended_SaveSet_Exception_msg"); }
        }

        public string report_offline_backup_active
        {
            get { return _resourceManager.GetString("report_offline_backup_active"); }
        }

        public string report_offline_backup_inactive
        {
            get { return _resourceManager.GetString("report_offline_backup_inactive"); }
        }

        /// <summary>
        /// A pattern returned unformatted, like backup_title_format and restore_title_format.
        /// </summary>
        public string Sync_title_format
        {
            get { return _resourceManager.GetString("Sync_title_format"); }
        }

        public string dashboard_stopSync
        {
            get { return _resourceManager.GetString("dashboard_stopSync"); }
        }

        public string saveSet_Sync
        {
            get { return _resourceManager.GetString("saveSet_Sync"); }
        }

        public string Initialize_Sync
        {
            get { return _resourceManager.GetString("Initialize_Sync"); }
        }

        public string sync_finalisation
        {
            get { return _resourceManager.GetString("sync_finalisation"); }
        }

        public string saveSet_syncCancel
        {
            get { return _resourceManager.GetString("saveSet_syncCancel"); }
        }

        /// <summary>
        /// syncStatus_Synchronized, syncStatus_NotSynchronized and syncStatus_Error are three
        /// entries; the current state is not known here.
        /// </summary>
        public string syncStatus_Synchronized
        {
            get { return _resourceManager.GetString("syncStatus_Synchronized"); }
        }

        public string syncStatus_NotSynchronized
        {
            get { return _resourceManager.GetString("syncStatus_NotSynchronized"); }
        }

        public string syncStatus_Error
        {
            get { return _resourceManager.GetString("syncStatus_Error"); }
        }

        public string synchro_complete
        {
            get { return _resourceManager.GetString("synchro_complete"); }
        }

        public string synchro_error
        {
            get { return _resourceManager.GetString("synchro_error"); }
        }

        public string transfere_continuesync
        {
            get { return _resourceManager.GetString("transfere_continuesync"); }
        }

        public string confirm_abort_sync
        {
            get { return _resourceManager.GetString("confirm_abort_sync"); }
        }

        public string synchronisation_reports
        {
            get { return _resourceManager.GetString("synchronisation_reports"); }
        }

        public string BtnLastReport_ToolTip_NoBackup
        {
            get { return _resourceManager.GetString("BtnLastReport_ToolTip_NoBackup"); }
        }

        public string group_application_custom
        {
            get { return _resourceManager.GetString("group_application_custom"); }
        }

        /// <summary>
        /// Read under its capitalised key as written.
        /// </summary>
        public string AutoConfigureImport
        {
            get { return _resourceManager.GetString("AutoConfigureImport"); }
        }

        public string disconnectedaveset_invalid_folder_location
        {
            get { return _resourceManager.GetString("disconnectedaveset_invalid_folder_location"); }
        }

        public string configuration_customApptitle
        {
            get { return _resourceManager.GetString("configuration_customApptitle"); }
        }

        public string configuration_customAppinfo
        {
            get { return _resourceManager.GetString("configuration_customAppinfo"); }
        }

        public string menuitem_customappoptions
        {
            get { return _resourceManager.GetString("menuitem_customappoptions"); }
        }

        public string test_custom_app_warning
        {
            get { return _resourceManager.GetString("test_custom_app_warning"); }
        }

        public string test_custom_app_folder_not_found
        {
            get { return _resourceManager.GetString("test_custom_app_folder_not_found"); }
        }

        public string configuration_customAppText
        {
            get { return _resourceManager.GetString("configuration_customAppText"); }
        }

        public string list_customAppName_description
        {
            get { return _resourceManager.GetString("list_customAppName_description"); }
        }

        public string list_customAppType_description
        {
            get { return _resourceManager.GetString("list_customAppType_description"); }
        }

        public string customAppType_description
        {
            get { return _resourceManager.GetString("customAppType_description"); }
        }

        /// <summary>
        /// The CustomApplicationType_ keys are fixed getters; a caller that derives one from a type
        /// name has to use the indexer and handle null.
        /// </summary>
        public string CustomApplicationType_RemoteSqlServer
        {
            get { return _resourceManager.GetString("CustomApplicationType_RemoteSqlServer"); }
        }

        public string CustomApplicationType_VMwareHypervisor
        {
            get { return _resourceManager.GetString("CustomApplicationType_VMwareHypervisor"); }
        }

        public string customApp_description
        {
            get { return _resourceManager.GetString("customApp_description"); }
        }

        public string customAppWindowsAuthentication_description
        {
            get { return _resourceManager.GetString("customAppWindowsAuthentication_description"); }
        }

        public string customApp_test_connection
        {
            get { return _resourceManager.GetString("customApp_test_connection"); }
        }

        public string customAppWindowsAuthentication_warning
        {
            get { return _resourceManager.GetString("customAppWindowsAuthentication_warning"); }
        }

        public string customAppDelete_warning
        {
            get { return _resourceManager.GetString("customAppDelete_warning"); }
        }

        public string customAppDelete_error
        {
            get { return _resourceManager.GetString("customAppDelete_error"); }
        }

        public string schedule_task_retention
        {
            get { return _resourceManager.GetString("schedule_task_retention"); }
        }

        public string schedule_Manually
        {
            get { return _resourceManager.GetString("schedule_Manually"); }
        }

        public string schedule_task_status_active
        {
            get { return _resourceManager.GetString("schedule_task_status_active"); }
        }

        public string schedule_task_status_suspended
        {
            get { return _resourceManager.GetString("schedule_task_status_suspended"); }
        }

        /// <summary>
        /// Each customApp field name has a matching _description key; the two are separate lookups
        /// with separate fallback.
        /// </summary>
        public string customAppName_description
        {
            get { return _resourceManager.GetString("customAppName_description"); }
        }

        public string customAppDatabaseName_description
        {
            get { return _resourceManager.GetString("customAppDatabaseName_description"); }
        }

        public string customAppInstanceName_description
        {
            get { return _resourceManager.GetString("customAppInstanceName_description"); }
        }

        public string customAppPort_description
        {
            get { return _resourceManager.GetString("customAppPort_description"); }
        }

        public string customAppLogin_description
        {
            get { return _resourceManager.GetString("customAppLogin_description"); }
        }

        public string customAppPassword_description
        {
            get { return _resourceManager.GetString("customAppPassword_description"); }
        }

        public string customAppLocalDumpPath_description
        {
            get { return _resourceManager.GetString("customAppLocalDumpPath_description"); }
        }

        public string customAppRemoteDumpPath_description
        {
            get { return _resourceManager.GetString("customAppRemoteDumpPath_description"); }
        }

        public string customAppName
        {
            get { return _resourceManager.GetString("customAppName"); }
        }

        public string customAppDatabaseName
        {
            get { return _resourceManager.GetString("customAppDatabaseName"); }
        }

        public string customAppInstanceName
        {
            get { return _resourceManager.GetString("customAppInstanceName"); }
        }

        public string customAppPort
        {
            get { return _resourceManager.GetString("customAppPort"); }
        }

        public string customAppLogin
        {
            get { return _resourceManager.GetString("customAppLogin"); }
        }

        public string customAppPassword
        {
            get { return _resourceManager.GetString("customAppPassword"); }
        }

        public string customAppLocalDumpPath
        {
            get { return _resourceManager.GetString("customAppLocalDumpPath"); }
        }

        public string customAppRemoteDumpPath
        {
            get { return _resourceManager.GetString("customAppRemoteDumpPath"); }
        }

        /// <summary>
        /// The vmWareApp keys are read with their exact mixed casing.
        /// </summary>
        public string vmWareAppNFCPort
        {
            get { return _resourceManager.GetString("vmWareAppNFCPort"); }
        }

        public string vmWareAppIpAddressName
        {
            get { return _resourceManager.GetString("vmWareAppIpAddressName"); }
        }

        public string vmWareAppHypervisorIpAddressName
        {
            get { return _resourceManager.GetString("vmWareAppHypervisorIpAddressName"); }
        }

        public string vmWareAppHypervisorLogin
        {
            get { return _resourceManager.GetString("vmWareAppHypervisorLogin"); }
        }

        public string vmWareAppHypervisorPassword
        {
            get { return _resourceManager.GetString("vmWareAppHypervisorPassword"); }
        }

        public string custom_app_warning
        {
            get { return _resourceManager.GetString("custom_app_warning"); }
        }

        /// <summary>
        /// planification_task_delete_confirm and planification_task_delete_confirm2 are two keys,
        /// read one after the other if a caller shows both.
        /// </summary>
        public string planification_task_delete_confirm
        {
            get { return _resourceManager.GetString("planification_task_delete_confirm"); }
        }

        public string planification_task_delete_confirm2
        {
            get { return _resourceManager.GetString("planification_task_delete_confirm2"); }
        }

        public string snapshot_time
        {
            get { return _resourceManager.GetString("snapshot_time"); }
        }

        public string file_number
        {
            get { return _resourceManager.GetString("file_number"); }
        }

        public string snapshot_header
        {
            get { return _resourceManager.GetString("snapshot_header"); }
        }

        public string planification_disable
        {
            get { return _resourceManager.GetString("planification_disable"); }
        }

        public string planification_task_disable_confirm
        {
            get { return _resourceManager.GetString("planification_task_disable_confirm"); }
        }

        /// <summary>
        /// msg_deletesnapshot_confirm, _reconfirm, _title and _Error are four entries with
        /// differing casing on their suffixes.
        /// </summary>
        public string msg_deletesnapshot_confirm
        {
            get { return _resourceManager.GetString("msg_deletesnapshot_confirm"); }
        }

        public string msg_deletesnapshot_reconfirm
        {
            get { return _resourceManager.GetString("msg_deletesnapshot_reconfirm"); }
        }

        public string msg_deletesnapshot_title
        {
            get { return _resourceManager.GetString("msg_deletesnapshot_title"); }
        }

        public string msg_deletesnapshot_Error
        {
            get { return _resourceManager.GetString("msg_deletesnapshot_Error"); }
        }

        public string SnapshotList_DialogTitle
        {
            get { return _resourceManager.GetString("SnapshotList_DialogTitle"); }
        }

        public string custom_app_already_exist
        {
            get { return _resourceManager.GetString("custom_app_already_exist"); }
        }

        public string custom_app_sql_connection_failed
        {
            get { return _resourceManager.GetString("custom_app_sql_connection_failed"); }
        }

        public string customAppSqlServerAuthentication_description
        {
            get { return _resourceManager.GetString("customAppSqlServerAuthentication_description"); }
        }
        /// <summary>
        /// Declared with no blank line after the previous getter; the layout has no effect.
        /// </summary>
        public string customApp_profiles
        {
            get { return _resourceManager.GetString("customApp_profiles"); }
        }

        public string main_menu_Advanced
        {
            get { return _resourceManager.GetString("main_menu_Advanced"); }
        }
        /// <summary>
        /// SystematicExt_extensionexists is separate from filegroups_extensionexists.
        /// </summary>
        public string SystematicExt_extensionexists
        {
            get { return _resourceManager.GetString("SystematicExt_extensionexists"); }
        }

        public string menuitem_SystematicExtensions
        {
            get { return _resourceManager.GetString("menuitem_SystematicExtensions"); }
        }

        public string configuration_SystematicExtensionstitle
        {
            get { return _resourceManager.GetString("configuration_SystematicExtensionstitle"); }
        }

        public string configuration_SystematicExtensionsinfo
        {
            get { return _resourceManager.GetString("configuration_SystematicExtensionsinfo"); }
        }

        public string configuration_SystematicExtensionsText
        {
            get { return _resourceManager.GetString("configuration_SystematicExtensionsText"); }
        }

        public string configuration_SystematicExtensionsToolTip
        {
            get { return _resourceManager.GetString("configuration_SystematicExtensionsToolTip"); }
        }

        public string configuration_SystematicExtensionsWarning
        {
            get { return _resourceManager.GetString("configuration_SystematicExtensionsWarning"); }
        }
        public string bmr_granular_disclaimer
        {
            get { return _resourceManager.GetString("bmr_granular_disclaimer"); }
        }

        public string restore_rule_disclaimer
        {
            get { return _resourceManager.GetString("restore_rule_disclaimer"); }
        }

        /// <summary>
        /// planification_task_snapshotMax_warning, planification_custom_task_snapshotMin_warning
        /// and planification_task_oldsnapshotMax_warning are three separate keys; any limit they
        /// mention is not read here.
        /// </summary>
        public string planification_task_snapshotMax_warning
        {
            get { return _resourceManager.GetString("planification_task_snapshotMax_warning"); }
        }

        public string planification_custom_task_snapshotMin_warning
        {
            get { return _resourceManager.GetString("planification_custom_task_snapshotMin_warning"); }
        }
        public string invalid_folder_custom_app_warning
        {
            get { return _resourceManager.GetString("invalid_folder_custom_app_warning"); }
        }

        public string deleteSnapshot_complete
        {
            get { return _resourceManager.GetString("deleteSnapshot_complete"); }
        }

        public string deleteSnapshot_uncomplete
        {
            get { return _resourceManager.GetString("deleteSnapshot_uncomplete"); }
        }

        public string saveSet_synchroFinish
        {
            get { return _resourceManager.GetString("saveSet_synchroFinish"); }
        }

        public string wait_disclaimer
        {
            get { return _resourceManager.GetString("wait_disclaimer"); }
        }

        public string restore_overwrite_warning
        {
            get { return _resourceManager.GetString("restore_overwrite_warning"); }
        }

        public string planification_task_oldsnapshotMax_warning
        {
            get { return _resourceManager.GetString("planification_task_oldsnapshotMax_warning"); }
        }

        public string granular_select
        {
            get { return _resourceManager.GetString("granular_select"); }
        }

        /// <summary>
        /// Read under the key exactly as spelled.
        /// </summary>
        public string unsuspported_file_system
        {
            get { return _resourceManager.GetString("unsuspported_file_system"); }
        }

        public string local_backup_location
        {
            get { return _resourceManager.GetString("local_backup_location"); }
        }

        public string backup_location_select
        {
            get { return _resourceManager.GetString("backup_location_select"); }
        }

        public string popup_restrictedaccess_description
        {
            get { return _resourceManager.GetString("popup_restrictedaccess_description"); }
        }

        public string popup_restrictedaccess_dontdisplaymessage
        {
            get { return _resourceManager.GetString("popup_restrictedaccess_dontdisplaymessage"); }
        }

        public string transfers_title
        {
            get { return _resourceManager.GetString("transfers_title"); }
        }

        public string transfers_duration
        {
            get { return _resourceManager.GetString("transfers_duration"); }
        }

        /// <summary>
        /// The report_ keys here differ from the report_result_ set above; each is its own entry.
        /// </summary>
        public string report_saved
        {
            get { return _resourceManager.GetString("report_saved"); }
        }

        public string report_removed
        {
            get { return _resourceManager.GetString("report_removed"); }
        }

        public string report_app_saved
        {
            get { return _resourceManager.GetString("report_app_saved"); }
        }

        public string report_app_removed
        {
            get { return _resourceManager.GetString("report_app_removed"); }
        }

        public string report_error
        {
            get { return _resourceManager.GetString("report_error"); }
        }

        public string report_warning
        {
            get { return _resourceManager.GetString("report_warning"); }
        }

        public string report_restored
        {
            get { return _resourceManager.GetString("report_restored"); }
        }
        public string report_group_restored
        {
            get { return _resourceManager.GetString("report_group_restored"); }
        }
        /// <summary>
        /// Manual_Operation and Scheduled_Operation are two lookups; nothing here decides which
        /// applies.
        /// </summary>
        public string Manual_Operation
        {
            get { return _resourceManager.GetString("Manual_Operation"); }
        }

        public string Scheduled_Operation
        {
            get { return _resourceManager.GetString("Scheduled_Operation"); }
        }

        public string report_volumes
        {
            get { return _resourceManager.GetString("report_volumes"); }
        }
        public string start_backup
        {
            get { return _resourceManager.GetString("start_backup"); }
        }
        public string consult_report
        {
            get { return _resourceManager.GetString("consult_report"); }
        }
        public string more_details
        {
            get { return _resourceManager.GetString("more_details"); }
        }

        /// <summary>
        /// The ApplicationEventType_ConsoleAction keys continue the ApplicationEventType_ set
        /// declared earlier.
        /// </summary>
        public string ApplicationEventType_ConsoleActionRunBackup
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionRunBackup"); }
        }

        public string ApplicationEventType_ConsoleActionCreateSaveset
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionCreateSaveset"); }
        }

        public string ApplicationEventType_ConsoleActionConfig
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionConfig"); }
        }

        public string ApplicationEventType_ConsoleActionEnableRestrictedAccess
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionEnableRestrictedAccess"); }
        }

        public string ApplicationEventType_ConsoleActionDisableRestrictedAccess
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionDisableRestrictedAccess"); }
        }

        public string control_station_setting
        {
            get { return _resourceManager.GetString("control_station_setting"); }
        }

        /// <summary>
        /// Read under the key exactly as spelled, as is its _tooltip companion.
        /// </summary>
        public string allow_remot_browsing
        {
            get { return _resourceManager.GetString("allow_remot_browsing"); }
        }

        public string allow_remot_browsing_tooltip
        {
            get { return _resourceManager.GetString("allow_remot_browsing_tooltip"); }
        }

        /// <summary>
        /// The ACLOption_ keys and ACLRestore_activation are separate entries.
        /// </summary>
        public string ACLOption_title
        {
            get { return _resourceManager.GetString("ACLOption_title"); }
        }

        public string ACLOption_msg_title
        {
            get { return _resourceManager.GetString("ACLOption_msg_title"); }
        }

        public string ACLOption_msg_description
        {
            get { return _resourceManager.GetString("ACLOption_msg_description"); }
        }

        public string ACLOption_activation
        {
            get { return _resourceManager.GetString("ACLOption_activation"); }
        }

        public string ACLOption_description_disable
        {
            get { return _resourceManager.GetString("ACLOption_description_disable"); }
        }

        public string report_backup_acl_enable
        {
            get { return _resourceManager.GetString("report_backup_acl_enable"); }
        }

        public string ACLRestore_activation
        {
            get { return _resourceManager.GetString("ACLRestore_activation"); }
        }

        public string ApplicationEventType_ConsoleActionSynchroConnect
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionSynchroConnect"); }
        }

        public string ApplicationEventType_ConsoleActionSynchroDisconnect
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionSynchroDisconnect"); }
        }

        public string ApplicationEventType_ConsoleActionSynchroFailure
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionSynchroFailure"); }
        }

        /// <summary>
        /// Browse_QuickAccess, Browse_Computer, Browse_Network and Browse_Applications are four
        /// lookups.
        /// </summary>
        public string Browse_QuickAccess
        {
            get { return _resourceManager.GetString("Browse_QuickAccess"); }
        }

        public string Browse_Computer
        {
            get { return _resourceManager.GetString("Browse_Computer"); }
        }

        public string Browse_Network
        {
            get { return _resourceManager.GetString("Browse_Network"); }
        }

        public string Browse_Applications
        {
            get { return _resourceManager.GetString("Browse_Applications"); }
        }

        public string login_badPassword_workspace
        {
            get { return _resourceManager.GetString("login_badPassword_workspace"); }
        }

        /// <summary>
        /// Volume is separate from report_volumes.
        /// </summary>
        public string Volume
        {
            get { return _resourceManager.GetString("Volume"); }
        }

        public string SynchroConnected_title
        {
            get { return _resourceManager.GetString("SynchroConnected_title"); }
        }

        public string SynchroConnected_description
        {
            get { return _resourceManager.GetString("SynchroConnected_description"); }
        }
        public string OptionMenuItem_AccessControlList
        {
            get { return _resourceManager.GetString("OptionMenuItem_AccessControlList"); }
        }

        public string OptionMenuItem_Script
        {
            get { return _resourceManager.GetString("OptionMenuItem_Script"); }
        }

        public string backup_optimisingStorageSpace
        {
            get { return _resourceManager.GetString("backup_optimisingStorageSpace"); }
        }

        public string schedule_task_optimiseStorageSpace
        {
            get { return _resourceManager.GetString("schedule_task_optimiseStorageSpace"); }
        }

        public string schedule_task_optimiseStorage
        {
            get { return _resourceManager.GetString("schedule_task_optimiseStorage"); }
        }

        public string BackupDate
        {
            get { return _resourceManager.GetString("BackupDate"); }
        }

        public string schedule_select
        {
            get { return _resourceManager.GetString("schedule_select"); }
        }

        /// <summary>
        /// status_ON and status_OFF differ from the plain status key; the upper-case suffixes are
        /// part of each key.
        /// </summary>
        public string status_ON
        {
            get { return _resourceManager.GetString("status_ON"); }
        }

        public string status_OFF
        {
            get { return _resourceManager.GetString("status_OFF"); }
        }

        public string MemoryInsufficientBMRestore
        {
            get { return _resourceManager.GetString("MemoryInsufficientBMRestore"); }
        }

        public string protection_resetpassword
        {
            get { return _resourceManager.GetString("protection_resetpassword"); }
        }

        public string protection_resetpassword_messageok
        {
            get { return _resourceManager.GetString("protection_resetpassword_messageok"); }
        }

        /// <summary>
        /// The encryption_key_ keys are separate from the encryption_passphrase_ keys.
        /// </summary>
        public string encryption_key_title
        {
            get { return _resourceManager.GetString("encryption_key_title"); }
        }

        public string encryption_key_description
        {
            get { return _resourceManager.GetString("encryption_key_description"); }
        }

        public string encryption_key
        {
            get { return _resourceManager.GetString("encryption_key"); }
        }

        public string encryption_key_confirm
        {
            get { return _resourceManager.GetString("encryption_key_confirm"); }
        }
        public string enter_encryption_key_title
        {
            get { return _resourceManager.GetString("enter_encryption_key_title"); }
        }
        public string encryption_key_error
        {
            get { return _resourceManager.GetString("encryption_key_error"); }
        }

        /// <summary>
        /// messageBox_validate and messageBox_continueWithoutPassword extend the messageBox_ set.
        /// </summary>
        public string messageBox_validate
        {
            get { return _resourceManager.GetString("messageBox_validate"); }
        }

        public string messageBox_continueWithoutPassword
        {
            get { return _resourceManager.GetString("messageBox_continueWithoutPassword"); }
        }

        public string encryption_key_confirm_error
        {
            get { return _resourceManager.GetString("encryption_key_confirm_error"); }
        }

        public string ActivateAccount
        {
            get { return _resourceManager.GetString("ActivateAccount"); }
        }

        public string bmr_restore_error
        {
            get { return _resourceManager.GetString("bmr_restore_error"); }
        }
        /// <summary>
        /// report_result_invalid_selection and report_result_disk_full follow the report_result_
        /// pattern.
        /// </summary>
        public string report_result_invalid_selection
        {
            get { return _resourceManager.GetString("report_result_invalid_selection"); }
        }
        
        public string report_result_disk_full
        {
            get { return _resourceManager.GetString("report_result_disk_full"); }
        }
        
        public string enter_new_folder_name
        {
            get { return _resourceManager.GetString("enter_new_folder_name"); }
        }

        public string vss_warning
        {
            get { return _resourceManager.GetString("vss_warning"); }
        }

        public string script_runas
        {
            get { return _resourceManager.GetString("script_runas"); }
        }

        public string update_reboot_needed
        {
            get { return _resourceManager.GetString("update_reboot_needed"); }
        }

        /// <summary>
        /// The last of the ApplicationEventType_ConsoleAction keys; each property keeps the same
        /// shape, so a new key needs both a resource entry and another getter like this one, or a
        /// call to the indexer.
        /// </summary>
        public string ApplicationEventType_ConsoleActionChangeWorkSpace
        {
            get { return _resourceManager.GetString("ApplicationEventType_ConsoleActionChangeWorkSpace"); }
        }
    }
}
