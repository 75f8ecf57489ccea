/*
 * Open, multi-open and save calls pass file names by ref so an implementation can read and
 * overwrite them.
 */
namespace GarraLia.Common.Service
{
  public  interface IFileDialogService
    {
        bool? ShowOpen(ref string fileName, string filter, int filterIndex, string title);
        bool? ShowOpenMultiple(ref string[] fileNames, string filter, int filterIndex, string title);
        bool? ShowSave(ref string fileName, string filter, int filterIndex, string title);
    }
    
}
