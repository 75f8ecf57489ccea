/*
 * Dialog view model for the disconnected-storage settings: the storage root folder, a quota
 * percentage and automatic synchronisation. Values are loaded from the server preferences, and
 * when no root is stored the local "DataFolder" key is used instead. Changing the root or the
 * quota starts an asynchronous disk-usage query that recomputes DisconnectedSize as the quota
 * share of the disk's total size. The OK button runs ApplyChanges and then asks to close the
 * dialog. Before a root change is applied, the user must confirm twice when any save set is
 * synchronized. After the new preferences are written, each synchronized save set's folder under
 * the old root is cleaned. The browse command keeps reopening a folder picker until the user
 * cancels or picks a local, fixed, writable folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingClient;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Utils;
using GarraLia.Utils.IO;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    public class DisconnectedConfigurationViewModelBase : ConfigurationViewModelBase, IDialogViewModel
    {
        private GarroTiaCommandDelegate _browseDisconnectedStoragePathCommand;
        private string _disconnectedStorageRoot;
        private int _disconnectedQuota;
        private long _disconnectedSize;
        private bool _autoSynchronise;
        private bool _dirty;
        private GarroTiaCommandDelegate _okCommand;
        /// <summary>
        /// Slider tick marks at 2, 4, … 100, built once in the constructor.
        /// </summary>
        private DoubleCollection _ticks;

        public DisconnectedConfigurationViewModelBase(IViewModelSelector modelselector, bool showTitleArea)
          : base(modelselector)
        {
            ShowTitleArea = showTitleArea;
            DialogTitle = Strings.disconnected_configuration_title;
            // CreateTicks yields Math.Truncate(i * 2) for i from 1 to 50, giving 50 ticks from 2
            // to 100.
            Ticks = new DoubleCollection(CreateTicks());
            SetOriginalValues();
            // The property setters used by SetOriginalValues mark the model dirty, so the flag is
            // cleared once loading is finished.
            Dirty = false;
            // The OK button carries a null DialogResult and closes through OkCommand, which
            // applies the changes and then raises CloseRequested with true; Cancel only supplies
            // false.
            Buttons = new[] { new DialogButton { Text = Strings.messageBox_ok, DialogResult = null, IsDefault = true, Command = OkCommand }, new DialogButton { Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true } };
        }

        protected override void SetOriginalValues()
        {
            IRemotingServerApplicationPref remotingServerApplicationPref =
              _modelSelector.RemotingClientInstance.ServerApplicationPref;
            // Each of these setters that sees a changed value also starts a disk-usage refresh.
            DisconnectedQuota = remotingServerApplicationPref.DisconnectedQuota;
            DisconnectedStorageRoot = remotingServerApplicationPref.DisconnectedStorageRoot;
            AutoSynchronise = remotingServerApplicationPref.AutoSynchronise;
            if (string.IsNullOrEmpty(DisconnectedStorageRoot))
            {
                // Falls back to the local "DataFolder" setting, with an empty default, when the
                // server stores no root.
                DisconnectedStorageRoot = _modelSelector.RemotingClientInstance.GetLocalConfigurationKeyValue<string>("DataFolder", "");
            }
        }

        public override void ApplyChanges()
        {
            string oldPath = _modelSelector.RemotingClientInstance.ServerApplicationPref.DisconnectedStorageRoot;
            // Compares against the stored preference, not the value loaded into the dialog, so the
            // fallback folder counts as a change when the stored root is empty.
            bool pathChanged = !DisconnectedStorageRoot.PathEquals(oldPath);

            // The confirmation runs before synchronization, so declining reverts every edit, not
            // only the path.
            if (pathChanged && !CanChangeDisconnectedStorageRoot())
            {
                CancelChanges();
                return;
            }

            // A failed synchronization also reverts all edits and writes nothing.
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }

            _modelSelector.RemotingClientInstance.SetPreferencesDisconnectedConfiguration(DisconnectedStorageRoot,
              AutoSynchronise, DisconnectedQuota);
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance,
              UserActionType.ModifyDisconnectedConfiguration, GetActionContext());
            // Cleared before the cleanup loop, so the dialog reads as saved even while old folders
            // are being cleaned.
            Dirty = false;

            // nettoyer le répertoire disconnected de ce dossier
            if (pathChanged)
            {
                // Only save sets that are not in the NotSynchronized state have their folders
                // under the old root cleaned.
                foreach (IRemotingSaveSet saveSet in _modelSelector.RemotingClientInstance.SaveSetServerManager.GetSaveSetList())
                {
                    if (_modelSelector.RemotingClientInstance.GetSynchronizationState(saveSet.SaveSetID) != SynchronizationState.NotSynchronized)
                    {
                        saveSet.CleanDisconnectedFolder(oldPath);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the title area is shown
        /// </summary>
        public bool ShowTitleArea { get; }

        /// <summary>
        /// Gets or sets the path of the folder target where disconnected file are stored.
        /// </summary>
        public string DisconnectedStorageRoot
        {
            get { return _disconnectedStorageRoot; }
            set
            {
                if (SetProperty(ref _disconnectedStorageRoot, value, "DisconnectedStorageRoot"))
                {
                    Dirty = true;
                    RefreshDisconnectedSize();
                }
            }
        }

        /// <summary>
        /// quota d'utilisation du dossier cible des synchros
        /// </summary>
        public int DisconnectedQuota
        {
            get { return _disconnectedQuota; }
            set
            {
                if (SetProperty(ref _disconnectedQuota, value, "DisconnectedQuota"))
                {
                    Dirty = true;
                    RefreshDisconnectedSize();
                }
            }
        }

        /// <summary>
        /// Gets or sets the disconnectedsize computed from the quota and root path and max disconnected size
        /// </summary>
        public long DisconnectedSize
        {
            get { return _disconnectedSize; }
            set { SetProperty(ref _disconnectedSize, value, "DisconnectedSize"); }
        }

        /// <summary>
        /// Gets or sets whether the synchro target is synchronised automatically
        /// </summary>
        public bool AutoSynchronise
        {
            get { return _autoSynchronise; }
            set
            {
                if (SetProperty(ref _autoSynchronise, value, "AutoSynchronise"))
                    Dirty = true;
            }
        }

        public bool Dirty
        {
            get { return _dirty; }
            set { SetProperty(ref _dirty, value, "Dirty"); }
        }

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new GarroTiaCommandDelegate(HistoryCommand.Ok.ToString());
                    _okCommand.ExecuteTargets += ValidateAndClose;
                }
                return _okCommand;
            }
        }

        /// <summary>
        /// Control then close the windows
        /// </summary>
        private void ValidateAndClose()
        {
            // ApplyChanges may revert and return early, but the close request is raised with true
            // either way.
            ApplyChanges();
            OnCloseRequested(true);
        }

        /// <summary>
        /// Detect if we must remove all the disconnected files if the configuration change
        /// </summary>
        private bool CanChangeDisconnectedStorageRoot()
        {
            // With no synchronized save set there is nothing to clean, so the change is allowed
            // without asking.
            if (!_modelSelector.RemotingClientInstance.SaveSetServerManager.GetSaveSetList().Any(
              s => _modelSelector.RemotingClientInstance.GetSynchronizationState(s.SaveSetID) != SynchronizationState.NotSynchronized))
            {
                return true;
            }

            IDialogService dialogservice = GetService<IDialogService>();

            // Two successive Yes answers are needed; a No on either prompt refuses the change.
            if (dialogservice.ShowMessage(Strings.msg_chagnge_disconnectedaveset_confirm1,
              Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.YesNo,
              MessageType.Warning) != MessageBoxResult.Yes)
            {
                return false;
            }

            if (dialogservice.ShowMessage(Strings.msg_disconnectedaveset_confirm2,
              Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.YesNo, MessageType.Warning) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Browse for disconnectedstorage root
        /// </summary>
        private void BrowseDisconnectedStoragePath()
        {
            IFolderDialogService folderService = GetService<IFolderDialogService>();
            IDialogService dialog = GetService<IDialogService>();
            string folder = DisconnectedStorageRoot;
            // Each failed check reopens the picker, starting from the folder the user last chose
            // because it is passed by ref.
            while (true)
            {
                bool? dialogResult = folderService.Show(ref folder, String.Empty,
                  Strings.msg_disconnectedaveset_confirm_title, Environment.SpecialFolder.MyComputer, true, true);
                // Cancelling or choosing an empty path leaves DisconnectedStorageRoot unchanged.
                if (dialogResult != true || String.IsNullOrEmpty(folder))
                {
                    return;
                }
                // A path that is not local and fixed is refused with a warning.
                if (!IOHelper.IsLocalFixedPath(folder))
                {
                    dialog.ShowMessage(Strings.disconnectedaveset_invalid_folder_location,
                      Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.OK, MessageType.Warning);
                    continue;
                }
                // A writable folder ends the loop; otherwise an error is shown and the picker
                // reopens.
                if (_modelSelector.RemotingClientInstance.IsFolderWritable(folder))
                {
                    break;
                }
                dialog.ShowMessage(Strings.local_folder_not_writable,
                  Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.OK, MessageType.Error);
            }
            // Reached only after the break, so the root is set only to a local, fixed, writable
            // folder.
            DisconnectedStorageRoot = folder;
        }

        public ICommand BrowseDisconnectedStoragePathCommand
        {
            get
            {
                if (_browseDisconnectedStoragePathCommand == null)
                {
                    _browseDisconnectedStoragePathCommand = new GarroTiaCommandDelegate(HistoryCommand.BrowseDisconnectedStoragePath.ToString());
                    _browseDisconnectedStoragePathCommand.ExecuteTargets += BrowseDisconnectedStoragePath;
                }
                return _browseDisconnectedStoragePathCommand;
            }
        }

        public override bool IsDirty => Dirty;

        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public override object GetActionContext()
        {
            return new
            {
                DisconnectedStorageRoot,
                DisconnectedQuota,
                AutoSynchronise
            };
        }

        private static IEnumerable<double> CreateTicks()
        {
            // With a step of 2 and 50 steps the ticks run 2, 4, … 100.
            double freq = 2;
            for (int i = 1; i <= 50; i++)
            {
                yield return Math.Truncate(i * freq);
            }
        }

        public DoubleCollection Ticks
        {
            get { return _ticks; }
            set { SetProperty(ref _ticks, value, "Ticks"); }
        }

        /// <summary>
        /// The method is async void, so callers cannot await it; every exception is caught inside
        /// and shown in a dialog.
        /// </summary>
        private async void RefreshDisconnectedSize()
        {
            // The size is reset first, so an empty root or a failed query leaves it at 0.
            DisconnectedSize = 0;
            if (String.IsNullOrEmpty(DisconnectedStorageRoot))
            {
                return;
            }
            try
            {
                DiskUsageInfo duspace = await _modelSelector.RemotingClientInstance.GetDiskUsageAsync(this.DisconnectedStorageRoot);
                // The quota is a percentage of the total size, and the product is taken before the
                // integer division: a total of 500,000,000,000 at 20 gives 100,000,000,000.
                DisconnectedSize = (duspace.TotalSize * DisconnectedQuota) / 100;
            }
            catch (DirectoryNotFoundException)
            {
                // A missing folder gets its own localized message, and any other failure is shown
                // through ShowError.
                GetService<IDialogService>().ShowMessage(Strings.Folder_not_found,
                  Strings.configuration_disconnectedtitle, MessageBoxButton.OK, MessageType.Error);
            }
            catch (Exception ex)
            {
                GetService<IDialogService>().ShowError(ex);
            }
        }

        #region IDialogViewModel

        public string DialogTitle { get; }
        public IEnumerable<object> Buttons { get; }
        public event EventHandler<CloseRequestedEventArgs> CloseRequested;
        /// <summary>
        /// OnShow, OnClose and OnClosing are required by IDialogViewModel and do nothing here.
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

        /// <summary>
        /// Raises CloseRequested with the given result; nothing is raised when no handler is
        /// attached.
        /// </summary>
        protected void OnCloseRequested(bool? dialogResult)
        {
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        #endregion IDialogViewModel
    }
}
