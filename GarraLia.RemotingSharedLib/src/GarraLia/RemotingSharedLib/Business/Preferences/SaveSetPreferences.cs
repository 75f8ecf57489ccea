/*
 * Holds the options of one save set: the restore rule, the delay before snapshot deletion, which
 * kinds of files to include, optional scripts to run before and after, and the permission and
 * disconnect flags.
 */
using System;
using System.Xml.Serialization;
using GarraLia.RemotingSharedLib.Business.Communication;
using AttributeTargets = System.AttributeTargets;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    [Serializable]
    public class SaveSetPreferences : ISaveSetPreferences
    {
        public RestoreRule RestoreOption { get; set; }

        public int SnapshotDeletionDelay { get; set; }

        public bool SaveOpenFiles { get; set; }

        public bool SaveHiddenFiles { get; set; }

        public bool SaveSystemFiles { get; set; }

        public bool SavePathTooLongFiles { get; set; }

        public bool SaveAccessDeniedFiles { get; set; }

        /// <summary>
        /// Each script has a run flag, a script string and the Guid of a credential. An unset
        /// credential is Guid.Empty.
        /// </summary>
        public bool RunScriptBefore { get; set; }
        public string ScriptBefore { get; set; }
        public Guid CredentialIdScriptBefore { get; set; }

        public bool RunScriptAfter { get; set; }
        public string ScriptAfter { get; set; }
        public Guid CredentialIdScriptAfter { get; set; }

        public bool IsDisconnectable { get; set; }

        public bool SavePermissions { get; set; }
        public string AutoconfigVersion { get; set; }
    }
}
