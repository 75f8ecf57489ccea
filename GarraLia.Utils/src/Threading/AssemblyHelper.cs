/*
 * Helps the process find platform-specific libraries in an x64 or x86 subfolder beside the entry
 * assembly. InitNativeDllPath puts that subfolder first on the process PATH and registers a
 * resolver, so it should run before those libraries are first needed. The resolver loads an
 * assembly the runtime could not find from the same subfolder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GarraLia.Utils.Threading
{
  public static class AssemblyHelper
  {
    public static void InitNativeDllPath()
    {
      // A pointer size of 8 bytes means a 64-bit process.
      var platform = IntPtr.Size == 8 ? "x64" : "x86";
      var thisAssemblyFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
      if (!string.IsNullOrEmpty(thisAssemblyFolder))
      {
        var newPath = Path.Combine(thisAssemblyFolder, platform) + ";" + Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", newPath);
      }

      AppDomain.CurrentDomain.AssemblyResolve += NativeAssemblyResolver;
    }

    private static Assembly NativeAssemblyResolver(object sender, ResolveEventArgs args)
    {
      var assemblyName = args.Name.Split(',').First() + ".dll";
      var platform = IntPtr.Size == 8 ? "x64" : "x86";
      var thisAssemblyFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
      if (!string.IsNullOrEmpty(thisAssemblyFolder))
      {
        var nativeDllPath = Path.Combine(thisAssemblyFolder, Path.Combine(platform, assemblyName));
        if (File.Exists(nativeDllPath))
        {
          try
          {
            return Assembly.LoadFile(nativeDllPath);
          }
          catch (Exception)
          {
            throw;
          }
        }
      }
      // Returning null lets the runtime go on with its usual failure or other resolvers.
      return null;
    }
  }
}
