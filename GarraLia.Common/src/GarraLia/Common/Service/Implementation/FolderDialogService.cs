using CommonServiceLocator;
using GarraLia.Common.Utils.Win32;
using System;
using System.Windows;
using System.Windows.Interop;

namespace GarraLia.Common.Service.Implementation
{
    public class FolderDialogService : IFolderDialogService
    {
        #region IFolderDialogService Members

        public bool? Show(ref string path,
                          string title,
                          string caption,
                          Environment.SpecialFolder rootFolder,
                          bool showNewFolderButton,
                          bool showEditBox,
                          Window owner = null)
        {
            // RootFolder is set by a plain enum cast, so the numeric value of the SpecialFolder is
            // passed through unchanged.
            var dialog = new FolderBrowser
                             {
                                 RootFolder = (FolderBrowserRoot)rootFolder
                             };

            // A null or empty title leaves the dialog's own default title in place.
            if (!string.IsNullOrEmpty(title))
            {
                dialog.Title = title;
            }

            dialog.Caption = caption;
            dialog.InitialPath = path;
            dialog.ShowNewFolderButton = showNewFolderButton;
            dialog.ShowEditBox = showEditBox;

            IntPtr hwndParent = IntPtr.Zero;

            if (owner == null)
            {
                // With no owner given, the top window of the registered dialog service is used, so
                // the folder dialog opens over whichever dialog is open now. If the service does
                // not implement IDialogServiceUI, the cast yields null and no owner is found.
                var dialogService = ServiceLocator.Current.GetInstance<IDialogService>() as IDialogServiceUI;

                if (dialogService != null)
                {
                    owner = dialogService.GetTopWindow();
                }
            }

            // A parent handle is passed only for a loaded, visible owner. Otherwise IntPtr.Zero
            // shows the dialog without a parent window.
            if (owner != null && owner.IsLoaded && owner.IsVisible)
            {
                var hwp = new WindowInteropHelper(owner);
                hwndParent = hwp.Handle;
            }

            bool? result = dialog.ShowDialog(hwndParent);

            if (result == true)
            {
                // The ref path changes only when the result is true; on cancel the caller's
                // initial path is kept.
                path = dialog.SelectedPath;
            }

            return result;
        }

        #endregion
    }
}
