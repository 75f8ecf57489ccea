/*
 * Carries an update-check answer and derives its UpdateLevel from the error flag, the version and
 * the critical flag.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Communication
{
    [Serializable]
    public class UpdateInfo
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }
        [DataMember(Name = "critical")]
        public bool? Critical { get; set; }

        public bool Error { get; set; }
        public bool NeedReboot { get; set; }

        /// <summary>
        /// Error outranks everything; then a null or empty Version gives None; otherwise a Critical
        /// of true gives Critical, and false or null gives Normal.
        /// </summary>
        public UpdateLevel Level
        {
            get
            {
                if (Error) return UpdateLevel.Error;
                if (string.IsNullOrEmpty(Version)) return UpdateLevel.None;
                return ((Critical ?? false) == false) ? UpdateLevel.Normal : UpdateLevel.Critical;
            }
        }
    }
}
