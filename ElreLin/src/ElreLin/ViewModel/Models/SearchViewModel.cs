/*
 * Groups search results by save set name under checkable headers and keeps both levels in step.
 * Checking a header sets every item of that save set, and checking an item recomputes its header's
 * state. The _checkingAll flag stops the per-item updates of a header-driven sweep from writing
 * back to the header. Result batches are added on the UI dispatcher, and once 2000 results exist
 * the search is stopped with a message.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.Data;
using GarraLia.ViewModel.Common.Data.SaveSets;

namespace ElreLin.ViewModel.Models
{
    public class SearchViewModel : SearchViewModelBase
    {
        #region Fields

        /// <summary>
        /// True only while CheckAll is changing items, so UpdateGroupCheckState skips recomputing
        /// the header for each one.
        /// </summary>
        private bool _checkingAll;

        #endregion


        #region ctor

        public SearchViewModel(IViewModelSelector modelSelector) : base(modelSelector)
        {
            // Grouping goes on the default view of SearchResults, the same view
            // UpdateGroupCheckState reads, so both work on the same groups.
            ICollectionView rsview = CollectionViewSource.GetDefaultView(SearchResults);

            // regroupement
            rsview.GroupDescriptions.Add(new PropertyGroupDescription("SaveSetName", new CheckableGroupNameConverter()));

            // subscribe collection changed to set events on group name property
            ((INotifyCollectionChanged)rsview.Groups).CollectionChanged += GroupsCollectionChanged;
        }

        /// <summary>
        /// Groups come and go as results change; moving the handlers with them means each live
        /// header is watched once and removed headers no longer trigger CheckAll. Group names that
        /// are not CheckableGroupName are skipped.
        /// </summary>
        void GroupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var o in e.OldItems.Cast<CollectionViewGroup>())
                {
                    if (o.Name is CheckableGroupName)
                        ((CheckableGroupName) o.Name).PropertyChanged -= GroupNamePropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var o in e.NewItems.Cast<CollectionViewGroup>())
                {
                    if (o.Name is CheckableGroupName)
                        ((CheckableGroupName)o.Name).PropertyChanged += GroupNamePropertyChanged;
                }
            }
        }

        void GroupNamePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var groupName = sender as CheckableGroupName;
            if (groupName == null) return;

            if (e.PropertyName == "IsChecked")
            {
                // A null IsChecked, the mixed state, is not pushed down, so a partly checked group
                // leaves its items as they are.
                if (groupName.IsChecked.HasValue)
                    CheckAll(groupName, groupName.IsChecked.Value);
            }
        }

        #endregion

        #region Overrides of SearchViewModelBase

        protected override void OnSearchStarting()
        {
        }

        public override void OnResultItemChecked(SearchResultItemViewModelBase result)
        {
            UpdateGroupCheckState(result);
        }

        protected override void RemotingClientInstanceOnSearchResult(object sender, SearchResultEventArgs e)
        {
            Action action;
            // The limit is checked before a batch is added, so a batch can go past it: at 1990
            // results a batch of 50 gives 2040, and only the next batch stops the search.
            if (SearchResults.Count >= 2000)
            {
                StopSearch();
                action = () => GetService<IDialogService>().ShowMessage(Strings.search_to_big, "", MessageBoxButton.OK, MessageType.Question);
            }
            else
            {
                action = () =>
                              {
                                  foreach (var item in e.Results)
                                  {
                                      SearchResults.Add(new SearchResultItemViewModel(this, e.SaveSetName, item));
                                  }
                              };
            }
            // Without a dispatcher, or when already on its thread, the action runs directly;
            // otherwise Invoke blocks the caller until the UI thread has run it.
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }

        #endregion

        void UpdateGroupCheckState(SearchResultItemViewModelBase result)
        {
            // Skipped during CheckAll; also returns quietly when no group matches or its name is
            // not a CheckableGroupName.
            if (_checkingAll) return;
            var groupView =
                CollectionViewSource.GetDefaultView(SearchResults).Groups.Cast<CollectionViewGroup>().
                    FirstOrDefault(g => g.Name.Equals(result.SaveSetName));
            if (groupView == null) return;
            var groupName = groupView.Name as CheckableGroupName;
            if (groupName == null) return;
            groupName.IsChecked = GetGlobalCheckState(groupView.Items.Cast<SearchResultItemViewModelBase>());
        }

        void CheckAll(object groupName, bool isChecked)
        {
            // The finally resets the flag even if setting an item throws, so later item checks
            // still update their header; items match through groupName.Equals on each SaveSetName.
            try
            {
                _checkingAll = true;

                foreach (var item in SearchResults.Where(sr => groupName.Equals(sr.SaveSetName)))
                {
                    item.IsChecked = isChecked;
                } 
            }
            finally
            {
                _checkingAll = false;
            }
        }
    }
}
