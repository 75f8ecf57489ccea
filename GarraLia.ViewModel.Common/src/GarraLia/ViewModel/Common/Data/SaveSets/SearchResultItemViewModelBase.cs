/*
 * Base view model for one row in a save set search result, exposing the SearchResultItem's path,
 * size, id and modification time for display and for filtering through IFilterableFile. Checking a
 * row notifies the parent search view model. Column widths are read from the parent, so every row
 * lines up with the same columns. The system, hidden, access-denied and path-too-long flags are
 * fixed to false here.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ViewModel.Common.Data.SaveSets
{
    public abstract class SearchResultItemViewModelBase : ViewModelBase, IFilterableFile
    {
        protected bool _isChecked;
        protected bool _isExpanded;
        protected SearchResultItem _item;
        protected SearchViewModelBase _parent;
        protected string _saveSetName;

        public SearchResultItemViewModelBase(SearchViewModelBase parent, string saveSetName, SearchResultItem item)
        {
            _parent = parent;
            _saveSetName = saveSetName;
            _item = item;
        }

        public virtual bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                    // The parent is told only on an actual change, after the property
                    // notification, so setting the same value twice does not report the row twice.
                    _parent.OnResultItemChecked(this);
                }
            }
        }

        public virtual bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Unlike IsChecked, this raises a notification even when the value is unchanged.
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public virtual string Path
        {
            get
            {
                return _item.Path;
            }
        }

        public virtual ImageSource Icon
        {
            get
            {
                // Without a path no icon lookup is made, and the view receives null.
                if (_item.Path != null)
                {
                    return this.GetService<IFileIconService>().GetSmallIcon(_item.Path);
                }
                else
                {
                    return null;
                }
            }
        }

        public virtual string SaveSetName
        {
            get
            {
                return _saveSetName;
            }
        }

        public virtual DateTime? ModificationDate
        {
            get
            {
                // The stored time is converted to local time for display; a missing time stays
                // null.
                var formatedDate = _item.ModificationTime == null ? null : (DateTime?)((DateTime)_item.ModificationTime).ToLocalTime();
                if (formatedDate != null)
                {
                    return (DateTime)formatedDate;
                }
                return null;
            }
        }

        public virtual ObservableCollection<double> ColumnWidths
        {
            get { return _parent.ColumnWidths; }
        }

        public virtual long ItemId
        {
            get
            {
                return _item.ItemId;
            }
        }

        public virtual string FileName
        {
            get
            {
                // Keeps only the last path segment, e.g. "C:\data\report.txt" gives "report.txt".
                return System.IO.Path.GetFileName(_item.Path);
            }
        }

        public virtual long Size
        {
            get
            {
                return _item.Size;
            }
        }

        public virtual bool IsFilterable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The filter interface needs a non-nullable date, so a missing modification time is
        /// reported as DateTime.MinValue, earlier than any real date in a range comparison.
        /// </summary>
        DateTime IFilterable.ModificationDate
        {
            get
            {
                var mfd = ModificationDate;
                if (mfd == null)
                {
                    return DateTime.MinValue;
                }

                return (DateTime)mfd;
            }
        }

        public bool IsSystem
        {
            get
            {
                return false;
            }
        }

        public bool IsPathTooLong
        {
            get
            {
                return false;
            }
        }

        public bool IsAccessDenied
        {
            get
            {
                return false;
            }
        }

        public bool IsHidden
        {
            get
            {
                return false;
            }
        }
    }
}
