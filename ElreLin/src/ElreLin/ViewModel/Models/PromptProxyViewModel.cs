/*
 * Wraps ProxyViewModel as an OK/Cancel dialog titled with the HTTP proxy string. OK is not tied to
 * validation here: OAuthViewModel.ExecuteProxy calls IsValid after a true result and only then
 * calls Save.
 */
namespace ElreLin.ViewModel.Models
{
    using GarraLia.Common.Service;
    using GarraLia.Utils;
    using GarraLia.ViewModel.Common;
    using GarraLia.ViewModel.Common.ConfigurationModel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net.Configuration;

    public class PromptProxyViewModel : ProxyViewModel, IDialogViewModel
    {
        private readonly DialogButton _okButton;
        private readonly DialogButton _cancelButton;

        public PromptProxyViewModel(IViewModelSelector modelselector) : base(modelselector)
        {
            // This class never changes IsEnabled on OK, so the entered values do not gate closing.
            _okButton = new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok,};
            _cancelButton = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };
            Buttons = new[] { _okButton, _cancelButton };
        }

        public string DialogTitle
        {
            get { return Strings.connection_title_httpproxy; }
        }

        public IEnumerable<object> Buttons { get; private set; }

        /// <summary>
        /// Lifecycle hooks are empty; nothing happens on show or close, and closing is never
        /// cancelled.
        /// </summary>
        public void OnShow() { }
        public void OnClose(bool? result) { }
        public void OnClosing(CancelEventArgs e, bool? result) { }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Copied to a local before invoking so the null check and the call see the same delegate.
        /// </summary>
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            var handler = CloseRequested;
            if (handler != null) handler(this, new CloseRequestedEventArgs(dialogResult));
        }
    }
}
