using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace GarraLia.RemotingClient;

internal static class LoggedUserInfoHelper
{
    /// <summary>
    /// Members are numbered in declaration order from zero, and that number is what the native call
    /// receives, so reordering or inserting members changes what is queried.
    /// </summary>
    enum WtsInfoClass
    {
        WTSInitialProgram,
        WTSApplicationName,
        WTSWorkingDirectory,
        WTSOEMId,
        WTSSessionId,
        WTSUserName,
        WTSWinStationName,
        WTSDomainName,
        WTSConnectState,
        WTSClientBuildNumber,
        WTSClientName,
        WTSClientDirectory,
        WTSClientProductId,
        WTSClientHardwareId,
        WTSClientAddress,
        WTSClientDisplay,
        WTSClientProtocolType,
        WTSIdleTime,
        WTSLogonTime,
        WTSIncomingBytes,
        WTSOutgoingBytes,
        WTSIncomingFrames,
        WTSOutgoingFrames,
        WTSClientInfo,
        WTSSessionInfo,
    }

    /// <summary>
    /// Passing IntPtr.Zero as the server handle queries the local machine, and each buffer the call
    /// allocates must be released with WTSFreeMemory.
    /// </summary>
    [DllImport("Wtsapi32.dll")]
    private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);
    [DllImport("Wtsapi32.dll")]
    private static extern void WTSFreeMemory(IntPtr pointer);

    /// <summary>
    /// Receive the logged-in or last logged in userSid and userName.  This call can only work from a process running as LocalId (like a windows service)
    /// </summary>
    /// <param name="userSid">receives the userSid</param>
    /// <param name="userName">receives the userName</param>
    /// <param name="userProfile">receives the profile directory</param>
    /// <param name="appData">receives APPDATA</param>
    /// <param name="localAppData">receives LocalAppData</param>
    /// <param name="favorite">receives the Favorites directory</param>
    /// <returns>true if values could be received</returns>
    internal static bool LoadLoggedUserEnvironmentVariables(out string? userSid, out string? userName,
        out string? userProfile, out string? appData, out string? localAppData, out string? favorite)
    {
        // Every out value is set up front because C# requires it on all paths, including the
        // catch.
        userSid = null;
        userName = null;
        userProfile = null;
        appData = null;
        localAppData = null;
        favorite = null;
        try
        {
            userName = GetUsernameBySessionId(Process.GetCurrentProcess().SessionId, true);

            NTAccount f = new NTAccount(userName);
            // Translate throws when the name cannot be mapped to an account, which the catch turns
            // into false.
            SecurityIdentifier s = (SecurityIdentifier)f.Translate(typeof(SecurityIdentifier));
            userSid = s.ToString();

            if (LoadEnvironmentVariablesBySid(userSid, out userProfile, out appData, out localAppData, out favorite))
                return true;
            else
                return false;
        }
        catch
        {
            return false;
        }
    }

    private static bool LoadEnvironmentVariablesBySid(string sid, out string? userProfile, out string? appData, out string? localAppData, out string? favorite)
    {
        userProfile = null;
        appData = null;
        localAppData = null;
        favorite = null;
        try
        {
            // Each "as string" gives null when a key or value is missing or is not a string, and
            // HKEY_USERS\<SID> exists only while that user's hive is loaded.
            userProfile = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\<SID>".Replace("<SID>", sid),
                    "ProfileImagePath", null) as string;
            localAppData = Microsoft.Win32.Registry.GetValue(@"HKEY_USERS\<SID>\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders".Replace("<SID>", sid),
                    "Local AppData", null) as string;
            appData = Microsoft.Win32.Registry.GetValue(@"HKEY_USERS\<SID>\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders".Replace("<SID>", sid),
                    "AppData", null) as string;
            localAppData = Microsoft.Win32.Registry.GetValue(@"HKEY_USERS\<SID>\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders".Replace("<SID>", sid),
                    "Local AppData", null) as string;
            favorite = Microsoft.Win32.Registry.GetValue(@"HKEY_USERS\<SID>\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders".Replace("<SID>", sid),
                    "Favorites", null) as string;
        }
        catch
        {
            return false;
        }
        // True means only that no exception occurred, and any of the paths may still be null.
        return true;
    }

    private static string? GetUsernameBySessionId(int sessionId, bool prependDomain)
    {
        // A length of 1 or less is treated as an empty name because the returned byte count
        // includes the terminator, so "bob" reports 4.
        string? username = "SYSTEM";
        IntPtr buffer;
        int strLen;
        if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out buffer, out strLen) &&
            strLen > 1)
        {
            // The Ansi string read matches the DllImport default of Ansi marshalling.
            username = Marshal.PtrToStringAnsi(buffer);
            WTSFreeMemory(buffer);
            if (prependDomain)
            {
                if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSDomainName, out buffer, out strLen) &&
                    strLen > 1)
                {
                    // For example, a domain "DOM" and user "bob" give "DOM\bob", and if the domain
                    // query fails the bare user name is kept.
                    username = Marshal.PtrToStringAnsi(buffer) + "\\" + username;
                    WTSFreeMemory(buffer);
                }
            }
        }
        return username;
    }
}
