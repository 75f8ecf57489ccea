/*
 * The base for a dialog service that shows modal windows driven by view models, including message
 * boxes and error dialogs. Subclasses supply the window and the message and exception view models.
 * Every request goes through Show, which runs DoShow at once on the application dispatcher's
 * thread, or else on a new STA thread while the caller blocks. DoShow takes the current top window
 * as owner, pushes the new window on a per-thread stack and hands it to DialogWindowManager.
 * DialogWindowManager wires the window to the view model, shows it modally and pops it from the
 * stack when it closes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Exceptions;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Threading;
using GarraLia.Common.Templates.Controls;
using System.Windows.Data;
using GarraLia.Common.Utils;
using GarraLia.RemotingSharedLib.Utils;
using System.Windows.Threading;
using GarraLia.Common.Utils.Extensions;
using CommonServiceLocator;

namespace GarraLia.Common.Service.Implementation
{
    public abstract class WindowDialogServiceBase : IDialogServiceUI
    {
        #region IDialogService Members

        protected WindowDialogServiceBase(string defaultTitle)
        {
            // The application dispatcher is captured once. Show compares the calling thread
            // against it to choose between the inline path and the thread path.
            _dispatcher = Application.Current.Dispatcher;
            this._defaultTitle = defaultTitle;
        }

        public bool? Show(IDialogViewModel viewModel)
        {
            // On the UI thread the dialog runs inline, inside the nested loop of ShowDialog.
            if (_dispatcher.CheckAccess())
            {
                return DoShow(viewModel);
            }
            else
            {
                // The lambda writes retValue on the new thread; it is read only after WaitOne
                // returns.
                bool? retValue = null;

                ManualResetEvent resetEvent = new ManualResetEvent(false);

                // WPF windows need an STA thread, so a thread that cannot use the UI dispatcher
                // gets its own STA thread. The window then belongs to that thread, and that thread
                // has its own window stack.
                Thread newThread = ThreadHelper.CreateThread(
                    new ThreadStart(
                        () =>
                        {
                            try
                            {
                                retValue = DoShow(viewModel);
                            }
                            finally
                            {
                                // The event is set in finally, so the waiting caller is released
                                // even when DoShow throws; retValue then stays null.
                                resetEvent.Set();
                            }
                        }
                        ));

                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                // Blocks the calling thread until the dialog closes, so both paths return
                // synchronously.
                resetEvent.WaitOne();

                return retValue;
            }
        }

        public MessageBoxResult ShowMessage(string messageBoxText,
                                                            string caption,
                                                            MessageBoxButton button,
                                                            MessageType type,
                                                            MessageBoxResult defaultResult,
                                                            TimeSpan? timeout)
        {
            // The subclass builds the view model. The button the user chose is read from
            // viewModel.Result, not from the bool? that Show returns.
            var viewModel = CreateMessageBoxViewModel(messageBoxText, caption, button, type, defaultResult, timeout);

            Show(viewModel);

            return viewModel.Result;
        }

        public MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageType type, MessageBoxResult defaultResult)
        {
            return ShowMessage(messageBoxText, caption, button, type, defaultResult, timeout: null);
        }

        public MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageType type)
        {
            // The default result depends on the buttons, e.g. YesNoCancel gives No and OKCancel
            // gives OK.
            MessageBoxResult defaultResult = GetDefaultResult(button);
            return ShowMessage(messageBoxText, caption, button, type, defaultResult, timeout: null);
        }

        public MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxResult defaultResult = GetDefaultResult(button);
            return ShowMessage(messageBoxText, caption, button, MessageType.None, defaultResult, timeout: null);
        }

        public MessageBoxResult ShowMessage(string messageBoxText, string caption)
        {
            return ShowMessage(messageBoxText, caption, MessageBoxButton.OK, MessageType.None, MessageBoxResult.OK, timeout: null);
        }

        public MessageBoxResult ShowMessage(string messageBoxText)
        {
            // Without a caption, the title passed to the constructor is used.
            return ShowMessage(messageBoxText, _defaultTitle, MessageBoxButton.OK, MessageType.None, MessageBoxResult.OK, timeout: null);
        }

        public void ShowError(Exception exception)
        {
            // exception must not be null, because its Message is read here.
            ShowError(exception, exception.Message);
        }

        public void ShowError(Exception exception, string message)
        {
            ShowError(exception, message, title: null);
        }

        public void ShowError(Exception exception, string message, string title)
        {
            // These two exception types are dropped silently: no dialog is shown and the method
            // simply returns.
            if (exception is MaintenanceException
                || exception is AuthenticationException)
            {
                return;
            }

            var viewModel = CreateExceptionDialogViewModel(exception, message, title);

            Show(viewModel);
        }

        public Window GetTopWindow()
        {
            return GetTopWindowCore();
        }

        #endregion

        #region Private Fields

        private readonly Dispatcher _dispatcher;
        private readonly string _defaultTitle;

        /// <summary>
        /// ThreadStatic gives each thread its own stack. A field initializer would run only for the
        /// first thread, so the stack is created lazily by EnsureWindowStackInitialized.
        /// </summary>
        [ThreadStatic]
        private static Stack<Window> _windows;

        #endregion

        #region Protected

        protected abstract IMessageBoxViewModel CreateMessageBoxViewModel(string messageBoxText,
                                                                   string caption,
                                                                   MessageBoxButton button,
                                                                   MessageType type,
                                                                   MessageBoxResult defaultResult,
                                                                   TimeSpan? timeout);

        /// <summary>
        /// The title may be null; the subclass decides how to handle a missing title.
        /// </summary>
        protected abstract IDialogViewModel CreateExceptionDialogViewModel(Exception exception, string message, string title);

        /// <summary>
        /// Called once per DoShow. The returned window is shown modally and pushed on the stack for
        /// as long as it is open.
        /// </summary>
        protected abstract Window CreateDialogWindow();

        #endregion
        #region Private methods

        private static void PushWindow(Window window)
        {
            EnsureWindowStackInitialized();
            _windows.Push(window);
        }

        /// <summary>
        /// On the UI thread, a new stack is seeded with the main window, so the first dialog there
        /// gets it as owner. If MainWindow is null, a null entry is pushed and the top window is
        /// null. On any other thread the stack starts empty, so the first dialog there has no
        /// owner.
        /// </summary>
        private static void EnsureWindowStackInitialized()
        {
            if (_windows == null)
            {
                _windows = new Stack<Window>();
                // Application.MainWindow can only be read on the UI thread, so the thread is
                // checked first.
                if (Application.Current.Dispatcher.CheckAccess())
                    _windows.Push(Application.Current.MainWindow);
            }
        }

        private static void PopWindow(Window w)
        {
            // The stack is popped only when the closing window is on top; a window that closes out
            // of order is left in the stack.
            if (_windows != null && _windows.Count > 0 && _windows.Peek() == w)
                _windows.Pop();
        }

        private static Window GetTopWindowCore()
        {
            EnsureWindowStackInitialized();
            // An empty stack gives null, which DoShow passes on as "no owner".
            return (_windows.Count > 0) ? _windows.Peek() : null;
        }

        private static MessageBoxResult GetDefaultResult(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    return MessageBoxResult.No;
                default:
                    return MessageBoxResult.OK;
            }
        }

        private bool? DoShow(IDialogViewModel viewModel)
        {
            Window window = CreateDialogWindow();
            // The owner is read before the push; otherwise the new window would become its own
            // owner.
            Window owner = GetTopWindowCore();
            PushWindow(window);
            // PopWindow is the close action, so the stack drops this window when it closes.
            var wndSetup = new DialogWindowManager(window, PopWindow);
            return wndSetup.Show(viewModel, owner);
        }

        #endregion

        #region Helper classes

        /// <summary>
        /// Ties one window to one view model for a modal show. Window events are attached in the
        /// constructor. The view model and dispatcher handlers are attached in Show and removed in
        /// its finally block.
        /// </summary>
        private class DialogWindowManager
        {
            private readonly Window _window;
            private readonly Action<Window> _closeAction;
            private IDisposable _cursorContext;

            public DialogWindowManager(Window window, Action<Window> closeAction)
            {
                if (window == null)
                    throw new ArgumentNullException(nameof(window));

                this._window = window;
                this._closeAction = closeAction;

                _window.Loaded += _window_Loaded;
                _window.Closing += _window_Closing;
                _window.Closed += _window_Closed;
                // The last argument is true, so Click events already marked handled by a button or
                // command still reach Button_Click.
                _window.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Button_Click), true);
            }

            public bool? Show(IDialogViewModel viewModel, Window owner)
            {
                if (_window == null)
                    return false;

                GlassWindow glassWnd = null;

                try
                {
                    // DataContext is set first, so the bindings below and the Loaded, Closing and
                    // Closed handlers all see this view model.
                    _window.DataContext = viewModel;

                    // these need to be set as many times as we show different dialogs sharing
                    // one window instance
                    _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                    // Only a loaded owner is assigned. If setting Owner throws
                    // InvalidOperationException, it is caught, and the window keeps CenterScreen
                    // with no owner.
                    if (owner != null && owner.IsLoaded)
                    {

                        try
                        {
                            _window.Owner = owner;
                            if (owner.IsVisible && owner.WindowState != WindowState.Minimized)
                            {
                                _window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            }

                        }
                        catch (InvalidOperationException)
                        {
                            // occurs if the window is not visible or
                            // some other user interaction is in progress
                            // e.g. a business rule dialog is open
                        }
                    }

                    #region makes sure the message window will be visible (or at least in the task bar) if the main window isn't

                    // This block runs only on the UI thread, because MainWindow cannot be read
                    // from other threads; dialogs shown on a separate STA thread skip it.
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        Window mainWindow = Application.Current.MainWindow;
                        if (mainWindow != null && mainWindow != _window && mainWindow.IsLoaded)
                        {
                            // With a visible main window, this replaces the earlier choice:
                            // CenterOwner whenever an owner exists, even a hidden one.
                            if (mainWindow.IsVisible && mainWindow.WindowState != WindowState.Minimized)
                            {
                                if (owner != null)
                                {
                                    _window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                }
                                else
                                {
                                    _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            else
                            {
                                // we want the dialog to be visible even if the app is minimized in the taskbar
                                _window.ShowInTaskbar = true;
                            }
                        }
                    }

                    #endregion

                    // A view model that implements IDialogWindowController controls size and
                    // resizability through bindings. Any other view model gets a fixed window
                    // sized to its content.
                    var wndController = viewModel as IDialogWindowController;
                    if (wndController != null)
                    {
                        // A null or not yet shown owner has no presentation source; the factors
                        // then stay at 1.0 (no scaling).
                        var source = owner != null ? PresentationSource.FromVisual(owner) : null;

                        // M11 and M22 are the horizontal and vertical scale of the owner's device
                        // transform, e.g. 1.5 at 144 DPI. They are passed to each size binding
                        // below.
                        double dpiFactorX = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
                        double dpiFactorY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;

                        // CanResize switches SizeToContent between Manual and WidthAndHeight.
                        _window.SetBinding(Window.SizeToContentProperty,
                                           new SwitchBindingExtension(nameof(IDialogWindowController.CanResize),
                                                                      SizeToContent.Manual,
                                                                      SizeToContent.WidthAndHeight));

                        // CanResize likewise switches between a resize grip and no resizing.
                        _window.SetBinding(Window.ResizeModeProperty,
                                           new SwitchBindingExtension(nameof(IDialogWindowController.CanResize),
                                                                      ResizeMode.CanResizeWithGrip,
                                                                      ResizeMode.NoResize));

                        // MinWidth will always be applied as a size restriction,
                        // which means that it will be used even if the user has resized the window.
                        // MaxWidth, MinHeight and MaxHeight work in the same way
                        _window.SetBinding(Window.MinWidthProperty,
                                           new DpiBindingExtension(nameof(IDialogWindowController.MinWidth),
                                                                   dpiFactorX));

                        _window.SetBinding(Window.MaxWidthProperty,
                                           new DpiBindingExtension(nameof(IDialogWindowController.MaxWidth),
                                                                   dpiFactorX));

                        _window.SetBinding(Window.MinHeightProperty,
                                           new DpiBindingExtension(nameof(IDialogWindowController.MinHeight),
                                                                   dpiFactorY));

                        _window.SetBinding(Window.MaxHeightProperty,
                                           new DpiBindingExtension(nameof(IDialogWindowController.MaxHeight),
                                                                   dpiFactorY));

                        // width and height is the only setting which will be rewritten when
                        // the user resizes the window, but if we set the binding to one-way
                        // the window size can still be changed by changing the view model's
                        // width and height
                        _window.SetBinding(Window.WidthProperty,
                                           new DpiBindingExtension(nameof(IDialogWindowController.Width),
                                                                   dpiFactorX)
                                           {
                                               Mode = (wndController.CanResize) ? BindingMode.TwoWay :
                                                                                  BindingMode.OneWay
                                           });

                        // Height follows Width, using the vertical factor. The mode is read from
                        // CanResize once at show time, so a later change to CanResize does not
                        // change the binding mode.
                        _window.SetBinding(Window.HeightProperty,
                                           new DpiBindingExtension(nameof(IDialogWindowController.Height),
                                                                   dpiFactorY)
                                           {
                                               Mode = (wndController.CanResize) ? BindingMode.TwoWay :
                                                                                  BindingMode.OneWay
                                           });
                    }
                    else
                    {
                        // A window without a controller sizes itself to its content and cannot be
                        // resized.
                        _window.SizeToContent = SizeToContent.WidthAndHeight;
                        _window.ResizeMode = ResizeMode.NoResize;
                    }

                    // The handler is detached in finally, so a view model that is shown again does
                    // not call back into this manager.
                    viewModel.CloseRequested += viewModel_CloseRequested; // allow view model to close window
                    // Exceptions on the window's dispatcher are caught while the dialog is open.
                    // On the UI thread this is the application dispatcher, so exceptions from
                    // other windows are caught too.
                    _window.Dispatcher.UnhandledException += Dispatcher_UnhandledException; // global exception catch

                    // MainWindow is read on the application dispatcher, because the dialog may run
                    // on another STA thread. The raised ModalPopupCount is lowered again in
                    // finally.
                    Application.Current.Dispatcher.InvokeIfNeeded(() =>
                    {
                        glassWnd = Application.Current.MainWindow as GlassWindow;
                        if (glassWnd != null)
                        {
                            glassWnd.ModalPopupCount++;
                        }
                    });

                    // Blocks in a nested message loop until DialogResult is set or the window
                    // closes.
                    bool? result = _window.ShowDialog();

                    // Only resizable windows report their final size back, taken from ActualWidth
                    // and ActualHeight.
                    if (wndController != null &&
                        wndController.CanResize)
                    {
                        // manually transfering the window size to the view model
                        // if the two-way binding did not already do this
                        wndController.Width = _window.ActualWidth;
                        wndController.Height = _window.ActualHeight;
                    }

                    return result;
                }
                finally
                {
                    // Runs even when ShowDialog throws, so the counter does not stay raised. The
                    // clamp keeps it at zero or above.
                    Application.Current.Dispatcher.InvokeIfNeeded(() =>
                    {
                        if (glassWnd != null)
                        {
                            glassWnd.ModalPopupCount--;
                            if (glassWnd.ModalPopupCount < 0)
                                glassWnd.ModalPopupCount = 0;
                        }
                    });

                    viewModel.CloseRequested -= viewModel_CloseRequested; // allow view model to close window
                    _window.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
                }
            }

            /// <summary>
            /// The error dialog comes from the IDialogService registered in the service locator, so
            /// it goes through that service's own Show path. Marking the exception handled keeps
            /// the dispatcher running.
            /// </summary>
            private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
            {
                // global exception catch
                ServiceLocator.Current.GetInstance<IDialogService>().ShowError(e.Exception);
                e.Handled = true;
            }

            /// <summary>
            /// Setting DialogResult closes the window, and it must be set on the window's thread.
            /// Calls from other threads are passed back into this method with a synchronous Invoke.
            /// </summary>
            private void viewModel_CloseRequested(object sender, CloseRequestedEventArgs e)
            {
                if (_window.Dispatcher.CheckAccess())
                {
                    _window.DialogResult = e.DialogResult;
                }
                else
                {
                    _window.Dispatcher.Invoke(
                        new EventHandler<CloseRequestedEventArgs>(viewModel_CloseRequested),
                        sender,
                        e);
                }
            }

            /// <summary>
            /// A button whose DataContext is a DialogButton with a DialogResult closes the window
            /// with that result. A null DialogResult leaves the window open.
            /// </summary>
            private void Button_Click(object sender, RoutedEventArgs e)
            {
                ButtonBase button = e.OriginalSource as ButtonBase;
                if (button != null)
                {
                    DialogButton dialogButton = button.DataContext as DialogButton;
                    if (dialogButton != null)
                    {
                        if (dialogButton.DialogResult.HasValue)
                            _window.DialogResult = dialogButton.DialogResult;
                    }
                }
            }

            private void _window_Loaded(object sender, RoutedEventArgs e)
            {
                ICursorService cursor = ServiceLocator.Current.GetInstance<ICursorService>();
                // The context returned by SetCursor is kept so that Closed can dispose it.
                _cursorContext = cursor.SetCursor(null);
                var model = _window.DataContext as IDialogViewModel;
                model?.OnShow();
            }

            private void _window_Closed(object sender, EventArgs e)
            {
                //closes submitted context cursor if open
                _cursorContext?.Dispose();
                var model = _window.DataContext as IDialogViewModel;
                model?.OnClose(_window.DialogResult);
                // In this service the close action is PopWindow, which removes the window from the
                // thread's stack.
                _closeAction?.Invoke((Window)sender);
            }

            private void _window_Closing(object sender, CancelEventArgs e)
            {
                ICursorService cursor = ServiceLocator.Current.GetInstance<ICursorService>();
                _cursorContext = cursor.SetCursor(null);
                var model = _window.DataContext as IDialogViewModel;
                // The view model gets the cancel arguments, so it can stop the close. DialogResult
                // is passed as it stands at that moment.
                model?.OnClosing(e, _window.DialogResult);
            }
        }
        #endregion
    }
}
