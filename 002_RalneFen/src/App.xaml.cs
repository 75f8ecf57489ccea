using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using GarroTia.Common.Service;
using GarroTia.Common.Service.Implementation;
using GarroTia.Common.Templates.Controls;
using GarroTia.Common.Utils;
using GarroTia.Localization;
using GarroTia.RemotingClient;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions.Core;
using GarroTia.ViewModel.Common;
using RalneFen.Service.Implementation;
using RalneFen.Utils;
using RalneFen.ViewModel.Models;
using Castle.DynamicProxy;
using DialogService = RalneFen.Service.Implementation.DialogService;

namespace RalneFen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region splash screen

        private static Splash _splash;

        #endregion

        #region Startup management

        protected override void OnStartup(StartupEventArgs e)
        {
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            // mise à jour du SoftwareInfo
            SoftwareInfo.SoftwareEdition = "pro";

            // The mutex name joins the instance name with a fixed GUID; changing either lets a
            // second copy run beside an older one.
            if (!SingleInstanceApp.CanStart(GarroTiaInstance.Name + "D152C453-0E7C-45ad-98D9-263D953C4FBF"))
            {
                // Exits before tracing or services are set up, so a refused second instance leaves
                // no log entry.
                Environment.Exit(-1);
            }

            // A "Startup" argument marks a launch at logon; it suppresses the splash and is passed
            // on to the remoting client.
            bool startupLaunch = e.Args.Contains("Startup");
            SetupTrace();
            // The language must be set before the splash and services are created so that their
            // strings are localized.
            LanguageHelper.SetLanguageFromRegistry();
            if (!startupLaunch && MustShowSplashScreen())
            {
                ShowSplashScreen();
            }

            InitServices();
            // This resolves the proxied client, since it was registered last without a name; the
            // flag is therefore set through the proxy.
            ServiceLocator.Instance.GetService<IRemotingClient>().StartupLaunch = startupLaunch;

            // The language metadata may only be overridden once per process, so this must run
            // before any window is created.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                                                               new FrameworkPropertyMetadata(
                                                                   System.Windows.Markup.XmlLanguage.GetLanguage(
                                                                      System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag)));

            // Int32.MaxValue milliseconds keeps tooltips open until the mouse leaves the element.
            System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(typeof (FrameworkElement),
                                                                     new FrameworkPropertyMetadata(Int32.MaxValue));

            base.OnStartup(e);
        }

        private static void SetupTrace()
        {
            var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName);
            Directory.CreateDirectory(dataPath);
            var logFilePath = Path.Combine(dataPath, "log.txt");

            // The listener is added without autoflush, so entries may stay buffered until
            // Trace.Flush is called or the listener is closed.
            Trace.Listeners.Add(new TextWriterTraceListener(logFilePath));
        }

        private static void InitServices()
        {
            ServiceLocator.Instance.Register(LocalizedStrings.Instance.ResourceManager);
            ProxyGenerator pg = new ProxyGenerator();

            GarroTia.RemotingClient.RemotingClient rc = new GarroTia.RemotingClient.RemotingClient();
            // Calls through the interface go to the proxy, which passes them to rc; the unproxied
            // instance stays reachable under the name "real".
            IRemotingClient proxiedClient = (IRemotingClient)pg.CreateInterfaceProxyWithTarget(typeof(IRemotingClient), rc, new RemotingClientProxy(rc));

            ServiceLocator.Instance.Register<IRemotingClient>(rc, "real");
            ServiceLocator.Instance.Register<IRemotingClient>(proxiedClient);

            DialogService aService = new DialogService();
            ServiceLocator.Instance.Register<IDialogService>(aService);

            FileDialogService aService2 = new FileDialogService();
            ServiceLocator.Instance.Register<IFileDialogService>(aService2);

            FolderDialogService service3 = new FolderDialogService();
            ServiceLocator.Instance.Register<IFolderDialogService>(service3);

            CursorService service4 = new CursorService("waitCursor");
            ServiceLocator.Instance.Register<ICursorService>(service4);

            FileIconService service5 = new FileIconService();
            ServiceLocator.Instance.Register<IFileIconService>(service5);

            NotifyIconService service6 = new NotifyIconService(ThemeData.Images.ApplicationIcon, ThemeData.Images.BackupAnimationIcons, ThemeData.Images.RestoreAnimationIcons);
            ServiceLocator.Instance.Register<INotifyIconService>(service6);
        }

        /// <summary>
        /// Defaults to showing the splash when the profile key is missing, the value is absent, or
        /// it is not an int.
        /// </summary>
        private static bool MustShowSplashScreen()
        {
            using (Microsoft.Win32.RegistryKey key = RegistryHelper.GetProfileKey())
            {
                if (key == null)
                {
                    return true;
                }
                try
                {
                    int v = (int)key.GetValue("ShowSplashScreen", 1);
                    return v != 0;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        private void ShowSplashScreen()
        {
            // Without a "splash" image resource, no splash is shown and CloseSplashScreen does
            // nothing.
            var imageSource = FindResource("splash") as ImageSource;
            if (imageSource != null)
            {
                _splash = new Splash();
                _splash.BackgroundImage = imageSource;
                _splash.SubTitle = ProductName;
                string soft = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                soft = Path.Combine(soft, "Images\\logo.png");
                // The tagline appears only when Images\logo.png is missing next to the executable.
                if (!File.Exists(soft))
                {
                    _splash.Message = "powered by raltezo";
                }
                _splash.Show();
            }
        }

        /// <summary>
        /// Static and idempotent; the main window calls it once loading is done.
        /// </summary>
        public static void CloseSplashScreen()
        {
            if (_splash != null)
            {
                _splash.Close();
                _splash = null;
            }
        }

        private static void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Trace.WriteLine(e.Exception.FormatDetails());
            //Borne particulière : l'erreur native 0 est notre exception Canceled
            if (e.Exception is System.ComponentModel.Win32Exception && ((System.ComponentModel.Win32Exception)e.Exception).NativeErrorCode == 0)
            {
                // On retourne, pour qu'on ne catch pas des exceptions 0 partout
                e.Handled = true;
                return;
            }

            // The dialog service may not be registered yet if the error happens during startup, so
            // a plain MessageBox is used instead.
            IDialogService service;
            ServiceLocator.Instance.TryGetService(out service);
            ThreadStart showError;
            if (service == null)
            {
                showError = () => MessageBox.Show(e.Exception.ToString());
            }
            else
            {
                showError = () => service.ShowError(e.Exception);
            }
            // The error is shown on a separate thread, and Join blocks the dispatcher until the
            // dialog is closed. The exception is not marked handled, so WPF will still terminate
            // the application.
            var thread = new Thread(showError);
            thread.Start();
            thread.Join();

        }

        #endregion

        #region Prop
        public static string ProductName
        {
            get
            {
                // Only null or empty triggers a lookup, so setting an empty value causes the
                // registry to be read again on the next get.
                if(string.IsNullOrEmpty(_productName))
                {
                    _productName = RegistryHelper.GetKeyValue("DisplayName", ResourceHelper.GetString("ProductName"));
                }
                return _productName;
            }
            set
            {
                _productName = value;
            }
        }
        private static string _productName;
        #endregion

        #region SessionEnding

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            // Asks the view model to close with Shutdown so the app exits instead of hiding to the
            // tray.
            base.OnSessionEnding(e);
            if (MainWindow != null)
            {
                var vm = MainWindow.DataContext as MainWindowViewModel;
                if(vm  != null)
                {
                    vm.CloseApp(WindowCloseAction.Shutdown);
                }
            }
        }
        #endregion
    }
}
