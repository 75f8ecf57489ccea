using System;
using System.Windows;


namespace GarraLia.Common.Service
{
  public  interface IFolderDialogService
    {
        /// <summary>
        /// path is passed by ref so it carries the start folder in and the chosen folder out.
        /// owner is optional, and null means the picker gets no owner window.
        /// </summary>
        bool? Show( ref string path, string title, string caption, Environment.SpecialFolder rootFolder, bool showNewFolderButton, bool showEditBox,
            Window owner=null);
    }
    
}
