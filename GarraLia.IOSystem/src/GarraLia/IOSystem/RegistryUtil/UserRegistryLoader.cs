/*
 * Gives a user's registry root under HKEY_USERS by SID, first trying an already-mounted hive.
 * Otherwise it loads the NTUser.dat found through the machine's ProfileList entry via
 * OfflineRegistry. Dispose unloads the hive only when this instance loaded it, and ignores
 * failures there.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace GarraLia.IOSystem.RegistryUtil
{
    internal class UserRegistryLoader : IDisposable
    {
        private readonly OfflineRegistry _offlineRegistry;

        public UserRegistryLoader(string userSid, bool writable, out RegistryKey userKey)
        {
            userKey = Registry.Users.OpenSubKey(userSid, writable);
            if (userKey == null)
            {
                // An exception from Open leaves the constructor, so the caller gets no loader to
                // dispose.
                string hivePath = GetHivePath(userSid);
                if (!string.IsNullOrEmpty(hivePath))
                {
                    _offlineRegistry = new OfflineRegistry(OfflineRegistry.HkeyUser, hivePath, userSid);
                    userKey = _offlineRegistry.Open(writable);
                }
            }
        }

        private string GetHivePath(string userSid)
        {
            string profileListKey = string.Format(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\{0}", userSid);

            using (RegistryKey profileKey = Registry.LocalMachine.OpenSubKey(profileListKey))
            {
                if (profileKey == null)
                    return null;
                
                // ProfileImagePath is read with the registry API's default environment expansion,
                // and the hive file sits in that folder, e.g. C:\Users\example gives
                // C:\Users\example\NTUser.dat.
                return Path.Combine((string) profileKey.GetValue("ProfileImagePath"), "NTUser.dat");
            }
        }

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
                    // At the super end we cannot accomplish anything.
                }
            }
        }
    }
}
