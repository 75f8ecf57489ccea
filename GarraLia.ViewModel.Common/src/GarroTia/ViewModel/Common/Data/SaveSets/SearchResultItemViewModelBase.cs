/*
 * Base view model for one row of a save-set search result, exposing the item's path, size, date
 * and icon, plus check and expand state. Checking a row reports back to the parent search view
 * model. Column widths come from the parent, so every row shares them. Through IFilterableFile the
 * row always counts as filterable and never as system, hidden, access-denied or too long.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.ViewModel.Common.Data.SaveSets
{
	public abstract class SearchResultItemViewModelBase : ViewModelBase, IFilterableFile
	{
		protected SearchViewModelBase _parent;
		protected bool _isChecked;
		protected bool _isExpanded;
		protected SearchResultItem _item;
		protected string _saveSetName;

		public SearchResultItemViewModelBase(SearchViewModelBase parent, string saveSetName, SearchResultItem item)
		{
			_parent = parent;
			_saveSetName = saveSetName;
			_item = item;
		}

		public virtual bool IsChecked
		{
			get { return _isChecked; }
			set 
			{
				// The parent is told only on a real change, so setting the same value twice
				// notifies once.
				if (_isChecked != value)
				{
					_isChecked = value;
					OnPropertyChanged("IsChecked");
					_parent.OnResultItemChecked(this);
				}
			}
		}

		public virtual bool IsExpanded
		{
			get { return _isExpanded; }
			set 
			{
				_isExpanded = value;
				OnPropertyChanged("IsExpanded");
			}
		}

		public virtual string Path
		{
			get { return _item.Path; }
		}

		public virtual ImageSource Icon
		{
			get
			{
				// No icon is requested for an item without a path.
				return _item.Path == null ? null : this.GetService<IFileIconService>().GetSmallIcon(_item.Path);
			}
		}

		public virtual string SaveSetName
		{
			get { return _saveSetName; }
		}

		public virtual DateTime? ModificationDate
		{
			// The stored time is converted to local time for display; a missing time stays null.
			get { return _item.ModificationTime == null ? (DateTime?)null : _item.ModificationTime.Value.ToLocalTime(); }
		}

		public virtual ObservableCollection<double> ColumnWidths
		{
			get { return _parent.ColumnWidths; }
		}

		public virtual long ItemId
		{
			get { return _item.ItemId; }
		}

		public virtual string FileName
		{
			get { return System.IO.Path.GetFileName(_item.Path); }
		}

		public virtual long Size
		{
			get { return _item.Size; }
		}

		public virtual bool IsFilterable
		{
			get { return true; }
		}

		DateTime IFilterable.ModificationDate
		{
			// Filters need a non-null date, so a missing time maps to DateTime.MinValue.
			get { return ModificationDate ?? DateTime.MinValue; }
		}

		public bool IsSystem
		{
			get { return false; }
		}

		public bool IsPathTooLong
		{
			get { return false; }
		}

		public bool IsAccessDenied
		{
			get { return false; }
		}

		public bool IsHidden
		{
			get { return false; }
		}
	}
}
