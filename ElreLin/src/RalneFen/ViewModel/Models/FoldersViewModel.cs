/*
 * Folder-selection dialog view model built on FoldersViewModelBase that also acts as its own
 * dialog window controller. The constructor fixes the dialog's button row once, adding an info
 * image and an analyse-selection button only for a local file-system factory. The window is
 * resizable, closable and maximizable but not minimizable, with an 800 by 600 minimum and no upper
 * limit. The window lifecycle is passed to base methods: OnShow runs Init, OnClosing runs
 * ConfirmClose, OnClose runs Cleanup. Close does not shut the window itself; it raises
 * CloseRequested with the result for the host to act on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GarroTia.RemotingSharedLib;
using GarroTia.Localization;
using GarroTia.Utils.Diskview;
using GarroTia.ViewModel.Commands;
using GarroTia.ViewModel.Common;
using GarroTia.ViewModel.Common.Data.DiskView;
using GarroTia.ViewModel.Common.Tools;
using GarroTia.Common.Service;
using GarroTia.Common.Utils.Collections;
using GarroTia.Common.Utils.Progress;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using Microsoft.Win32;

namespace RalneFen.ViewModel.Models
{
    public class FoldersViewModel : FoldersViewModelBase,IDialogWindowController, IDialogViewModel
    {
        public FoldersViewModel(IViewModelSelector modelSelector, ObservableCollection<FolderItem> roots, ICollection<ItemBase> excludedItems, 
            FileStatisticsModel fileStatisticsModel, IItemBaseFactory itemBaseFactory, RangeObservableCollection<ISelectionItem> selections,
            ObservableCollection<FilterViewModel> fileFilters, IRemotingSaveSet remotingSaveSet)
            : base(modelSelector, roots, excludedItems, fileStatisticsModel, itemBaseFactory, selections, fileFilters, remotingSaveSet)
        {
            // Validate comes first and reports true; cancel reports false.
            var buttons  = new List<object>(new object[]
                {
                    new DialogButton{Text = Strings.profiles_validate, DialogResult = true, IsDefault=true},
                    new DialogButton{Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true}
                });

            // Inserting at positions 0 and 1 puts the image and then the analyse button before
            // validate, so a local dialog shows image, analyse, validate, cancel, while any other
            // factory type shows only validate, cancel.
            if (itemBaseFactory.FactoryType == FileSystemFactoryType.Local)
            {
                buttons.Insert(0, new DialogImage {ImageResourceKey = "icon_info", ToolTip = Strings.analyse_tooltip});
                buttons.Insert(1, new DialogButton { Text = Strings.analyse_selection, Command = AnalyseSelectionCommand, ImageResourceKey = "icon_analyse"});
            }

            // Buttons is assigned only here and raises no change notification, so the row stays
            // fixed for the dialog's life.
            Buttons = buttons.ToArray();
        }

        #region IDialogWindowController 
        
        public bool CanResize
        {
            get { return true; }
        }
        public bool CanClose { get { return true; } }
        public bool CanMaximize { get { return true; } }
        public bool CanMinimize { get { return false; } }

        /// <summary>
        /// The starting size of 800 by 600 equals MinWidth and MinHeight.
        /// </summary>
        private double _width = 800;
        public double Width
        {
            get { return _width; }
            set
            {
                // Any value is stored without being clamped to MinWidth or MaxWidth.
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public double MinWidth
        {
            get { return 800; }
        }

        public double MaxWidth
        {
            get { return double.PositiveInfinity; }
        }

        private double _height = 600;
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        public double MinHeight
        {
            get { return 600; }
        }

        public double MaxHeight
        {
            get { return double.PositiveInfinity; }
        }

        public string DialogTitle { get; set; }

        public IEnumerable<object> Buttons
        {
            get; private set;
        }

        public void OnShow()
        {
            Init();
        }

        public void OnClose(bool? result)
        {
            Cleanup(result);
        }

        /// <summary>
        /// ConfirmClose receives the cancel arguments, so it can keep the dialog open by setting
        /// Cancel.
        /// </summary>
        public void OnClosing(System.ComponentModel.CancelEventArgs e, bool? result)
        {
            ConfirmClose(e, result);
        }
        
        public event EventHandler<CloseRequestedEventArgs> CloseRequested;
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // Copying the delegate before the null check keeps a handler removed in between from
            // causing a null call.
            EventHandler<CloseRequestedEventArgs> handler = CloseRequested;
            if (handler != null) handler(this, new CloseRequestedEventArgs(dialogResult));
        }
        public override void Close(bool? dialogResult)
        {
            OnCloseRequested(dialogResult);
        }
        #endregion

        protected override void UpdateCountItem(CountItem countItem, ProgressDirectoryScanArgs e)
        {
            // The second argument is always null here.
            countItem.UpdateCount(e, null);
        }

        #region Implementation of FoldersViewModelBase

        protected override IEnumerable<string> GetCurrentCounterTags()
        {
            // Yields an empty sequence, so this dialog reports no counter tags.
            yield break;
        }

        #endregion
    }
}
