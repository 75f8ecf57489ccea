/*
 * Backs a dialog for picking a RestoreRule. It holds the choice in SelectedRestoreRule, raising a
 * notification on each assignment, and offers OK, which returns true, and Cancel, which returns
 * false. Its show, close and closing hooks do nothing, and CloseRequested is raised only from the
 * protected OnCloseRequested.
 */
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GarraLia.ViewModel.Common {
    public class RestoreRulesViewModel : ViewModelBase, IDialogViewModel {
        public RestoreRulesViewModel() {
            // OK is the default button and Cancel the cancel button, so Enter and Escape map to
            // results true and false respectively.
            Buttons = new[] {
                new DialogButton { Text = Strings.messageBox_ok, DialogResult = true, IsDefault = true },
                new DialogButton { Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true },
            };
        }
        private RestoreRule _selectedRestoreRule;

        public RestoreRule SelectedRestoreRule {
            get { return _selectedRestoreRule; }
            set {
                // No equality check is made, so assigning the same rule again still raises
                // SelectedRestoreRule.
                _selectedRestoreRule = value;
                OnPropertyChanged("SelectedRestoreRule");
            }
        }

        public string DialogTitle { get; set; }

        public IEnumerable<Object> Buttons { get; private set; }

        public void OnShow() {
        }

        public void OnClose(bool? result) {
        }

        public void OnClosing(CancelEventArgs e, bool? result) {
        }

        public event System.EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult) {
            // Without any subscriber the request is dropped and nothing closes.
            if (CloseRequested != null) {
                CloseRequested(this, new CloseRequestedEventArgs(dialogResult));
            }
        }
    }
}
