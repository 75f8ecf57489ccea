/*
 * Drives a software update through the remote client: it checks for an update, decides by update
 * level what to tell or ask the user, and runs the install. The install runs on a worker thread
 * while a progress dialog is shown. A ManualResetEvent holds the worker after UpdateSoftware
 * returns until the dialog has closed. The scheduler is put on standby before updating and is
 * restarted when the update throws.
 */
using System;
using System.Windows;
using GarroTia.Common;
using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Exceptions;
using Microsoft.Practices.ServiceLocation;

namespace GarroTia.ViewModel.Common.Data
{
	public class UpdateManager
	{
		private readonly IViewModelSelector _viewModelSelector;
		/// <summary>
		/// Install method for the next update only; DoInstall reads it and then resets it to
		/// WithGui.
		/// </summary>
		public SoftwareInstallMethod Method { get; set; }

		public UpdateManager(IViewModelSelector viewModelSelector)
		{
			_viewModelSelector = viewModelSelector;
			Method = SoftwareInstallMethod.WithGui;
		}

		public UpdateInfo CheckForUpdate(out string message)
		{
			return _viewModelSelector.RemotingClientInstance.CheckForUpdate(out message);
		}

		public LocalizedStrings Strings { get { return LocalizedStrings.Instance; } }
		public string UpdateTitle { get { return string.Format("{0} - {1}", _viewModelSelector.ProductName, Strings.dashboard_update); } }

		public void Install(UpdateInfo updateInfo, string updateMessage)
		{
			// GreaterVersion shows the message as an error. Recommended shows the
			// dashboard_noUpdate text and installs nothing. Security asks and installs on Yes.
			// Critical shows the message with a 30-second TimeSpan, then installs without asking.
			// Other levels do nothing.
			switch (updateInfo.Level)
			{
				case UpdateLevel.GreaterVersion:
					_viewModelSelector.ShowMessage(Strings.error, updateMessage, MessageType: MessageType.CriticalWarning);
					break;
				case UpdateLevel.Recommended:
					_viewModelSelector.ShowMessage(UpdateTitle, Strings.dashboard_noUpdate, MessageType: MessageType.InformationWarning);
					break;
				case UpdateLevel.Security:
					updateMessage = updateMessage + "\n" + Strings.dashboard_updateInstallQuestion;
					var res = _viewModelSelector.OpenMessageBox(UpdateTitle, updateMessage, MessageType.InformationWarning);
					if (res == MessageBoxReturnType.Yes) Install(updateInfo);
					break;
				case UpdateLevel.Critical:
					updateMessage = updateMessage + "\n" + Strings.dashboard_updateInstallAffirmation;
					_viewModelSelector.ShowMessage(UpdateTitle, updateMessage, TimeSpan: TimeSpan.FromSeconds(30d), MessageType: MessageType.InformationWarning);
					Install(updateInfo);
					break;
			}
		}

		public void Install(UpdateInfo updateInfo)
		{
			var viewModel = new UpdateProgressDialogViewModel(_viewModelSelector, UpdateTitle, Strings.downloading_update);
			var handle = new System.Threading.ManualResetEvent(false);

			// BeginInvoke runs DoInstall on a thread-pool thread so the dialog can be shown here;
			// CompleteInstall ends the call.
			var asyncDelegate = new Func<bool>(() => DoInstall(handle));
			asyncDelegate.BeginInvoke(CompleteInstall, null);

			// A true result stores the current time, in ticks, as the last update date. The handle
			// is set afterwards whatever the result, which releases the worker.
			var res = ServiceLocator.Current.GetInstance<IDialogService>().Show(viewModel);
			if (res == true)
			{
				_viewModelSelector.RemotingClientInstance.ApplicationPreferences.Local.LastUpdateDate = DateTime.Now.Ticks;
				_viewModelSelector.RemotingClientInstance.SavePreferences();
			}
			handle.Set();
		}

		private bool DoInstall(System.Threading.WaitHandle waitHandle)
		{
			try
			{
				var method = Method;
				Method = SoftwareInstallMethod.WithGui;
				_viewModelSelector.RemotingClientInstance.StandByScheduler();
				var res = _viewModelSelector.RemotingClientInstance.UpdateSoftware(method);
				// Blocks until Install sets the handle after the dialog closes.
				waitHandle.WaitOne();
				return res;
			}
			catch (UpdateNotAvailableException)
			{
				// An update that is not available restarts the scheduler and returns false without
				// showing a message.
				_viewModelSelector.RemotingClientInstance.StartScheduler();
				// already uptodate, do nothing
				return false;
			}
			catch (Exception ex)
			{
				_viewModelSelector.RemotingClientInstance.StartScheduler();
				// The error dialog is queued on the UI dispatcher because this code runs on the
				// worker thread.
				var act = new System.Action(() => ServiceLocator.Current.GetInstance<IDialogService>().ShowError(ex, Strings.error_launching_update));
				Application.Current.Dispatcher.BeginInvoke(act);
				return false;
			}
		}

		private void CompleteInstall(IAsyncResult ar)
		{
			// EndInvoke must be called on the delegate that started the call, which is recovered
			// from the remoting AsyncResult; its return value is discarded.
			var result = ar as System.Runtime.Remoting.Messaging.AsyncResult;
			if (result == null) return;
			var asyncDelegate = result.AsyncDelegate as Func<bool>;
			if (asyncDelegate == null) return;
			asyncDelegate.EndInvoke(ar);
		}
	}
}
