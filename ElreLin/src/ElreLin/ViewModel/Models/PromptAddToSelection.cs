/*
 * A dialog view model that asks the user to pick one save set and whether to save now. The user's
 * choice ends up in CurrentSaveSet and SaveNow. The constructor builds an OK/Cancel button pair
 * and preselects a save set. It uses the same SaveSetType.DEFAULT test that SaveSets applies, so
 * the preselected item is one the list can show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GarraLia.Common.Service;
using GarraLia.ViewModel.Common;

namespace ElreLin.ViewModel.Models
{
    public class PromptAddToSelection : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Holds the save set list for this dialog. The constructor reads its SaveSetList, and so
        /// does every read of SaveSets.
        /// </summary>
        private readonly IViewModelSelector _modeleSelector;
        private readonly DialogButton _okButton;
        private readonly DialogButton _cancelButton;
        private SaveSetViewModelBase _currentSaveSet;
        private bool _saveNow;

        public PromptAddToSelection(IViewModelSelector modelSelector)
        {
            _modeleSelector = modelSelector;
            // OK carries result true and Cancel carries result false. Buttons holds them in that
            // order.
            _okButton = new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok };
            _cancelButton = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };
            Buttons = new[] { _okButton, _cancelButton };
            // Selects the first file backup set, so the starting choice is one the filtered list
            // below offers.
            if (_modeleSelector.SaveSetList != null)
                CurrentSaveSet = _modeleSelector.SaveSetList.FirstOrDefault(s => s.SaveSetType == GarraLia.RemotingSharedLib.Business.SaveSetType.DEFAULT);
        }


        /// <summary>
        /// Builds a new filtered list on every read, using the same DEFAULT test as the
        /// constructor's preselection.
        /// </summary>
        public List<SaveSetViewModelBase> SaveSets
        {
            get { return _modeleSelector.SaveSetList.Where(s => s.SaveSetType == GarraLia.RemotingSharedLib.Business.SaveSetType.DEFAULT).ToList(); }
        }

        public SaveSetViewModelBase CurrentSaveSet
        {
            get { return _currentSaveSet; }
            set { SetProperty(ref _currentSaveSet, value, () => CurrentSaveSet); }
        }

        /// <summary>
        /// Starts false until the user sets it.
        /// </summary>
        public bool SaveNow
        {
            get { return _saveNow; }
            set { SetProperty(ref _saveNow, value, () => SaveNow); }
        } 

        #region Implementation of IDialogViewModel

        public string DialogTitle
        {
            get { return Strings.shell_add_to_saveset; }
        }

        public IEnumerable<object> Buttons { get; private set; }
        /// <summary>
        /// OnShow, OnClose and OnClosing have empty bodies, so showing or closing this dialog runs
        /// no extra step.
        /// </summary>
        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // The null-conditional call means no handler is needed for this to run.
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        #endregion
    }
}
