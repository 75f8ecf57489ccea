using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace GarroTia.RemotingSharedLib.Utils
{
    /// <summary>
    /// Loads a hive file under HKLM or HKU with a given subkey name so it can be opened as a
    /// registry key. Close unloads it.
    /// </summary>
    public class OfflineRegistry
    {
        public const uint HkeyLocalMachine = 0x80000002;
        public const uint HkeyUser = 0x80000003;

        private readonly uint _hKey;
        private readonly string _filename;
        private readonly string _hiveName;

        public OfflineRegistry(uint hKey, string filename, string hiveName)
        {
            _hKey = hKey;
            _filename = filename;
            _hiveName = hiveName;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int RegLoadKey(uint hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int RegUnLoadKey(uint hKey, string lpSubKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool RevertToSelf();

        /// <summary>
        /// Drops any impersonation so the hive load runs with the process token, which is the token
        /// the privilege adjustment changes.
        /// </summary>
        public RegistryKey Open(bool writable)
        {
            RevertToSelf();
            //Unloading HKLM\SYSTEM seem to fail, but we don't need it for most operation, so just reopen it
            //If this fail, try moving the query to outside backup or restore
            if (_filename.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.System), 
                StringComparison.OrdinalIgnoreCase))
            {
                // Hives in the system folder are opened from the live HKLM under the file name.
                return Registry.LocalMachine.OpenSubKey(Path.GetFileName(_filename), writable);
            }
            // Loading a hive needs both the restore and the backup privilege. Both are reverted
            // when the using blocks end.
            using (AdjustPrivilege.Enable(PrivilegeType.SeRestorePrivilege))
            {
                using (AdjustPrivilege.Enable(PrivilegeType.SeBackupPrivilege))
                {
                    // RegLoadKey returns a Win32 error code directly, so that code, rather than
                    // GetLastError, is used for the exception.
                    int result = RegLoadKey(_hKey, _hiveName, _filename);

                    if (result != 0)
                        throw new Win32Exception(result);

                    return _hKey == HkeyLocalMachine ? 
                        Registry.LocalMachine.OpenSubKey(_hiveName, writable) :
                        Registry.Users.OpenSubKey(_hiveName, writable);// this methode fail on registry with offline user

                }
            }
        }

        /// <summary>
        /// The result of the unload is not checked, so a failed unload passes silently.
        /// </summary>
        public void Close()
        {
            using (AdjustPrivilege.Enable(PrivilegeType.SeRestorePrivilege))
            {
                using (AdjustPrivilege.Enable(PrivilegeType.SeBackupPrivilege))
                {
                    RegUnLoadKey(_hKey, _hiveName);
                }
            }
        }
    }
}
