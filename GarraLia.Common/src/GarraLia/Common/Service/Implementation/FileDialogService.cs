/*
 * Puts the Win32 open and save file dialogs behind IFileDialogService. Each method creates a new
 * dialog, fills it from its arguments and shows it modally. It writes the chosen path back into
 * the ref argument only when the dialog returns true. On cancel or a null result, the caller's
 * value is left as it was. The dialog's own bool? result is returned unchanged, so callers must
 * treat null and false alike as "no selection".
 */
using System.Windows;
using Microsoft.Win32;

namespace GarraLia.Common.Service.Implementation
{
    public class FileDialogService : IFileDialogService
    {
        #region IFileDialogService Members

        public bool? ShowOpen(
            ref string fileName,
            string filter,
            int filterIndex,
            string title)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = fileName;
            dialog.Title = title;
            dialog.Filter = filter;
            // FilterIndex counts from 1 and picks one of the filter's pattern pairs; it should
            // match the number of entries in filter.
            dialog.FilterIndex = filterIndex;
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                fileName = dialog.FileName;
            }

            return result;
        }

        public bool? ShowOpenMultiple(
            ref string[] fileNames,
            string filter,
            int filterIndex,
            string title)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            // Only the first entry seeds the dialog. A null or empty array leaves FileName at its
            // default.
            if (fileNames != null && fileNames.Length > 0)
            {
                dialog.FileName = fileNames[0];
            }

            dialog.Title = title;
            dialog.Filter = filter;
            dialog.FilterIndex = filterIndex;
            dialog.Multiselect = true;
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                // On success the caller's array is replaced by all the selected paths, not merged
                // with it.
                fileNames = dialog.FileNames;
            }

            return result;
        }

        public bool? ShowSave(
            ref string fileName,
            string filter,
            int filterIndex,
            string title)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = fileName;
            dialog.Filter = filter;
            dialog.FilterIndex = filterIndex;
            dialog.Title = title;
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                fileName = dialog.FileName;
            }

            return result;
        }

        #endregion
    }
}
