using System;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Cloneable so a copy can be edited and then applied or discarded.
    /// </summary>
    public interface IApplicationPreferences : ICloneable
    {
        IServerApplicationPref Server { get; set; }

        ILocalApplicationPref Local { get; set; }

        /// <summary>
        /// Resolves a special folder path through the preferences rather than directly.
        /// </summary>
        string GetFolderPath(Environment.SpecialFolder localApplicationData);

        /// <summary>
        /// True when the user asked not to be asked again about running on a metered (3G)
        /// connection; DontStartBackupWithNetworkLimitation then holds the answer.
        /// </summary>
        bool DontDisplayNetworkLimitationMessage { get; }

        bool DontStartBackupWithNetworkLimitation { get; }
    }
}
