/*
 * Search result item whose expansion follows its check box: checking it expands it and unchecking
 * collapses it, while every other property change just passes to the base.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.Data.SaveSets;

namespace ElreLin.ViewModel.Models
{
    class SearchResultItemViewModel : SearchResultItemViewModelBase
    {
        public SearchResultItemViewModel(SearchViewModelBase parent, string saveSetName, SearchResultItem item) : base(parent, saveSetName, item)
        {
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "IsChecked")
            {
                IsExpanded = IsChecked;
            }
        }
    }
}
