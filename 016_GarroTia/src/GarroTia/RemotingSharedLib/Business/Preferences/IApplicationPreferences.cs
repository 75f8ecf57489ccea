using System;

namespace GarroTia.RemotingSharedLib.Business.Preferences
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
    }
}
