/*
 * Wraps one file entry from an analysis result for display in a checkable list, reading name,
 * path, size and modification time straight from the wrapped item on each access. The small icon
 * is fetched from the file icon service by path whenever it is read.
 */
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using System;
using System.Windows.Media;

namespace GarraLia.ViewModel.Common
{
    public class AnalysisResultFileItemViewModel : AnalysisResultItemViewModel
    {
        private AnalysisResultFileItem _fileItem;

        public AnalysisResultFileItemViewModel(AnalysisResultFileItem fileItem, Boolean isChecked,
                                               SelectionAnalysisRule parent) : base(parent)
        {
            this._fileItem = fileItem;
            // Sets the backing field directly instead of the IsChecked property, so building the
            // item raises no change notification and does not call the parent's
            // OnResultItemChecked.
            this._isChecked = isChecked;
        }

        public override string Name
        {
            get
            {
                return this._fileItem.FileName;
            }
        }

        public override string Path
        {
            get
            {
                return this._fileItem.Path;
            }
        }

        public long Size
        {
            get
            {
                return this._fileItem.Size;
            }
        }

        public DateTime? ModificationTime
        {
            get
            {
                return this._fileItem.ModificationTime;
            }
        }

        public ImageSource Icon
        {
            get
            {
                // Without a path there is nothing to look up, so the icon is null; otherwise the
                // service is asked again on every read.
                if (this._fileItem.Path != null)
                    return GetService<IFileIconService>().GetSmallIcon(this._fileItem.Path);
                return null;
            }
        }
    }
}
