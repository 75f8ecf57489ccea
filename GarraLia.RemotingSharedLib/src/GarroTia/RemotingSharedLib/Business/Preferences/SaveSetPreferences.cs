using System;
using GarroTia.RemotingSharedLib.Business.UserContent;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Plain container of per-backup-set options. Nothing here checks whether the values are
    /// consistent with each other.
    /// </summary>
    [Serializable]
    public class SaveSetPreferences : ISaveSetPreferences
    {
        #region ISaveSetPreferences Members

        public RestoreRule RestoreOption { get; set; }

        /// <summary>
        /// No unit is given in this code.
        /// </summary>
        public int SnapshotDeletionDelay { get; set; }

        /// <summary>
        /// Not applied anymore. 
        /// Use to store value from server even if a problem occurs.
        /// </summary>
        public bool SaveOpenFiles { get; set; }

        public bool SaveHiddenFiles { get; set; }

        public bool SaveSystemFiles { get; set; }

        /// <summary>
        /// Not applied anymore.
        /// Use to store value from server even if a problem occurs.
        /// </summary>
        public bool SavePathTooLongFiles { get; set; }

        /// <summary>
        /// Not applied anymore.
        /// Use to store value from server even if a problem occurs.
        /// </summary>
        public bool SaveAccessDeniedFiles { get; set; }

        /// <summary>
        /// Script text is only kept here. This class does not check the Run flag and the script
        /// against each other.
        /// </summary>
        public bool RunScriptBefore { get; set; }

        public string ScriptBefore { get; set; }

        public bool RunScriptAfter { get; set; }

        public string ScriptAfter { get; set; }

        /// <summary>
        /// A long value, like the other date fields in these preferences.
        /// </summary>
        public long LastAutomaticAnalysisDate { get; set; }

        public bool IsDisconnectable { get; set; }

        public string AutoconfigVersion { get; set; }

        #endregion
    }
}
