/*
 * Holds server-side and local preference objects and resolves a few special folders from cached
 * local paths instead of the environment.
 */
using System;
using GarroTia.RemotingSharedLib.Utils;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    [Serializable]
    public class ApplicationPreferences : IApplicationPreferences, ICloneable
    {
        #region IApplicationPreferences Members

        public IServerApplicationPref Server { get; set; }

        public ILocalApplicationPref Local { get; set; }

        #endregion

        /// <summary>
        /// Only four folders are mapped; any other value throws ArgumentException, and a null Local
        /// throws NullReferenceException.
        /// </summary>
        public string GetFolderPath(Environment.SpecialFolder folder)
        {
            switch (folder)
            {
                case Environment.SpecialFolder.LocalApplicationData:
                    return Local.LocalAppData;
                case Environment.SpecialFolder.Favorites:
                    return Local.Favorites;
                case Environment.SpecialFolder.ApplicationData:
                    return Local.AppData;
                case Environment.SpecialFolder.UserProfile:
                    return Local.UserProfile;
                default:
                    throw new ArgumentException("folder");
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            // Shallow copy: the clone shares the same Server and Local objects, so edits through
            // either copy affect both.
            return MemberwiseClone();
        }

        #endregion
    }
}
