using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace GarraLia.Utils.Threading
{
  /// <summary>
  /// Starts a program suspended, so its id can be handed out before it runs; Resume lets it run.
  /// On Windows this is CreateProcess with CREATE_SUSPENDED. Other systems cannot create a
  /// suspended process: there the program starts at once and Resume does nothing.
  /// </summary>
  public class ProcessLauncher
  {
    private const uint CREATE_SUSPENDED = 0x00000004;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct STARTUPINFO
    {
      public int cb;
      public string lpReserved;
      public string lpDesktop;
      public string lpTitle;
      public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
      public short wShowWindow, cbReserved2;
      public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PROCESS_INFORMATION
    {
      public IntPtr hProcess;
      public IntPtr hThread;
      public int dwProcessId;
      public int dwThreadId;
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CreateProcess(string lpApplicationName, StringBuilder lpCommandLine,
      IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags,
      IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
      out PROCESS_INFORMATION lpProcessInformation);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint ResumeThread(IntPtr hThread);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

    private PROCESS_INFORMATION _info;
    private Process _process;

    private ProcessLauncher()
    {
    }

    public int ProcessId { get; private set; }

    public static bool IsVistaOrAbove()
    {
      var os = Environment.OSVersion;
      return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
    }

    /// <summary>
    /// Creates the process of fileName with the given command-line parameters; throws a
    /// Win32Exception when it cannot be created.
    /// </summary>
    public static ProcessLauncher Create(string fileName, string parameters)
    {
      var launcher = new ProcessLauncher();
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        var startupInfo = new STARTUPINFO();
        startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
        // CreateProcessW may write into the command line, so it gets its own buffer.
        var commandLine = new StringBuilder("\"" + fileName + "\" " + parameters);
        if (!CreateProcess(fileName, commandLine, IntPtr.Zero, IntPtr.Zero, false, CREATE_SUSPENDED,
              IntPtr.Zero, null, ref startupInfo, out launcher._info))
          throw new Win32Exception(Marshal.GetLastWin32Error());
        launcher.ProcessId = launcher._info.dwProcessId;
      }
      else
      {
        launcher._process = Process.Start(new ProcessStartInfo(fileName, parameters) { UseShellExecute = false });
        launcher.ProcessId = launcher._process.Id;
      }
      return launcher;
    }

    public void Resume()
    {
      if (_info.hThread != IntPtr.Zero)
        ResumeThread(_info.hThread);
    }

    public void Terminate()
    {
      if (_info.hProcess != IntPtr.Zero)
        TerminateProcess(_info.hProcess, 1);
      else if (_process != null && !_process.HasExited)
        _process.Kill();
    }
  }
}
