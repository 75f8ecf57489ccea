/*
 * Wraps one file entry of an analysis result for a selectable list. It exposes the file's name,
 * path, size, modification time and a small icon. The check state and the parent notification come
 * from the base class.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using GarroTia.Common.Service;
    using Microsoft.Practices.ServiceLocation;
    using RemotingSharedLib;

    public class AnalysisResultFileItemViewModel : AnalysisResultItemViewModel
    {
        private readonly AnalysisResultFileItem _fileItem;

        #region Constructors
        public AnalysisResultFileItemViewModel(AnalysisResultFileItem fileItem, bool isChecked, SelectionAnalysisRule parent) : base(parent)
        {
            this._fileItem = fileItem;
            // Writes the field directly rather than through IsChecked, so building the item
            // neither raises PropertyChanged nor calls Parent.OnResultItemChecked.
            this._isChecked = isChecked;
        }
        #endregion

        #region Public methods

        public override string Name => this._fileItem.FileName;
        public override string Path => this._fileItem.Path;
        public long Size => this._fileItem.Size;
        public DateTime? ModificationTime => this._fileItem.ModificationTime;

        /// <summary>
        /// The icon service is looked up and asked again on every read. An entry with a null path
        /// gets no icon.
        /// </summary>
        public System.Windows.Media.ImageSource Icon => this._fileItem.Path != null ? this.GetService<IFileIconService>().GetSmallIcon(this._fileItem.Path) : null;

        #endregion
    }
}
