using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common.Data.SaveSets;

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Search screen: StartSearch asks the service to search SearchText in the backed-up files;
    /// results arrive in batches through the remoting client's onSearchResult event until
    /// onSearchComplete or StopSearch.
    /// </summary>
    public abstract class SearchViewModelBase : ViewModelBase
    {
        protected readonly IViewModelSelector _modelSelector;
        private readonly ObservableCollection<SearchResultItemViewModelBase> _searchResults = new ObservableCollection<SearchResultItemViewModelBase>();
        private readonly ObservableCollection<double> _columnWidths = new ObservableCollection<double>();
        private string _searchText;
        private bool _isSearching;

        protected SearchViewModelBase(IViewModelSelector modelSelector)
        {
            _modelSelector = modelSelector;
        }

        public ObservableCollection<SearchResultItemViewModelBase> SearchResults => _searchResults;

        /// <summary>
        /// Column widths of the result list, shared by every result item.
        /// </summary>
        public ObservableCollection<double> ColumnWidths => _columnWidths;

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value, "SearchText"); }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            private set { SetProperty(ref _isSearching, value, "IsSearching"); }
        }

        /// <summary>
        /// Clears the previous results and starts a new search on every save set.
        /// </summary>
        public void StartSearch()
        {
            StopSearch();
            SearchResults.Clear();
            OnSearchStarting();

            var client = _modelSelector.RemotingClientInstance;
            client.onSearchResult += RemotingClientInstanceOnSearchResult;
            client.onSearchComplete += RemotingClientInstanceOnSearchComplete;
            IsSearching = true;
            client.Search(SearchText);
        }

        /// <summary>
        /// Cancels a running search; results already received stay in the list.
        /// </summary>
        public void StopSearch()
        {
            if (!IsSearching)
            {
                return;
            }
            Unsubscribe();
            _modelSelector.RemotingClientInstance.CancelSearch();
        }

        public override void OnExit()
        {
            StopSearch();
            base.OnExit();
        }

        /// <summary>
        /// True when every item is checked, false when none is, null when only some are.
        /// </summary>
        protected static bool? GetGlobalCheckState(IEnumerable<SearchResultItemViewModelBase> items)
        {
            var states = items.Select(i => i.IsChecked).Distinct().ToList();
            if (states.Count == 1)
            {
                return states[0];
            }
            return states.Count == 0 ? (bool?)false : null;
        }

        protected abstract void OnSearchStarting();

        public abstract void OnResultItemChecked(SearchResultItemViewModelBase result);

        protected abstract void RemotingClientInstanceOnSearchResult(object sender, SearchResultEventArgs e);

        private void RemotingClientInstanceOnSearchComplete(object sender, SearchCompleteEventArgs e)
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            var client = _modelSelector.RemotingClientInstance;
            client.onSearchResult -= RemotingClientInstanceOnSearchResult;
            client.onSearchComplete -= RemotingClientInstanceOnSearchComplete;
            IsSearching = false;
        }
    }
}
