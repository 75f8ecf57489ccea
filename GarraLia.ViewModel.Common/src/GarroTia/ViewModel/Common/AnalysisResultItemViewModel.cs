/*
 * Holds the check and enable state shared by file, folder and virtual machine result items. Every
 * change to the check state is reported back to the owning SelectionAnalysisRule. Subclasses
 * supply Name and Path.
 */
namespace GarroTia.ViewModel.Common
{
    public class AnalysisResultItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Protected so subclasses can set the initial state without raising change notifications
        /// or calling the parent.
        /// </summary>
        protected bool _isChecked;
        protected bool _isEnabled = true;

        #region Constructors

        public AnalysisResultItemViewModel(SelectionAnalysisRule parent)
        {
            this.Parent = parent;
        }

        #endregion

        #region Properties

        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                this._isChecked = value;
                this.OnPropertyChanged("IsChecked");
                // Runs on every assignment, even when the value does not change, and throws if
                // Parent is null.
                this.Parent.OnResultItemChecked();
            }
        }

        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set
            {
                this._isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// The base Name and Path are empty. Each shown subclass overrides them with the value of
        /// its wrapped item.
        /// </summary>
        public virtual string Name
        {
            get { return string.Empty; }
        }

        public virtual string Path
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Must be set before IsChecked is assigned, because the setter calls into it.
        /// </summary>
        public SelectionAnalysisRule Parent { get; set; }

        #endregion
    }
}
