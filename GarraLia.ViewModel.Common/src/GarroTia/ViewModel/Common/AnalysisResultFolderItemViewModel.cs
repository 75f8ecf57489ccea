/*
 * Wraps one folder entry of an analysis result for a selectable list. It exposes the folder's
 * name, path, modification date and a small icon on top of the shared check and enable state.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using GarroTia.Common.Service;
    using Microsoft.Practices.ServiceLocation;
    using RemotingSharedLib;

    public class AnalysisResultFolderItemViewModel : AnalysisResultItemViewModel
    {
        private readonly AnalysisResultFolderItem _folderItem;

        public AnalysisResultFolderItemViewModel(AnalysisResultFolderItem folderItem, bool isSelected, SelectionAnalysisRule parent) : base(parent)
        {
            this._folderItem = folderItem;
            // Unlike the file item, this goes through the IsChecked setter. Construction therefore
            // raises PropertyChanged and calls Parent.OnResultItemChecked, so the parent passed to
            // base must already be non-null.
            base.IsChecked = isSelected;
        }

        public override string Name => this._folderItem.FolderName;
        public override string Path => this._folderItem.Path;

        /// <summary>
        /// Asks the icon service on every read and returns null when the folder has no path.
        /// </summary>
        public System.Windows.Media.ImageSource Icon => this._folderItem.Path != null ? this.GetService<IFileIconService>().GetSmallIcon(this._folderItem.Path) : null;

        public DateTime? ModificationDate => this._folderItem.ModifcationDate;
    }
}
