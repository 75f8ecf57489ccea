/*
 * Wraps one folder entry from an analysis result for a checkable list, reading name, path and
 * modification date from the wrapped item on each access and fetching a small icon by path from
 * the file icon service.
 */
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using System;
using System.Windows.Media;

namespace GarraLia.ViewModel.Common
{
    public class AnalysisResultFolderItemViewModel : AnalysisResultItemViewModel
    {
        private AnalysisResultFolderItem _folderItem;

        public AnalysisResultFolderItemViewModel(AnalysisResultFolderItem folderItem,
            Boolean isSelected, SelectionAnalysisRule parent) : base(parent)
        {
            this._folderItem = folderItem;
            // Goes through the IsChecked property, so construction raises a change notification
            // and calls the parent's OnResultItemChecked.
            this.IsChecked = isSelected;
        }

        public override string Name
        {
            get
            {
                return this._folderItem.FolderName;
            }
        }

        public override string Path
        {
            get
            {
                return this._folderItem.Path;
            }
        }

        public ImageSource Icon
        {
            get
            {
                // A null path yields no icon instead of a service call.
                if (this._folderItem.Path != null)
                    return GetService<IFileIconService>().GetSmallIcon(this._folderItem.Path);
                return null;
            }
        }

        public DateTime? ModificationDate
        {
            get
            {
                return this._folderItem.ModifcationDate;
            }
        }
    }
}
