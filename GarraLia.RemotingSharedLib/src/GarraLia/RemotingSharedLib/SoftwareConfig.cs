using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Edition and licence settings of the workspace, as the server sends them.
    /// </summary>
    [Serializable]
    public class SoftwareConfig
    {
        public bool IsProVersion { get; set; }

        public bool IsPersoVersion { get; set; }

        public bool IsMultiPoste { get; set; }

        /// <summary>
        /// Whether the subscription end date is checked. On unless the server turns it off.
        /// </summary>
        public bool CheckLicence { get; set; } = true;

        /// <summary>
        /// Most computers the account may hold; null for no limit.
        /// </summary>
        public int? ComputerMax { get; set; }

        public bool ExistWebClient { get; set; }

        public bool CanChangePassword { get; set; }
    }
}
