using System;
using System.IO;
using Microsoft.Win32;

namespace GarroTia.RemotingSharedLib.Utils
{
    /// <summary>
    /// This class loads user setting hive if there is no entry for the
    /// specified user in HKEY_USERS. This occurs when user is not currently
    /// logged in but is a member of computer or domain.
    /// </summary>
    internal class UserRegistryLoader : IDisposable
    {
        /// <summary>
        /// The predefined handle value of HKEY_USERS, under which the offline hive is loaded.
        /// </summary>
        private const uint HKeyUsers = 0x80000003;

        private readonly OfflineRegistry _offlineRegistry;

        /// <summary>
        /// Uses the live HKEY_USERS entry when present. Only when it is absent is the profile's
        /// NTUser.dat loaded under the SID name. userKey stays null when the profile list has no
        /// entry for the SID.
        /// </summary>
        public UserRegistryLoader(string userSid, bool writable, out RegistryKey userKey)
        {
            userKey = Registry.Users.OpenSubKey(userSid, writable);
            if (userKey == null)
            {
                string hivePath = GetHivePath(userSid);
                if (!string.IsNullOrEmpty(hivePath))
                {
                    _offlineRegistry = new OfflineRegistry(HKeyUsers, hivePath, userSid);
                    userKey = _offlineRegistry.Open(writable);
                }
            }
        }

        /// <summary>
        /// Returns null when ProfileList has no entry for the SID.
        /// </summary>
        private string GetHivePath(string userSid)
        {
            const string ProfileListName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
            string subKeyPath = String.Format(@"{0}\{1}", ProfileListName, userSid);

            using(RegistryKey profileKey = Registry.LocalMachine.OpenSubKey(subKeyPath, false))
            {
                if (profileKey == null)
                {
                    return null;
                }
            
                // If ProfileImagePath is missing this is null, and Path.Combine then throws
                // ArgumentNullException.
                string rootFolderPath = (string)profileKey.GetValue("ProfileImagePath", null);

                return Path.Combine(rootFolderPath, "NTUser.dat"); // hive name
            }
        }

        /// <summary>
        /// Unloads only a hive this instance loaded. Close failures are swallowed so that disposal
        /// does not throw.
        /// </summary>
        public void Dispose()
        {
            if (_offlineRegistry != null)
            {
                try
                {
                    _offlineRegistry.Close();
                }
                catch
                {
                    
                }
            }
        }
    }
}
