/*
 * Creates an empty temporary file and renames it to the requested extension.
 */
using System.IO;

namespace GarraLia.Utils.IO
{
  public static class PathUtil
  {
    public static string GetTempFileName(string extension)
    {
      var tempFilePath = Path.GetTempFileName();
      var tempFilePathWithNeededExtension = Path.ChangeExtension(tempFilePath, extension);
      // The rename keeps the unique name, so tmp1A2.tmp with "xml" becomes tmp1A2.xml, and the
      // move throws if that file already exists.
      File.Move(tempFilePath, tempFilePathWithNeededExtension);
      return tempFilePathWithNeededExtension;
    }
  }
}
