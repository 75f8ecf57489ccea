using System;
using System.Collections.Generic;
using System.ComponentModel;
using GarraLia.Common.Service;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Dialog showing an error: the message (the exception's own when none is given), the title
    /// (the localized "error" when none is given) and the exception details.
    /// </summary>
    public class ExceptionDialogViewModel : ViewModelBase, IDialogViewModel
    {
        public ExceptionDialogViewModel(Exception exception, string message, string title)
        {
            Exception = exception;
            Message = message ?? exception?.Message;
            DialogTitle = title ?? Strings.error;
            Buttons = new[] { DialogButton.OK };
        }

        public Exception Exception { get; }

        public string Message { get; }

        public string Details => Exception?.FormatDetails();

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
