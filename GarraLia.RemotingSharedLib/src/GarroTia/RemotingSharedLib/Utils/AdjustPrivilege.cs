/*
 * Turns on one named privilege in the current process token and returns an IDisposable that
 * restores the token's earlier state. Enable opens the token, resolves the privilege's LUID from
 * the enum member's name, enables it and captures the previous state. RevertPrivilege then owns
 * the token handle, re-applies that state on Dispose and closes the handle. Callers wrap work in a
 * using block, and nested blocks undo in reverse order.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GarroTia.RemotingSharedLib.Utils
{
    public class AdjustPrivilege
    {
        /// <summary>
        /// Windows token access rights TOKEN_ADJUST_PRIVILEGES and TOKEN_QUERY, combined when
        /// opening the token.
        /// </summary>
        private const UInt32 TokenAdjustPrivileges = 0x00000020;
        private const UInt32 TokenQuery = 0x00000008;
        private const UInt32 SePrivilegeEnabled = 0x00000002;

        /// <summary>
        /// Holds exactly one LUID_AND_ATTRIBUTES, so PrivilegeCount must stay 1 to match the
        /// marshalled layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_PRIVILEGES
        {
            public UInt32 PrivilegeCount;
            public LUID_AND_ATTRIBUTES Privileges;

            public Int32 Size()
            {
                return Marshal.SizeOf(this);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID
        {
#pragma warning disable 169
#pragma warning disable 414
#pragma warning disable 649
            /// <summary>
            /// Filled only by native marshalling and never read in managed code, hence the disabled
            /// warnings.
            /// </summary>
            private UInt32 LowPart;
            private Int32 HighPart;
#pragma warning restore 169
#pragma warning restore 414
#pragma warning restore 649
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID_AND_ATTRIBUTES
        {
            public LUID luid;
            public UInt32 attributes;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 OpenProcessToken(IntPtr processHandle, UInt32 desiredAccess, ref IntPtr tokenhandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 LookupPrivilegeValue(string lpsystemname, string lpname, [MarshalAs(UnmanagedType.Struct)] ref LUID lpLuid);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 AdjustTokenPrivileges(IntPtr tokenhandle, Int32 disableprivs, [MarshalAs(UnmanagedType.Struct)] ref TOKEN_PRIVILEGES newstate,
            Int32 bufferlength, ref TOKEN_PRIVILEGES previousState, ref Int32 returnlength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hHandle);

        public static IDisposable Enable(PrivilegeType privilege)
        {
            var processToken = IntPtr.Zero;
            var privileges = new TOKEN_PRIVILEGES();
            var luid = new LUID();
            var returnLength = 0;
            TOKEN_PRIVILEGES revertPrivileges = new TOKEN_PRIVILEGES();
            var current = Process.GetCurrentProcess();
            try
            {
                // The enum member name is passed as the privilege name, so members must be spelled
                // as the Windows names, e.g. SeBackupPrivilege.
                var privilegeName = privilege.ToString();
                OpenProcessToken(current.Handle, TokenAdjustPrivileges | TokenQuery, ref processToken);
                if (LookupPrivilegeValue(null, privilegeName, ref luid) == 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                privileges.PrivilegeCount = 1;
                privileges.Privileges.attributes = SePrivilegeEnabled;
                privileges.Privileges.luid = luid;

                // The previous state lands in revertPrivileges; its buffer has the same size as
                // privileges because both share one struct type.
                if (AdjustTokenPrivileges(processToken, 0, ref privileges, privileges.Size(), ref revertPrivileges, ref returnLength) == 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            catch
            {
                // On failure the handle is closed here and the exception rethrown; on success
                // ownership moves to the returned object.
                CloseHandle(processToken);
                throw;
            }
            return new RevertPrivilege(processToken, revertPrivileges);
        }

        private class RevertPrivilege : IDisposable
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
                if (_processToken != IntPtr.Zero)
                {
                    TOKEN_PRIVILEGES temp = new TOKEN_PRIVILEGES();
                    Int32 returnLength = 0;
                    // Re-applies the saved previous state, then closes the handle; the state this
                    // call reports back in temp is discarded.
                    AdjustTokenPrivileges(_processToken, 0, ref _privilege, _privilege.Size(), ref temp, ref returnLength);
                    CloseHandle(_processToken);
                }
            }
        }
    }
}
