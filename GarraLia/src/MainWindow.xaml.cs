/*
 * Main application window that stays alive for the whole run: closing it only hides it, and the
 * app ends only through ClosePhase. On load it starts minimized, initializes its view model with
 * App.Container and closes the splash. It then waits for the view model's IsLoginOK change before
 * growing to the logged-in size, centering itself and then showing or hiding. The view model's
 * show and close events, and activation by a second instance, drive ShowApp and the close actions.
 * Until sign-in, it recenters itself on every size change.
 */
namespace ElreLin
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using GarraLia.Common.Utils;
    using GarraLia.Localization;
    using GarraLia.ViewModel.Common;
    using ElreLin.Utils;
    using ElreLin.ViewModel.Models;
    using GarraLia.Utils.Extensions.ComponentModel;
    using System.Windows.Markup;
    using GarraLia.Common.Templates.Controls;
    using System.Threading;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : GlassWindow {

        /// <summary>
        /// Size applied after sign-in, also used as the default size when centering.
        /// </summary>
        public static readonly double DefaultLoggedInWidth = 1024d;
        public static readonly double DefaultLoggedInHeight = 710d;
        public static readonly double NotLoggedInWidth = 600d;
        public static readonly double NotLoggedInHeight = 370d;
        public static readonly double LoggedInMinWidth = 800d;
        public static readonly double LoggedInMinHeight = 600d;
        /// <summary>
        /// Set only by ClosePhase. While it is false, OnClosing cancels every close and hides the
        /// window instead.
        /// </summary>
        bool _isAppExiting;
        readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Position in _konamiCode reached by the keys typed so far. Between key presses it stays
        /// from 0 to the array length minus one.
        /// </summary>
        int _konamiCurrentIndex;
        private ScaleTransform _scaleTransform;
        private static readonly Key[] _konamiCode = new[] { Key.Up, Key.Up, Key.Down, Key.Down, Key.Left, Key.Right, Key.Left, Key.Right, Key.B, Key.A };

        public MainWindow()
        {
            // Registered as the application's main window before InitializeComponent, ahead of any
            // code that reads Application.Current.MainWindow.
            Application.Current.MainWindow = this;
            Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.IetfLanguageTag);

            using (var stream = new MemoryStream())
            {
                // BitmapCacheOption.OnLoad decodes the whole image now, which is required because
                // the stream is disposed at the end of this block.
                ThemeData.Images.ApplicationIcon.Save(stream);
                stream.Position = 0;
                Icon = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }

            InitializeComponent();

            Loaded += MainWindow_Loaded;

            Title = App.ProductName;
            // The DataContext comes from the XAML; the cast throws if it is not a
            // MainWindowViewModel.
            _mainWindowViewModel = (MainWindowViewModel)DataContext;
            _mainWindowViewModel.OnShowApp += MainWindowViewModel_OnShowApp;
            _mainWindowViewModel.OnCloseAppEvent += MainWindowViewModel_OnCloseAppEvent;

            _mainWindowViewModel.ProductName = this.Title;
        }

        #region Show/Close managing

        /// <summary>
        /// Always true: access is limited by the view model's restricted access, which applies to
        /// what the window shows.
        /// </summary>
        internal bool ShowApp()
        {
            // When the window is hidden and owns dialogs, the dialogs are brought back and
            // restored instead, so the main window stays hidden behind them.
            if (!IsVisible)
            {
                bool any = false;
                //Show dialog window if any, but do not show main window
                foreach (Window window in OwnedWindows)
                {
                    if (!window.IsVisible)
                    {
                        window.Show();
                    }
                    window.WindowState = WindowState.Normal;
                    window.Activate();
                    any = true;
                }
                if (!any)
                {
                    Show();
                    // .Net does not take in account 
                    // Restoring to WindowStyle.None from WindowState.Minimized!
                    WindowState = WindowState.Normal;
                    Activate();
                    //Trick to activate window
                    Topmost = true;
                    // Switching Topmost on and off brings the window in front of other windows,
                    // which Activate alone may not do.
                    Topmost = false;
                    Focus();
                }
            }
            else
            {
                WindowState = WindowState.Normal;
                Activate();
                //Trick to activate window
                Topmost = true;
                Topmost = false;
                Focus();
            }
            return true;
        }

        private void ClosePhase()
        {
            // Set before Close so that OnClosing lets this close through instead of hiding the
            // window.
            _isAppExiting = true;
            Close();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Any close not started by ClosePhase, such as one from the title bar button, is
        /// cancelled. It becomes a hide of this window and its owned windows, so the app keeps
        /// running.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_isAppExiting)
            {
                e.Cancel = true;
                Hide();
                foreach (Window window in OwnedWindows)
                {
                    window.Hide();
                }
            }
        }

        #endregion

        #region Event

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Register this instance as the main application instance, so when another instance is started the window can be brought
            // back from the system tray 
            SingleInstanceApp.RegisterMainWindow(this, OnActivatedByNewInstance);

            // Starts minimized; the window only grows and shows once IsLoginOK changes.
            WindowState = WindowState.Minimized;

            // False: the service was not running, a restart was launched and the app is closing.
            bool started = _mainWindowViewModel.Init(App.Container);

            App.CloseSplashScreen();

            IDisposable loginOkWatcher = null;
            // The variable is declared first because the delegate disposes its own watcher. As a
            // result, the resize and the show or close run only on the first IsLoginOK change.
            loginOkWatcher = _mainWindowViewModel.WatchProperty(
                "IsLoginOK",
                delegate
                {
                    // Change size of window according to login 
                    this.Width = DefaultLoggedInWidth;
                    this.Height = DefaultLoggedInHeight;
                    this.MinWidth = LoggedInMinWidth;
                    this.MinHeight = LoggedInMinHeight;
                    MoveToCenter();
                    //Show window if apps is normal
                    var appPreferences = _mainWindowViewModel.RemotingClientInstance.ServerApplicationPref;
                    // With no server preferences, the window keeps its new size but stays
                    // minimized.
                    if (appPreferences != null)
                    {
                        if (appPreferences.MinimizeOnLaunch)
                        {
                            // This Close goes through OnClosing and only hides the window, since
                            // _isAppExiting is still false.
                            Dispatcher.Invoke(new Action(Close));
                        }
                        else
                        {
                            ShowApp();
                        }
                    }
                    loginOkWatcher.Dispose();
                });

            // Sign-in starts once the watcher is in place, so it sees IsLoginOK change.
            if (started)
            {
                _mainWindowViewModel.Authenticate();
            }
        }

        #endregion

        private void MoveToCenter()
        {
            MoveToCenter(MainWindow.DefaultLoggedInWidth, MainWindow.DefaultLoggedInHeight);
        }


        /// <summary>
        /// Centers a rectangle of the given size in the work area of the monitor nearest the
        /// window, which excludes the taskbar. Example: a work area with left 0 and width 1920, and
        /// a width of 1024, give Left = 0 + (1920 - 1024) / 2 = 448. Off the UI thread, it calls
        /// itself again through a synchronous Dispatcher.Invoke.
        /// </summary>
        private void MoveToCenter(double desiredWidth, double desiredHeight)
        {
            if (Dispatcher.CheckAccess())
            {
                var mi = new MONITORINFO();
                IntPtr hMonitor = MonitorFromWindow(Handle, MONITOR_DEFAULTTONEAREST);
                GetMonitorInfo(hMonitor, mi);
                Left = mi.rcWork.left + ((mi.rcWork.Width - desiredWidth) / 2);
                Top = mi.rcWork.top + ((mi.rcWork.Height - desiredHeight) / 2);
            }
            else
            {
               Action<double, double> move = MoveToCenter;
               Dispatcher.Invoke(move, new object[]{ desiredWidth, desiredHeight} );
            }
            
        }

        private void MainWindowViewModel_OnShowApp(object sender, ShowAppArg e)
        {
            // Invoke is synchronous, so e.IsShown is set before the code that raised the event
            // continues.
            Dispatcher.Invoke(new Action(() => e.IsShown = ShowApp()));
        }

        private void MainWindowViewModel_OnCloseAppEvent(object sender, GarraLia.RemotingSharedLib.WindowCloseEventArgs e)
        {
            switch (e.CloseAction)
            {
                // Minimize hides the window after minimizing it; bringing it back later goes
                // through ShowApp.
                case GarraLia.RemotingSharedLib.WindowCloseAction.Minimize:
                    Activate();
                    WindowState = WindowState.Minimized;
                    Hide();
                    break;
                // CancelShutdown shows the window again and restores it if it is minimized.
                case GarraLia.RemotingSharedLib.WindowCloseAction.CancelShutdown:
                    Show();
                    Activate();
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    break;
                // Close and any other action end the app through ClosePhase on the UI thread.
                case GarraLia.RemotingSharedLib.WindowCloseAction.Close:
                default:
                    Dispatcher.Invoke(new Action(ClosePhase));
                    break;
            }

        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Before sign-in, every size change recenters the window on its actual size. After
            // IsLoginOK, its position is left alone.
            if (_mainWindowViewModel != null && !_mainWindowViewModel.IsLoginOK)
            {
                MoveToCenter(ActualWidth, ActualHeight);
            }
            base.OnRenderSizeChanged(sizeInfo);

        }

        protected LocalizedStrings Strings
        {
            get
            {
                return LocalizedStrings.Instance;
            }
        }

        private void OnActivatedByNewInstance(string[] args)
        {
            ShowApp();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // A matching key advances the position. Any other key resets it to 0 without being
            // checked against the first entry, so Up, Up, Up leaves the position at 0, not 2.
            // Completing the whole array resets the position and toggles the flip.
            if (e.Key == _konamiCode[_konamiCurrentIndex])
            {
                _konamiCurrentIndex++;

                if (_konamiCurrentIndex == _konamiCode.Length)
                {
                    _konamiCurrentIndex = 0;
                    KonamiEasterEgg();
                }
            }
            else
            {
                _konamiCurrentIndex = 0;
            }
        }

        private void KonamiEasterEgg()
        {
            // Acts on the window's first visual child; nothing happens if there is none or it is
            // not a UIElement.
            UIElement rootVisual = VisualTreeHelper.GetChild(this, 0) as UIElement;
            if (rootVisual == null)
            {
                return;
            }

            if (_scaleTransform == null)
            {
                // Scaling by -1 on both axes around the center (0.5, 0.5) turns the content upside
                // down and mirrors it. The transform is created once and reused.
                _scaleTransform = new ScaleTransform(-1, -1);
            }

            // The default RenderTransform is Transform.Identity, so the first full sequence flips
            // the content and the next one restores it.
            if (rootVisual.RenderTransform == Transform.Identity)
            {
                rootVisual.RenderTransformOrigin = new Point(0.5, 0.5);
                rootVisual.RenderTransform = _scaleTransform;
            }
            else
            {
                rootVisual.RenderTransform = Transform.Identity;
            }
        }

    }

}
