/*
 * Supplies the concrete pieces that WindowDialogServiceBase builds dialogs from. Message boxes are
 * assembled with BasicMessageBoxViewModel's chained setters. Exceptions are shown through
 * ExceptionDialogViewModel, and every dialog is hosted in a new DialogWindow. The default title is
 * passed straight to the base class.
 */
using System;
using System.Windows;
using GarroTia.Common.Service;
using GarroTia.Common.Service.Implementation;
using GarroTia.Common.Templates;

namespace GarroTia.ViewModel.Common.Service.Implementation
{
    public class DialogService : WindowDialogServiceBase
    {
        public DialogService(String defaultTitle) : base(defaultTitle)
        {
        }

        // MessageBox
        protected override IMessageBoxViewModel CreateMessageBoxViewModel(String messageBoxText, String caption, MessageBoxButton button,
                                                                                                        MessageType type, MessageBoxResult defaultResult, TimeSpan? timeout)
        {
            // Each call builds a new message box model from all the arguments. A null timeout is
            // passed through as given.
            return BasicMessageBoxViewModel.Create()
                                  .SetTitle(caption)
                                  .SetText(messageBoxText)
                                  .SetButtons(button)
                                  .SetMessageType(type)
                                  .SetDefaultResult(defaultResult)
                                  .SetTimeout(timeout);
        }

        // Exception
        protected override IDialogViewModel CreateExceptionDialogViewModel(Exception exception, String message, String title)
        {
            return new ExceptionDialogViewModel(exception, message, title);
        }

        protected override System.Windows.Window CreateDialogWindow()
        {
            // Returns a new window on every call, so no window instance is reused between dialogs.
            return new DialogWindow();
        }
    }
}
