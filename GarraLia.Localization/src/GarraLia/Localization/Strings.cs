namespace GarraLia.Localization
{
    /// <summary>
    /// Static access to the localized texts, for callers that have no LocalizedStrings instance at
    /// hand. Every member reads the same embedded resources as LocalizedStrings.Instance.
    /// </summary>
    public static class Strings
    {
        public static string confirmation
        {
            get { return LocalizedStrings.Instance.confirmation; }
        }

        public static string schedule_options
        {
            get { return LocalizedStrings.Instance.schedule_options; }
        }

        public static string dashboard_RestoreQuestion
        {
            get { return LocalizedStrings.Instance.dashboard_RestoreQuestion; }
        }

        public static string backup_title
        {
            get { return LocalizedStrings.Instance.backup_title; }
        }

        public static string dashboard_BackupQuestion
        {
            get { return LocalizedStrings.Instance.dashboard_BackupQuestion; }
        }

        public static string last_backup
        {
            get { return LocalizedStrings.Instance.last_backup; }
        }

        public static string wizard_header_storagetype
        {
            get { return LocalizedStrings.Instance.wizard_header_storagetype; }
        }

        public static string unavailable_during_transfer
        {
            get { return LocalizedStrings.Instance.unavailable_during_transfer; }
        }

        public static string manual_backup_during_standby_period
        {
            get { return LocalizedStrings.Instance.manual_backup_during_standby_period; }
        }

        public static string schedule_select
        {
            get { return LocalizedStrings.Instance.schedule_select; }
        }
    }
}
