/*
 * Base view model for a modal progress dialog. Derived classes supply Subscribe and Unsubscribe,
 * which run from OnShow and OnClose, and push values through ReportProgress into Progress, which
 * raises a change notification on each write. The constructor sets cancelability: with canCancel
 * the dialog gets a single Cancel button that returns false; without it, there are no buttons and
 * CanClose starts false.
 */
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Utils;
using System;
using System.ComponentModel;

namespace GarraLia.ViewModel.Common {
    public abstract class ProgressDialogViewModel : ViewModelBase, IDialogViewModel, IDialogWindowController {

        protected IViewModelSelector ViewModelSelector;
        private long _progress;

        protected ProgressDialogViewModel() {
        }

        protected ProgressDialogViewModel(IViewModelSelector viewModelSelector, string title, string message, bool canCancel) {
            DialogTitle = title;
            Message = message;
            ViewModelSelector = viewModelSelector;
            if (canCancel) {
                Buttons = new[] { new DialogButton { Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true } };
            } else {
                // The field is written directly, so no CanClose notification is raised during
                // construction; a derived class can allow closing later through the protected
                // setter.
                _canClose = false;
                Buttons = new DialogButton[] { };
            }
        }

        protected abstract void Subscribe();

        protected abstract void Unsubscribe();

        public string Message {
            get; set;
        }

        public long Progress {
            get { return _progress; }
            set {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Overridable hook so a subclass can adjust a value before it reaches the bound Progress
        /// property.
        /// </summary>
        protected virtual void ReportProgress(long value) {
            Progress = value;
        }

        public string DialogTitle {
            get; private set;
        }

        public System.Collections.Generic.IEnumerable<object> Buttons {
            get;
            private set;
        }

        /// <summary>
        /// Subscription begins only once the dialog is shown and is paired with Unsubscribe in
        /// OnClose, so anything raised before OnShow is not observed.
        /// </summary>
        public virtual void OnShow() {
            Subscribe();
        }

        public void OnClose(bool? result) {
            Unsubscribe();
        }

        public void OnClosing(CancelEventArgs e, bool? result) {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void OnCloseRequested(bool? result) {
            if (CloseRequested != null) { CloseRequested(this, new CloseRequestedEventArgs(result)); }
        }

        public bool CanResize => false;

        private bool _canClose = true;

        public bool CanClose {
            get => _canClose;
            protected set {
                _canClose = value;
                OnPropertyChanged("CanClose");
            }
        }

        public bool CanMaximize => false;

        public bool CanMinimize => false;

        /// <summary>
        /// Always reports NaN and discards assignments, so width cannot be changed through this
        /// view model; Height behaves the same way.
        /// </summary>
        public double Width {
            get { return double.NaN; }
            set { }
        }

        public double MinWidth => 0.0;

        public double MaxWidth => double.PositiveInfinity;

        public double Height {
            get { return double.NaN; }
            set { }
        }

        public double MinHeight => 0.0;

        public double MaxHeight => double.PositiveInfinity;
    }
}
