/*
 * Wraps a process handle as a WaitHandle so the standard wait methods can be used on it. The
 * constructor duplicates the handle within the current process and keeps the copy, leaving the
 * caller's handle separate.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace GarraLia.Utils.Threading
{
  public class ProcessWaitHandle : WaitHandle
  {
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    static extern bool DuplicateHandle(HandleRef hSourceProcessHandle,
      SafeHandle hSourceHandle, HandleRef hTargetProcess,
      out SafeWaitHandle targetHandle, int dwDesiredAccess, bool bInheritHandle,
      int dwOptions);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    static extern IntPtr GetCurrentProcess();

    public ProcessWaitHandle(SafeWaitHandle processHandle)
    {
      var currentProcHandle = GetCurrentProcess();
      SafeWaitHandle duplicateHandle;
      // Copies the source access rights, so the zero desired access passed below is ignored.
      const int DUPLICATE_SAME_ACCESS = 0x00000002;
      if (!DuplicateHandle(new HandleRef(this, currentProcHandle),
          processHandle, new HandleRef(this, currentProcHandle),
          out duplicateHandle, 0, false, DUPLICATE_SAME_ACCESS))
      {
        // Turns the last Win32 error into an HRESULT and throws the matching exception.
        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
      }

      SafeWaitHandle = duplicateHandle;
    }
  }
}
