/*
 * Holds the checked and enabled state shared by analysis result rows and links each row back to
 * the rule that owns it, reporting every change of the checked state to that rule.
 */
using GarraLia.RemotingSharedLib;

namespace GarraLia.ViewModel.Common
{
    public class AnalysisResultItemViewModel : ViewModelBase
    {
        protected bool _isChecked = false;
        protected bool _isEnabled = true;

        public AnalysisResultItemViewModel(SelectionAnalysisRule parent)
        {
            this.Parent = parent;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Every assignment notifies and calls the parent, even when the value is
                // unchanged, so Parent must already be set.
                _isChecked = value;
                OnPropertyChanged("IsChecked");
                this.Parent.OnResultItemChecked();
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public virtual string Name
        {
            // Subclasses override this; the base row has an empty name and path.
            get { return string.Empty; }
        }

        public virtual string Path
        {
            get { return string.Empty; }
        }

        public SelectionAnalysisRule Parent { get; set; }
    }
}
