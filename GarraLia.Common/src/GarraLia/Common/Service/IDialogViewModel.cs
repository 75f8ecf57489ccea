using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GarraLia.Common.Service
{
    /// <summary>
    /// Lets a dialog service drive a window's lifetime through the view model. OnClosing runs while
    /// the close can still be stopped, because setting e.Cancel keeps the window open. OnClose
    /// follows once the window is gone. Buttons is typed as object, so any button description type
    /// can be supplied.
    /// </summary>
    public interface IDialogViewModel
    {
        /// <summary>
        /// Called when the associated window is shown.
        /// </summary>
        void OnShow();

        /// <summary>
        /// Called when the associated window is closed.
        /// </summary>
        /// <param name="result">The result of the window being closed (e.g. true,
        /// false, or null).</param>
        void OnClose(bool? result);

        /// <summary>
        /// Called when the associated window is closing.
        /// </summary>
        /// <param name="e">The event information related to the closing of the
        /// window.</param>
        /// <param name="result">The result of the window being closed (e.g. true,
        /// false, or null).</param>
        void OnClosing(CancelEventArgs e, bool? result);

        /// <summary>
        /// Occurs when the view-model requests that the associated view be closed.
        /// </summary>
        event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Gets the title of the dialog.
        /// </summary>
        string DialogTitle { get; }

        /// <summary>
        /// Gets a collection of button definitions for the dialog.
        /// </summary>
        IEnumerable<object> Buttons { get; }
    }
}
