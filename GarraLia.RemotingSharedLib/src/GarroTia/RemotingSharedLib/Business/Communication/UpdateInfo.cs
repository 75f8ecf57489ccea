/*
 * Derives an update level from a version string, an optional critical flag and an error flag.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    [Serializable]
    public class UpdateInfo
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "critical")]
        public bool? Critical { get; set; }

        public bool Error { get; set; }

        public UpdateLevel Level
        {
            get
            {
                // Error overrides everything, then a null or empty Version means None. Critical
                // comes only from a true flag, so a non-empty Version with Critical null or false
                // gives Normal.
                if (Error)
                    return UpdateLevel.Error;
                if (String.IsNullOrEmpty(Version))
                    return UpdateLevel.None;
                return Critical == true ? UpdateLevel.Critical : UpdateLevel.Normal;
            }
        }
    }
}
