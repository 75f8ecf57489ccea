/*
 * Shows search results grouped by save-set name, with a check state on each group that is kept in
 * step with its items. The constructor groups the default view through CheckableGroupNameConverter
 * and hooks each group name's PropertyChanged as groups come and go. Checking a group calls
 * CheckAll, which sets every item in that group. Checking an item calls UpdateGroupCheckState,
 * which recomputes the group's state through GetGlobalCheckState. Remoting results are added on
 * the dispatcher thread until 2000 are held.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.Specialized;
using System.ComponentModel;

using GarroTia.ViewModel.Common.Data;
using GarroTia.ViewModel.Common.Data.SaveSets;
using GarroTia.RemotingSharedLib;
using GarroTia.Common.Service;
using GarroTia.ViewModel.Common;
using GarroTia.Common;

namespace RalneFen.ViewModel.Models
{
	public class SearchViewModel : SearchViewModelBase
	{
		/// <summary>
		/// True only while CheckAll is running, so the item changes it causes do not recompute the
		/// group state in the middle of the loop.
		/// </summary>
		private bool _checkingAll;

		public SearchViewModel(IViewModelSelector modelSelector)
			: base(modelSelector)
		{
			var collectionViewSource = CollectionViewSource.GetDefaultView(SearchResults);

			collectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("SaveSetName", new CheckableGroupNameConverter()));
			((INotifyCollectionChanged)collectionViewSource.Groups).CollectionChanged += GroupsCollectionChanged;
		}

		private void GroupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Removed groups are unhooked so their names no longer drive CheckAll.
			if (e.OldItems != null)
				foreach (CollectionViewGroup group in e.OldItems.Cast<CollectionViewGroup>())
				{
					var groupName = group.Name as CheckableGroupName;

					if (groupName != null)
						groupName.PropertyChanged -= GroupNamePropertyChanged;
				}

			if (e.NewItems != null)
				foreach (CollectionViewGroup group in e.NewItems.Cast<CollectionViewGroup>())
				{
					var groupName = group.Name as CheckableGroupName;

					if (groupName != null)
						groupName.PropertyChanged += GroupNamePropertyChanged;
				}
		}

		private void GroupNamePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var groupName = sender as CheckableGroupName;

			if (groupName == null)
				return;

			// A null IsChecked (mixed state) is ignored; only true or false is pushed down to the
			// items.
			if (e.PropertyName == "IsChecked")
				if (groupName.IsChecked != null)
					CheckAll(groupName, groupName.IsChecked.Value);
		}

		protected override void OnSearchStarting()
		{
		}

		public override void OnResultItemChecked(SearchResultItemViewModelBase result)
		{
			UpdateGroupCheckState(result);
		}

		protected override void RemotingClientInstanceOnSearchResult(object sender, SearchResultEventArgs e)
		{
			Action act;

			// Once 2000 or more results are held, the search is stopped, a warning is shown and
			// the current batch is dropped. For example, with 1990 results a batch of 50 is still
			// added, giving 2040, and the next batch triggers the stop.
			if (SearchResults.Count >= 2000)
			{
				StopSearch();

				act =
					delegate
						{
							GetService<IDialogService>().ShowMessage(Strings.search_to_big, "", MessageBoxButton.OK, MessageType.Warning);
						};
			}
			else
			{
				act =
					delegate
					{
						foreach (var item in e.Results)
							SearchResults.Add(new SearchResultItemViewModel(this, e.SaveSetName, item));
					};
			}

			// Off the UI thread the action is marshalled through the dispatcher, and Invoke waits
			// for it to finish; with no dispatcher it runs on the calling thread.
			if (_dispatcher != null && !_dispatcher.CheckAccess())
				_dispatcher.Invoke(act);
			else
				act();
		}

		private void UpdateGroupCheckState(SearchResultItemViewModelBase result)
		{
			// Skipped during CheckAll, which sets the items to match the group itself.
			if (_checkingAll)
				return;

			var group = CollectionViewSource.GetDefaultView(SearchResults).Groups.Cast<CollectionViewGroup>().FirstOrDefault(g => g.Name.Equals(result.SaveSetName));
			if (group == null)
				return;

			var checkable = group.Name as CheckableGroupName;
			if (checkable == null)
				return;

			// The group state is derived from all of the group's items; nothing happens if no
			// group or no checkable name matches.
			checkable.IsChecked = GetGlobalCheckState(group.Items.Cast<SearchResultItemViewModelBase>());
		}

		private void CheckAll(object groupName, bool isChecked)
		{
			try
			{
				// The finally block resets the flag even if an item's setter throws, so later item
				// checks still update their group.
				_checkingAll = true;

				foreach (SearchResultItemViewModelBase sr in SearchResults.Where(sr => groupName.Equals(sr.SaveSetName)))
					sr.IsChecked = isChecked;
			}
			finally
			{
				_checkingAll = false;
			}
		}
	}
}
