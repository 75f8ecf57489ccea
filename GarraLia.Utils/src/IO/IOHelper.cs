using System;
using System.IO;

namespace GarraLia.Utils.IO
{
  public static class IOHelper
  {
    /// <summary>
    /// A UNC path (\\server\share or //server/share) or a path on a network drive.
    /// </summary>
    public static bool IsNetworkPath(string path)
    {
      if (string.IsNullOrEmpty(path))
        return false;
      if (path.StartsWith(@"\\") || path.StartsWith("//"))
        return true;
      return GetDriveType(path) == DriveType.Network;
    }

    public static string GetPathRoot(string path)
    {
      return Path.GetPathRoot(path);
    }

    /// <summary>
    /// A rooted path on a fixed (local hard) drive.
    /// </summary>
    public static bool IsLocalFixedPath(string path)
    {
      if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\") || path.StartsWith("//") || !Path.IsPathRooted(path))
        return false;
      return GetDriveType(path) == DriveType.Fixed;
    }

    private static DriveType? GetDriveType(string path)
    {
      try
      {
        var root = Path.GetPathRoot(path);
        if (string.IsNullOrEmpty(root))
          return null;
        return new DriveInfo(root).DriveType;
      }
      catch (Exception)
      {
        // Not a drive path (relative or invalid): neither network nor fixed.
        return null;
      }
    }
  }
}
