/*
 * Asks for a computer name and checks it as a network location before the dialog may close with
 * OK. OnClosing blocks the OK close and starts ValidateNetworkLocation, which runs CheckPath on a
 * background task. A successful check raises CloseRequested with true. The next OnClosing then
 * lets the close proceed because _validPath is set. Choosing Cancel cancels a running check
 * through _tokenSource.
 */
namespace GarroTia.ViewModel.Common.Explorer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using GarroTia.Common.Service;

    using Microsoft.Practices.Unity;

    using RemotingSharedLib;

    using GarraLia.DirectoryInfoEx;

    using Localization;

    using System.Threading;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Windows;

    public class PromptAddNetworkLocationViewModel : ViewModelBase, IDialogViewModel
    {
        private string _computerName;

        private bool _validPath;

        private CancellationTokenSource _tokenSource;

        public string ComputerName
        {
            get
            {
                return _computerName;
            }

            set
            {
                SetProperty(ref _computerName, value, nameof(ComputerName));
            }
        }

        /// <summary>
        /// Builds an upper-case UNC root, so srv01 and \\srv01 both become \\SRV01.
        /// </summary>
        public string ComputerPath => @"\\" + ComputerName.TrimStart('\\').ToUpper();

        public bool _checkingPath;

        /// <summary>
        /// The setter disables OK, the first entry of Buttons, while a check runs.
        /// </summary>
        public bool CheckingPath
        {
            get
            {
                return _checkingPath;
            }

            set
            {
                SetProperty(ref _checkingPath, value, nameof(CheckingPath));
                ((DialogButton)Buttons.ElementAt(0)).IsEnabled = !value;
            }
        }

        public PromptAddNetworkLocationViewModel()
        {
            var okButton = new DialogButton
            {
                DialogResult = true,
                IsDefault = true,
                Text = Strings.messageBox_ok
            };

            var cancelButton = new DialogButton
            {
                DialogResult = false,
                IsCancel = true,
                Text = Strings.messageBox_cancel
            };

            Buttons = new[] { okButton, cancelButton };
        }

        public string DialogTitle => Strings.add_network_location;

        public IEnumerable<object> Buttons { get; private set; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        /// <summary>
        /// An empty name keeps the dialog open without checking. An OK before a successful check
        /// starts one and keeps the dialog open, and the result comes later through CloseRequested.
        /// </summary>
        public void OnClosing(CancelEventArgs e, bool? result)
        {
            if (result == true && string.IsNullOrEmpty(ComputerName))
            {
                e.Cancel = true;
                return;
            }

            if (result == true && !_validPath)
            {
                ValidateNetworkLocation();
                e.Cancel = true;
            }

            if (result == false && _tokenSource != null)
            {
                _tokenSource.Cancel();
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            var handler = CloseRequested;
            handler?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        /// <summary>
        /// This method is async void, so every failure is handled here: cancellation is ignored,
        /// other errors are shown, and CheckingPath is reset in every case. Each check creates a
        /// new token source.
        /// </summary>
        private async void ValidateNetworkLocation()
        {
            var dialogService = GetService<IDialogService>();

            try
            {
                _tokenSource = new CancellationTokenSource();
                var token = _tokenSource.Token;
                await Task.Factory.StartNew(() => CheckPath(token), token);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                dialogService.ShowError(ex);
            }
            finally
            {
                CheckingPath = false;
            }
        }

        /// <summary>
        /// For a file-system location, reaching the line after the remoting query counts as valid,
        /// and any exception goes to the caller's handler. Otherwise validity comes from Exists.
        /// </summary>
        private void CheckPath(CancellationToken ct)
        {
            _validPath = false;
            CheckingPath = true;

            var dInfo = new DirectoryInfoEx(ComputerPath);
            if (dInfo.IsFileSystem)
            {
                GetService<IRemotingClient>().GetFolderInfo(ComputerPath);
                _validPath = true;
            }
            else
            {
                _validPath = dInfo.Exists;
            }

            CheckingPath = false;

            // Cancellation is checked only after the check ends. Throwing with the task's own
            // token makes the awaited task cancelled, and ValidateNetworkLocation ignores that.
            if (ct.IsCancellationRequested)
            {
                ct.ThrowIfCancellationRequested();
            }
            else if (!_validPath)
            {
                GetService<IDialogService>().ShowMessage(Strings.invalid_network_location, Strings.invalid_network_location_title, MessageBoxButton.OK, MessageType.Warning);
            }
            else
            {
                OnCloseRequested(true);
            }
        }
    }
}
