/*
 * Mounts a registry hive file under HKEY_LOCAL_MACHINE or HKEY_USERS and returns a RegistryKey for
 * it. Open enables the restore and backup privileges around RegLoadKey, then opens the mounted
 * subkey by the hive name. Close unloads the same hive name under the same root with the same two
 * privileges held.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using GarraLia.IOSystem.Impersonation;

namespace GarraLia.IOSystem.RegistryUtil
{
    public class OfflineRegistry
    {
        public const uint HkeyLocalMachine = (uint)0x80000002;
        public const uint HkeyUser = (uint)0x80000003;

        private readonly uint _hKey;
        private readonly string _filename;
        private readonly string _hiveName;

        public OfflineRegistry(uint hKey, string filename, string hiveName)
        {
            _hKey = hKey;
            _filename = filename;
            _hiveName = hiveName;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        static extern int RegLoadKey(uint hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern int RegUnLoadKey(uint hKey, string lpSubKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool RevertToSelf();

        public RegistryKey Open(bool writable)
        {
            // Drops any thread impersonation so the registry calls run as the process, whose token
            // is the one AdjustPrivilege changes.
            RevertToSelf();
            // A file under the system folder is treated as a hive already mounted in
            // HKEY_LOCAL_MACHINE under its file name, with no load and no privileges. For example,
            // a path ending in \config\SOFTWARE opens HKLM\SOFTWARE.
            if (_filename.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.System), StringComparison.OrdinalIgnoreCase))
            {
                return Registry.LocalMachine.OpenSubKey(Path.GetFileName(_filename), writable);
            }
                
            using (AdjustPrivilege.Enable(PrivilegeType.SeRestorePrivilege))
            using (AdjustPrivilege.Enable(PrivilegeType.SeBackupPrivilege))
            {
                // RegLoadKey returns its Win32 error code directly rather than through the last
                // error, so that code feeds the exception.
                var error = RegLoadKey(_hKey, _hiveName, _filename);
                if (error != 0)
                {
                    throw new Win32Exception(error);
                }

                return _hKey == HkeyLocalMachine
                    ? Registry.LocalMachine.OpenSubKey(_hiveName, writable)
                    : Registry.Users.OpenSubKey(_hiveName, writable);
            }
        }

        public void Close()
        {
            using (AdjustPrivilege.Enable(PrivilegeType.SeRestorePrivilege))
            using (AdjustPrivilege.Enable(PrivilegeType.SeBackupPrivilege))
            {
                RegUnLoadKey(_hKey, _hiveName);
            }
        }
    }
}
