using System;
using System.Windows;

namespace GarraLia.Common.Service
{
    /// <summary>
    /// Contract for showing dialogs and message boxes from view models, so callers ask the service
    /// instead of creating windows themselves.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows a dialog based on the specified view model.
        /// </summary>
        /// <param name="viewModel">The view model used to create the dialog.</param>
        bool? Show(IDialogViewModel viewModel);

        /// <summary>
        /// This is the fullest overload. Each shorter one below drops trailing parameters, so an
        /// implementation must pick its own defaults for type, default result and timeout. A null
        /// timeout means no time limit is asked for.
        /// </summary>
        MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageType type,
                                 MessageBoxResult defaultResult, TimeSpan? timeout);

        MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageType type,
                                 MessageBoxResult defaultResult);

        MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageType type);

        MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button);

        MessageBoxResult ShowMessage(string messageBoxText, string caption);

        MessageBoxResult ShowMessage(string messageBoxText);

        /// <summary>
        /// The message and title are optional in turn; with only the exception, any text shown must
        /// come from the exception itself.
        /// </summary>
        void ShowError(Exception exception);

        void ShowError(Exception exception, string message);

        void ShowError(Exception exception, string message, string title);
    }

    /// <summary>
    /// Adds access to a WPF window for code that needs an owner, such as the owner parameter of
    /// IFolderDialogService.Show.
    /// </summary>
    public interface IDialogServiceUI : IDialogService
    {
        /// <summary>
        /// Get window used by UI
        /// </summary>
        Window GetTopWindow();
    }
}
