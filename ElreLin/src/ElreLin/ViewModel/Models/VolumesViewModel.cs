/*
 * A dialog view model layered on VolumesViewModelBase. It adds Validate and Cancel buttons and a
 * resizable window starting at 700 by 350, with no upper size bound. Showing the dialog runs the
 * base class's Init. Closing passes the closing arguments and result to the base class's
 * ConfirmClose. The base Close is overridden with an empty body.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;
using GarraLia.Common.Service;
using GarraLia.Common.Utils.Collections;

using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.Explorer;

namespace ElreLin.ViewModel.Models
{
    public class VolumesViewModel : VolumesViewModelBase, IDialogWindowController, IDialogViewModel
    {        
        /// <summary>
        /// These are the starting size values. The Width and Height setters store what the window
        /// reports and raise a change notice for each.
        /// </summary>
        private double _width = 700;
        private double _height = 350;

        public VolumesViewModel(IViewModelSelector modelSelector, IRemotingSaveSet remotingSaveSet, RangeObservableCollection<ISelectionItem> selections = null,  FileStatisticsModel fileStatisticsModel = null)
            : base(modelSelector, selections, remotingSaveSet, fileStatisticsModel)
        {
            // Validate carries result true and is the default; Cancel carries result false and is
            // the cancel button.
            Buttons = new List<object> { 
                new DialogButton { Text=Strings.profiles_validate, DialogResult = true, IsDefault = true},                
                new DialogButton { Text=Strings.messageBox_cancel, DialogResult = false, IsCancel = true }                
            }.ToArray();
        }

        #region IDialogWindowController pattern


        public bool CanResize
        {
            get { return true; }
        }

        public bool CanClose
        {
            get { return true; }
        }

        public bool CanMaximize
        {
            get { return true; }
        }

        public bool CanMinimize
        {
            get { return false; }
        }

        public double Width
        {
            get { return _width; }
            set { _width = value; OnPropertyChanged("Width"); }
        }

        /// <summary>
        /// The minimum size is 100 by 50, and the maximum is unbounded in both directions.
        /// </summary>
        public double MinWidth
        {
            get { return 100; }
        }

        public double MaxWidth
        {
            get { return Double.PositiveInfinity; }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; OnPropertyChanged("Height"); }
        }

        public double MinHeight
        {
            get { return 50; }
        }

        public double MaxHeight
        {
            get { return Double.PositiveInfinity; }
        }

        #endregion

        #region IDialogViewModel pattern
       
        /// <summary>
        /// It has a public setter and no value assigned here, so it stays null until a caller sets
        /// it.
        /// </summary>
        public string DialogTitle { get; set; }

        public IEnumerable<object> Buttons { get; private set; }
        
        /// <summary>
        /// Init runs when the dialog is shown, not at construction.
        /// </summary>
        public void OnShow()
        {
            Init();
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
            // The base class's ConfirmClose receives the same CancelEventArgs and dialog result
            // that the window passes here.
            ConfirmClose(e, result);
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Raises the <see cref="CloseRequested" /> event.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // Raises CloseRequested with the given result. Nothing happens if no handler is
            // attached.
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }
        #endregion

        #region Overrides of VolumesViewModelBase

        /// <summary>
        /// The empty override means a Close call through the base class type runs no code in this
        /// class.
        /// </summary>
        public override void Close(bool? dialogResult)
        {
        }

        #endregion
    }
}
