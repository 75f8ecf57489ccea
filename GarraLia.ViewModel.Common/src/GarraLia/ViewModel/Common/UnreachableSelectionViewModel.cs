/*
 * Shows unreachable save-set selection items in a dialog, sorted by path, so the user can tick the
 * ones to remove. Every item starts unticked, and a watcher calls SelectionChanged on each change.
 * Ticking an included item also ticks the excluded items beneath its path. Unticking an excluded
 * item also unticks the included items above it. After every change, the OK button and the
 * three-state SelectAll are recomputed from the items. Setting SelectAll to true or false ticks or
 * unticks everything, and GetSelectionsToRemove yields the ticked values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GarraLia.Common.Service;
using GarraLia.Common.Utils;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.ComponentModel;

#pragma warning disable 67

// ReSharper disable once CheckNamespace
namespace GarraLia.ViewModel.Common
{
    public class UnreachableSelectionViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly List<Selectable<ISelectionItem>> _selectionItems;
        private Boolean? _selectAll;
        /// <summary>
        /// Re-entrancy guard. Cascaded and bulk IsSelected changes fire SelectionChanged again for
        /// each item touched, and this flag makes those calls skip the cascade while still
        /// refreshing.
        /// </summary>
        private Boolean _adjustingSelection;
        private readonly DialogButton _okButton = DialogButton.OK;
        private readonly DialogButton _cancelButton = DialogButton.Cancel;

        public UnreachableSelectionViewModel(IEnumerable<ISelectionItem> selectionItems)
        {
            _selectionItems = selectionItems
                .OrderBy(s => s.ItemPath)
                .Select(s => new Selectable<ISelectionItem>(s))
                .ToList();
            _selectionItems
                .ForEach
                (
                    item =>
                    {
                        // Items are reset before their watcher is attached, so this initial
                        // assignment triggers no cascade.
                        item.IsSelected = false;
                        item.WatchProperty("IsSelected", SelectionChanged);
                    }
                );
            // For a non-empty list, this leaves OK disabled and SelectAll false. For an empty
            // list, All is true, so SelectAll becomes true while OK stays disabled.
            RefreshOKButtonAndSelectAll();
        }

        public IList<Selectable<ISelectionItem>> SelectionItems => _selectionItems;

        public IEnumerable<ISelectionItem> GetSelectionsToRemove()
        {
            // Evaluated lazily, so the result reflects the selection at the time it is enumerated.
            return SelectionItems.Where(s => s.IsSelected).Select(s => s.Value);
        }

        public Boolean? SelectAll
        {
            get => _selectAll;
            set
            {
                _selectAll = value;
                OnPropertyChanged(nameof(SelectAll));
                // Null, the indeterminate state, is only stored and announced; it changes no
                // items.
                if (_selectAll != null)
                    ChangeAllSelection(_selectAll.Value);
            }
        }

        #region IDialogViewModel
        public String DialogTitle => Strings.unreachable_location;

        public IEnumerable<Object> Buttons
        {
            get
            {
                yield return _okButton;
                yield return _cancelButton;
            }
        }

        public void OnShow()
        {
        }

        public void OnClose(Boolean? result)
        {
        }

        public void OnClosing(CancelEventArgs e, Boolean? result)
        {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(Boolean? dialogResult)
        {
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        #endregion
        #region PrivateMethods

        private void SelectionChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (!_adjustingSelection)
            {
                try
                {
                    _adjustingSelection = true;
                    var item = (Selectable<ISelectionItem>) sender;
                    // items selected
                    if (!item.Value.Excluded && item.IsSelected)
                    {
                        // The match is a case-insensitive prefix test on the path string. For
                        // example, ticking included C:\Data also ticks excluded C:\Data\Temp.
                        _selectionItems.Where(s => s.Value.Excluded && s.Value.ItemPath.StartsWith(item.Value.ItemPath, StringComparison.OrdinalIgnoreCase)).ToList()
                            .ForEach
                            (
                                s => s.IsSelected = true
                            );
                    }
                    else if (item.Value.Excluded && !item.IsSelected)
                    {
                        // This is the reverse direction. Unticking excluded C:\Data\Temp unticks
                        // every included item whose path is a prefix of it, such as C:\Data.
                        _selectionItems.Where(s => !s.Value.Excluded && item.Value.ItemPath.StartsWith(s.Value.ItemPath, StringComparison.OrdinalIgnoreCase)).ToList()
                            .ForEach
                            (
                                s => s.IsSelected = false
                            );
                    }
                }
                finally
                {
                    _adjustingSelection = false;
                }
            }
            // Runs even for guarded calls, so the OK state and SelectAll stay current after each
            // individual change.
            RefreshOKButtonAndSelectAll();
        }

        private void ChangeAllSelection(Boolean value)
        {
            try
            {
                _adjustingSelection = true;
                _selectionItems.ForEach
                        (
                            s => s.IsSelected = value
                        );
            }
            finally
            {
                _adjustingSelection = false;
            }
        }

        private void RefreshOKButtonAndSelectAll()
        {
            _okButton.IsEnabled = GetSelectionsToRemove().Any();
            // Writes the field, not the property, so recomputing does not tick or untick items.
            // For example, one of three items ticked gives null.
            if (_selectionItems.All(s => s.IsSelected))
                _selectAll = true;
            else if (_selectionItems.Any(s => s.IsSelected))
                _selectAll = null;
            else
                _selectAll = false;
            OnPropertyChanged(nameof(SelectAll));
        }
        #endregion
    }
}
