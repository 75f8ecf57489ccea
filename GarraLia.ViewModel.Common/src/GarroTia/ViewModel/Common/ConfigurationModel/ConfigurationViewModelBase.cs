/*
 * Abstract base for configuration screens that tracks unsaved edits and commits or reverts them
 * through the shared view-model selector. Subclasses supply the dirty flag, the revert logic and
 * the reload of original values. Save runs ApplyChanges and reports success as having no edits
 * left. CanExit uses the same pieces to let the user save, discard or stay when edits are pending.
 */
using System.Windows;
using System.Windows.Input;
using GarroTia.Common;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
	public abstract class ConfigurationViewModelBase : ViewModelBase
	{
		protected readonly IViewModelSelector _modelSelector;
		private bool _isDropDown;
		private GarroTiaCommandDelegate _applyChanges;
		private GarroTiaCommandDelegate _cancelChanges;

		public abstract bool IsDirty { get; }
		public abstract void CancelChanges();
		protected abstract void SetOriginalValues();

		/// <summary>
		/// Success means ApplyChanges left nothing dirty, so an override of ApplyChanges must clear
		/// the dirty state for Save to return true.
		/// </summary>
		public virtual bool Save()
		{
			ApplyChanges();
			return !IsDirty;
		}

		public ConfigurationViewModelBase(IViewModelSelector modelselector)
		{
			_modelSelector = modelselector;
		}

		public bool ShowAllButtons
		{
			get
			{
				return SoftwareInfo.IsProVersion;
			}
		}

		public bool IsDropDown
		{
			get { return _isDropDown; }
			set
			{
				if(_isDropDown != value)
				{
					_isDropDown = value;
					OnPropertyChanged("IsDropDown");
				}
			}
		}

		/// <summary>
		/// When synchronizing the configuration fails, the pending edits are reverted with
		/// CancelChanges and nothing is saved remotely.
		/// </summary>
		public virtual void ApplyChanges()
		{
			if (!_modelSelector.SynchronizeConfiguration())
			{
				CancelChanges();
				return;
			}
			_modelSelector.RemotingClientInstance.SaveConfiguration();
		}

		/// <summary>
		/// Yes exits only if saving cleared the edits; No discards them and exits; Cancel, or
		/// closing the box, keeps the screen open.
		/// </summary>
		public override bool CanExit()
		{
			if (IsDirty)
			{
				var msgres = this.GetService<IDialogService>().ShowMessage(Strings.configuration_canexitwarningmessage, Strings.configuration_exitcaption, MessageBoxButton.YesNoCancel);
				switch (msgres)
				{
					case MessageBoxResult.Yes:
						return Save();
					case MessageBoxResult.No:
						CancelChanges();
						return true;
					default:
						return false;
				}
			}
			return base.CanExit();
		}

		public ICommand ApplyChangesCommand
		{
			get
			{
				if (_applyChanges == null)
				{
					_applyChanges = new GarroTiaCommandDelegate(HistoryCommand.ApplyChanges.ToString());
					_applyChanges.ExecuteTargets += ApplyChanges;
				}
				return _applyChanges;
			}
		}

		public ICommand CancelChangesCommand
		{
			get
			{
				if (_cancelChanges == null)
				{
					_cancelChanges = new GarroTiaCommandDelegate(HistoryCommand.CancelChanges.ToString());
					_cancelChanges.ExecuteTargets += CancelChanges;
				}
				return _cancelChanges;
			}
		}

	}
}
