/*
 * Holds one analysis rule with its file filter and its result items, and keeps a tri-state rule
 * check box in step with those items. Setting IsChecked to true or false enables or disables every
 * result item through CheckAll. When an item reports a change through OnResultItemChecked, the
 * rule's state is recomputed from the items. The _checkingAll flag keeps those two paths from
 * feeding into each other.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.RemotingSharedLib.Business;
using CommonServiceLocator;
using GarraLia.Common.Service;

namespace GarraLia.ViewModel.Common
{
    public class SelectionAnalysisRule : ViewModelBase
    {
        /// <summary>
        /// Starts unchecked; null is allowed and is stored without touching the items.
        /// </summary>
        private bool? _isChecked = false;

        private readonly FileFilter _fileFilter;
        /// <summary>
        /// Starts true and stays true until a CheckAll runs over a non-null list, so item callbacks
        /// are ignored until then and during each CheckAll loop.
        /// </summary>
        private bool _checkingAll;
        private ObservableCollection<AnalysisResultItemViewModel> _analysisResults;
        private bool _canFilter;

        /// <summary>Constructor</summary>
        public SelectionAnalysisRule(FileFilter fileFilter)
        {
            _fileFilter = fileFilter;
            _checkingAll = true;
            CanFilter = true;
        }

        public FileFilter Filter
        {
            get { return _fileFilter; }
        }

        /// <summary>Gets or sets the results.</summary>
        /// <value>The results.</value>
        public ObservableCollection<AnalysisResultItemViewModel> AnalysisResults
        {
            get { return _analysisResults; }
            set 
            { 
                _analysisResults = value;
                OnPropertyChanged("AnalysisResults");
            }
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if(_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                    // A null value is stored and announced but leaves the items as they are.
                    if(_isChecked.HasValue)
                        CheckAll(_isChecked.Value);
                }
            }
        }

        public void OnResultItemChecked()
        {
            UpdateRuleCheckState(_checkingAll);
        }

        private void CheckAll(bool isChecked)
        {
            // With no list, this returns before touching _checkingAll, so the flag keeps its
            // previous value.
            if (AnalysisResults == null)
                return;

            _checkingAll = true;
            foreach (AnalysisResultItemViewModel resultItem in AnalysisResults)
            {
                // Checking the rule disables each result item; unchecking enables them again.
                resultItem.IsEnabled = !isChecked;
            }
            _checkingAll = false;
        }

        public void UpdateRuleCheckState(bool checkAll)
        {
            if (checkAll)
                return;

            // Assigning through the property can trigger CheckAll again when the computed state
            // differs from the current one.
            IsChecked = GetGlobalCheckState();
        }

        private bool? GetGlobalCheckState()
        {
            // A missing or empty list reports unchecked.
            if (AnalysisResults == null || AnalysisResults.Count == 0)
                return false;

            // Example: 3 items with none checked gives count 0 and returns true; 1 checked item
            // returns false.
            int count = AnalysisResults.Count(r => r.IsChecked);
            if (count == 0)
                return true;
            return false;
        }

        public string Name { get; set; }
        public string Tooltip { get; set; }
        public RuleTarget RuleTarget { get; set; }

        public bool CanFilter
        {
            get { return _canFilter; }
            set { SetProperty(ref _canFilter, value, "CanFilter"); }
        }
    }
}
