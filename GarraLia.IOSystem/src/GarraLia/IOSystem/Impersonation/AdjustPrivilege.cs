/*
 * Temporarily enables one privilege on the current process's token and returns an IDisposable that
 * restores the earlier state. Enable opens the process token, looks up the privilege's LUID by the
 * enum value's name, and switches it on with AdjustTokenPrivileges while capturing the previous
 * state. RevertPrivilege keeps that token handle and previous state, and on Dispose it writes the
 * old state back and closes the handle. Callers wrap privileged work in a using block so the
 * revert runs when the block ends.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GarraLia.IOSystem.Impersonation
{
    public class AdjustPrivilege
    {
        private const uint TokenAdjustPrivileges = 32;
        private const uint TokenQuery = 8;
        private const uint SePrivilegeEnabled = 2;
        private const int ErrorNotAllAssigned = 1300;

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID
        {
            private UInt32 LowPart;
            private int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID_AND_ATTRIBUTES
        {
            public LUID luid;
            public UInt32 attributes;
        }

        /// <summary>
        /// Holds one LUID_AND_ATTRIBUTES inline, so it only fits the native layout when
        /// PrivilegeCount is 1, as Enable sets it.
        /// </summary>
        private struct TOKEN_PRIVILEGES
        {
            public UInt32 PrivilegeCount;
            public LUID_AND_ATTRIBUTES Privileges;

            /// <summary>
            /// Marshal.SizeOf of the struct gives its native byte size, which is passed as the
            /// length of the previous-state buffer of the same type.
            /// </summary>
            public int Size()
            {
                return Marshal.SizeOf(this);
            }
        }

        [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", CharSet = CharSet.Ansi)]
        static extern int OpenProcessToken(IntPtr processHandle, uint desiredAccess, ref IntPtr tokenhandle);

        [DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValue", CharSet = CharSet.Ansi)]
        static extern int LookupPrivilegeValue(string lpsystemname, string lpname, [MarshalAs(UnmanagedType.Struct)] ref LUID lpLuid);

        [DllImport("advapi32.dll", EntryPoint = "AdjustTokenPrivileges", CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int AdjustTokenPrivileges(
            IntPtr tokenhandle,
            int disableprivs,
            [MarshalAs(UnmanagedType.Struct)]
            ref TOKEN_PRIVILEGES newstate,
            int bufferlength,
            ref TOKEN_PRIVILEGES previousState,
            ref int returnlength);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hHandle);

        public static IDisposable Enable(PrivilegeType privilege)
        {
            IntPtr hprocesstoken = IntPtr.Zero;
            TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
            LUID tmpLuid = new LUID();
            int returnLength = 0;
            // AdjustTokenPrivileges fills this with the privilege's state before the change, and
            // RevertPrivilege replays it to undo the enable.
            TOKEN_PRIVILEGES previousState = new TOKEN_PRIVILEGES();

            // Token privileges exist on Windows only; elsewhere there is nothing to enable or revert.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return new RevertPrivilege(IntPtr.Zero, previousState);

            Process currentProcess = Process.GetCurrentProcess();

            try
            {
                // The enum name is used as the privilege name itself, e.g.
                // PrivilegeType.SeBackupPrivilege looks up "SeBackupPrivilege".
                string privilegeName = privilege.ToString();
                OpenProcessToken(currentProcess.Handle, TokenAdjustPrivileges | TokenQuery, ref hprocesstoken);

                var lastError = LookupPrivilegeValue(null, privilegeName, ref tmpLuid);
                if (lastError == 0)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                tp.PrivilegeCount = 1;
                tp.Privileges.attributes = SePrivilegeEnabled;
                tp.Privileges.luid = tmpLuid;

                lastError = AdjustTokenPrivileges(hprocesstoken, 0, ref tp, tp.Size(), ref previousState, ref returnLength);
                int adjustError = Marshal.GetLastWin32Error();
                // AdjustTokenPrivileges can return success yet report ERROR_NOT_ALL_ASSIGNED when
                // the token does not hold the privilege, so the last error is read right after the
                // call and checked along with the return value.
                if (lastError == 0 || adjustError == ErrorNotAllAssigned)
                {
                    throw new System.ComponentModel.Win32Exception(adjustError);
                }
            }
            catch
            {
                // The token is closed before rethrowing because no RevertPrivilege will exist to
                // own it.
                CloseHandle(hprocesstoken);
                throw;
            }

            // From here the RevertPrivilege owns the token handle, and its Dispose is where the
            // handle is closed.
            return new RevertPrivilege(hprocesstoken, previousState);
        }

        class RevertPrivilege : IDisposable
        {
            private readonly IntPtr _processToken;
            private TOKEN_PRIVILEGES _privilege;

            public RevertPrivilege(IntPtr processToken, TOKEN_PRIVILEGES privilege)
            {
                _processToken = processToken;
                _privilege = privilege;
            }

            public void Dispose()
            {
                // A zero handle comes from the non-Windows path, where nothing was enabled, so
                // Dispose does nothing.
                if (_processToken != IntPtr.Zero)
                {
                    TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
                    int returnLength = 0;

                    // Passing the captured previous state as the new state puts the privilege back
                    // to what it was before Enable, even if it was already enabled then.
                    AdjustTokenPrivileges(_processToken, 0, ref _privilege, _privilege.Size(), ref tp, ref returnLength);

                    CloseHandle(_processToken);
                }
            }
        }
    }
}
