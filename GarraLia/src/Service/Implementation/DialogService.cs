/*
 * Dialog service that supplies the app's own pieces to WindowDialogServiceBase. These are the
 * product name passed to the base constructor, a message box view model built from the given text,
 * caption, buttons, type, default result and timeout, an exception dialog view model, and a
 * DialogWindow to host dialogs. App registers one instance of it as IDialogService.
 */
using System;
using System.Windows;
using GarraLia.Localization;
using GarraLia.ViewModel.Common;

namespace ElreLin.Service.Implementation
{
    class DialogService : GarraLia.Common.Service.Implementation.WindowDialogServiceBase
    {
        /// <summary>
        /// Reads App.ProductName at construction, which loads the name from the registry or
        /// resources if it is not yet cached.
        /// </summary>
        public DialogService()
            : base(App.ProductName)
        {
        }

        protected override GarraLia.Common.Service.IMessageBoxViewModel CreateMessageBoxViewModel(string messageBoxText,
                                                                                         string caption,
                                                                                         MessageBoxButton button,
                                                                                         GarraLia.Common.Service.MessageType type,
                                                                                         MessageBoxResult defaultResult,
                                                                                         TimeSpan? timeout)
        {
            return BasicMessageBoxViewModel.Create().SetTitle(caption).SetText(messageBoxText).SetButtons(button).SetMessageType(type).SetDefaultResult(defaultResult).SetTimeout(timeout);
        }

        protected override GarraLia.Common.Service.IDialogViewModel CreateExceptionDialogViewModel(Exception exception, string message, string title)
        {
            return new ExceptionDialogViewModel(exception, message, title);
        }

        /// <summary>
        /// DialogWindow binds its caption buttons to the view model when that view model is an
        /// IDialogWindowController.
        /// </summary>
        protected override Window CreateDialogWindow()
        {
            return new DialogWindow();
        }
    }
}
