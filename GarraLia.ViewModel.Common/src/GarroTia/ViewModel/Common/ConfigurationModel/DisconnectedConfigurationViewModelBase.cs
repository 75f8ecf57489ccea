/*
 * Edits the server-side disconnected storage preferences: root folder, quota percentage and
 * automatic synchronization, shown as a dialog with OK and Cancel buttons. SetOriginalValues loads
 * these from server preferences, falling back to a registry data folder when no root is stored.
 * Each change to the root or the quota recomputes DisconnectedSize from disk usage,
 * asynchronously. ApplyChanges asks for confirmation when a root change affects synchronized save
 * sets, then synchronizes, saves and logs. After that it cleans the old folder for those save
 * sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions.Core;
using GarroTia.Utils.IO;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
	public class DisconnectedConfigurationViewModelBase : ConfigurationViewModelBase, IDialogViewModel
	{
		public DisconnectedConfigurationViewModelBase(IViewModelSelector modelselector, bool showTitleArea)
			: base(modelselector)
		{
			ShowTitleArea = showTitleArea;
			DialogTitle = Strings.disconnected_configuration_title;
			Ticks = new DoubleCollection(CreateTicks());
			// Loading goes through setters that set Dirty and start size refreshes, so Dirty is
			// cleared afterwards.
			SetOriginalValues();
			Dirty = false;
			// OK has no dialog result of its own and closes through OkCommand, which applies
			// first. Cancel closes with false without applying.
			Buttons = new[]
			{
				new DialogButton {Text = Strings.messageBox_ok, DialogResult = null, IsDefault = true, Command = OkCommand},
				new DialogButton {Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true},
			};
        }

		protected override void SetOriginalValues()
		{
			IServerApplicationPref serverPref = _modelSelector.RemotingClientInstance.ApplicationPreferences.Server;
			DisconnectedQuota = serverPref.DisconnectedQuota;
			DisconnectedStorageRoot = serverPref.DisconnectedStorageRoot;
			AutoSynchronise = serverPref.AutoSynchronise;
			// The fallback assignment also sets Dirty and refreshes the size; the registry lookup
			// defaults to an empty string.
			if (String.IsNullOrEmpty(DisconnectedStorageRoot))
				DisconnectedStorageRoot = RegistryHelper.GetKeyValue("DataFolder", "");
		}

		public override void ApplyChanges()
		{
			IServerApplicationPref serverPref = _modelSelector.RemotingClientInstance.ApplicationPreferences.Server;
			string oldDisconnectedStoragePath = serverPref.DisconnectedStorageRoot;
			// Paths are compared with IsIdenticalPath, not plain string equality. The old path is
			// captured before it is overwritten so its folder can be cleaned later.
			bool pathHasChanged = !DisconnectedStorageRoot.IsIdenticalPath(oldDisconnectedStoragePath);
			// Declining the confirmation reverts all edits, not only the path.
			if (pathHasChanged && !CanChangeDisconnectedStorageRoot())
			{
				CancelChanges();
				return;
			}
			if (!_modelSelector.SynchronizeConfiguration())
			{
				CancelChanges();
				return;
			}

			serverPref.DisconnectedStorageRoot = DisconnectedStorageRoot;
			serverPref.AutoSynchronise = AutoSynchronise;
			serverPref.DisconnectedQuota = DisconnectedQuota;
			_modelSelector.RemotingClientInstance.SavePreferences();
			_modelSelector.RemotingClientInstance.SaveConfiguration();
			UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.DisconnectedModified, GetActionContext());
			Dirty = false;
			// Cleanup runs only after preferences and configuration are saved, and it skips save
			// sets in the Unsynchronized state.
			if (pathHasChanged)
			{
				foreach (var saveSet in _modelSelector.RemotingClientInstance.SaveSetServerManager.GetSaveSetList())
				{
					if (_modelSelector.RemotingClientInstance.GetSynchronizationState(saveSet.SaveSetId) != SynchronizationState.Unsynchronized)
						saveSet.CleanDisconnectedFolder(oldDisconnectedStoragePath);
				}
			}

		}

		#region Props

		public bool ShowTitleArea { get; }

		private string _disconnectedStorageRoot;

		public string DisconnectedStorageRoot
		{
			get { return _disconnectedStorageRoot; }
			set
			{
				// SetProperty returns true only when the value changed, so setting an equal value
				// neither sets Dirty nor refreshes the size.
				if (SetProperty(ref _disconnectedStorageRoot, value, () => DisconnectedStorageRoot))
				{
					Dirty = true;
					RefreshDisconnectedSize();
				}
			}
		}

		private int _disconnectedQuota;

		public int DisconnectedQuota
		{
			get { return _disconnectedQuota; }
			set
			{
				if (SetProperty(ref _disconnectedQuota, value, () => DisconnectedQuota))
				{
					Dirty = true;
					RefreshDisconnectedSize();
				}
			}
		}

		private long _disconnectedSize;

		public long DisconnectedSize
		{
			get { return _disconnectedSize; }
			set { SetProperty(ref _disconnectedSize, value, () => DisconnectedSize); }
		}

		private bool _autoSynchronise;

		public bool AutoSynchronise
		{
			get { return _autoSynchronise; }
			set { if (SetProperty(ref _autoSynchronise, value, () => AutoSynchronise)) { Dirty = true; } }
		}

		private bool _dirty;

		public bool Dirty
		{
			get { return _dirty; }
			set { SetProperty(ref _dirty, value, () => Dirty); }
		}

		#endregion

		#region Commands

		/// <summary>
		/// Copying the delegate to a local variable stops a concurrent unsubscribe between the null
		/// check and the call from leaving it null.
		/// </summary>
		protected void OnCloseRequested(bool? dialogResult)
		{
			var handler = CloseRequested;
			if (handler != null)
				handler(this, new CloseRequestedEventArgs(dialogResult));
		}

		private GarroTiaCommandDelegate _browseDisconnectedStoragePathCommand;

		public ICommand BrowseDisconnectedStoragePathCommand
		{
			get
			{
				if (_browseDisconnectedStoragePathCommand == null)
				{
					_browseDisconnectedStoragePathCommand = new GarroTiaCommandDelegate(HistoryCommand.BrowseFolder.ToString());
					_browseDisconnectedStoragePathCommand.ExecuteTargets += BrowseDisconnectedStoragePath;
				}
				return _browseDisconnectedStoragePathCommand;
			}
		}

		private GarroTiaCommandDelegate _okCommand;

		public ICommand OkCommand
		{
			get
			{
				if (_okCommand == null)
				{
					_okCommand = new GarroTiaCommandDelegate(HistoryCommand.OKBtn.ToString());
					_okCommand.ExecuteTargets += ValidateAndClose;
				}
				return _okCommand;
			}
		}

		/// <summary>
		/// Closing with true follows ApplyChanges whether it saved or reverted.
		/// </summary>
		private void ValidateAndClose()
		{
			ApplyChanges();
			OnCloseRequested(true);
		}


		#endregion


		public override bool IsDirty
		{
			get { return Dirty; }
		}

		private bool CanChangeDisconnectedStorageRoot()
		{
			// All returns true for an empty save set list, so with no save sets the root changes
			// without a prompt. Otherwise two warnings in a row must both be answered Yes.
			if (_modelSelector.RemotingClientInstance.SaveSetServerManager.GetSaveSetList().All(
				s => _modelSelector.RemotingClientInstance.GetSynchronizationState(s.SaveSetId) ==
					 SynchronizationState.Unsynchronized))
				return true;
			var dialogService = GetService<IDialogService>();
			if (dialogService.ShowMessage(Strings.msg_chagnge_disconnectedaveset_confirm1, Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.YesNo, MessageType.Warning) != MessageBoxResult.Yes)
				return false;
			return dialogService.ShowMessage(Strings.msg_disconnectedaveset_confirm2, Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.YesNo, MessageType.Warning) == MessageBoxResult.Yes;

		}

		private void BrowseDisconnectedStoragePath()
		{
			var dialogService = GetService<IFolderDialogService>();
			var messageBoxService = GetService<IDialogService>();
			var path = DisconnectedStorageRoot;
			// Reopens the folder dialog, starting from the last chosen path, until a local, fixed,
			// writable folder is picked. Cancelling or an empty path leaves
			// DisconnectedStorageRoot unchanged.
			while (true)
			{
				if (dialogService.Show(ref path, string.Empty, Strings.msg_disconnectedaveset_confirm_title, Environment.SpecialFolder.MyComputer, true, true, null) != true || string.IsNullOrEmpty(path))
					return;
				if (!IOHelper.IsLocalFixedPath(path))
				{
					messageBoxService.ShowMessage(Strings.disconnectedaveset_invalid_folder_location, Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.OK, MessageType.Warning);
					continue;
				}
				if (!_modelSelector.RemotingClientInstance.IsFolderWritable(path))
				{
					messageBoxService.ShowMessage(Strings.local_folder_not_writable, Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.OK, MessageType.Error);
					continue;
				}

				break;
			}
			DisconnectedStorageRoot = path;
		}

		public override void CancelChanges()
		{
			SetOriginalValues();
			Dirty = false;
		}

		public override object GetActionContext()
		{
			return new { DisconnectedStorageRoot, DisconnectedQuota, AutoSynchronise };
		}

		#region Helper Methods

		/// <summary>
		/// Yields 50 values, i times 2 for i from 1 to 50, which gives 2 through 100; truncation
		/// has no effect on these whole products.
		/// </summary>
		private static IEnumerable<double> CreateTicks()
		{
			double freq = 2d;
			for (int i = 1; i <= 50; ++i)
				yield return Math.Truncate(i * freq);
		}

		#endregion

		#region CAC_Helper

		private DoubleCollection _ticks;
		public DoubleCollection Ticks
		{
			get { return _ticks; }
			set { SetProperty(ref _ticks, value, () => Ticks); }
		}

		/// <summary>
		/// As an async void method, it first resets the size to 0, so the size reads 0 while disk
		/// usage is awaited and stays 0 for an empty root. The result is TotalSize times the quota
		/// divided by 100, in long arithmetic: a total of 500,000,000,000 with quota 20 gives
		/// 100,000,000,000. A missing folder gets its own message; any other exception goes to
		/// ShowError.
		/// </summary>
		private async void RefreshDisconnectedSize()
		{
			DisconnectedSize = 0;
			if (String.IsNullOrEmpty(DisconnectedStorageRoot))
				return;
			try
			{
				var diskUsageInfos = await _modelSelector.RemotingClientInstance.GetDiskUsageAsync(DisconnectedStorageRoot);
				DisconnectedSize = diskUsageInfos.TotalSize * DisconnectedQuota / 100;
			}
			catch (DirectoryNotFoundException)
			{
				GetService<IDialogService>().ShowMessage(GarroTia.ViewModel.Common.Strings.Folder_not_found,
					GarroTia.ViewModel.Common.Strings.configuration_disconnectedtitle, MessageBoxButton.OK, MessageType.Error);
			}
			catch (Exception e)
			{
                GetService<IDialogService>().ShowError(e);

			}
		}

		#endregion


		#region IDialogViewModel

		public string DialogTitle { get; }

		public IEnumerable<object> Buttons { get; }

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

		#endregion

	}
}
