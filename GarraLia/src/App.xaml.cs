/*
 * Starts the WPF application. OnStartup hooks the dispatcher error handler, lets only one instance
 * run, opens the trace log, applies the stored language and may show a splash. It then fills the
 * Unity container and service locator before the main window's view model is created. The splash
 * stays open until the main window calls CloseSplashScreen. ProductName is read once from the
 * registry or resources and cached for the log folder, the splash and the dialogs. When the
 * Windows session ends, the view model is asked to shut the app down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using GarraLia.Common.Service;
using GarraLia.Common.Service.Implementation;
using GarraLia.Common.Templates.Controls;
using GarraLia.Common.Utils;
using GarraLia.IOSystem.Services;
using GarraLia.Localization;
using GarraLia.Logger;
using GarraLia.RemotingClient;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ViewModel.Common;
using ElreLin.Service.Implementation;
using ElreLin.Utils;
using ElreLin.ViewModel.Models;
using Castle.DynamicProxy;
using CommonServiceLocator;
using Unity;
using Unity.ServiceLocation;
using DialogService = ElreLin.Service.Implementation.DialogService;

namespace ElreLin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region splash screen

        /// <summary>
        /// Held statically so that CloseSplashScreen, called by the main window after its view
        /// model is initialized, can close the window opened here. It is null when no splash was
        /// shown or after it is closed.
        /// </summary>
        private static Splash _splash;

        #endregion

        #region Startup management

        protected override void OnStartup(StartupEventArgs e)
        {
            // Hooked before anything else so the handler is in place for the rest of the run.
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            // mise à jour du SoftwareInfo
            SoftwareInfo.SoftwareEdition = "pro";

            // Only one process per instance name may run. A second launch exits at once with code
            // -1, before logging, services or any window exist.
            if (!SingleInstanceApp.CanStart(GarroTiaInstance.Name + "D152C453-0E7C-45ad-98D9-263D953C4FBF"))
            {
                Environment.Exit(-1);
            }

            // An argument equal to "Startup" suppresses the splash and is handed to the remoting
            // client once the services exist.
            bool startupLaunch = e.Args.Contains("Startup");
            // Trace setup comes before the rest so later Trace output, including the unhandled
            // exception handler's, reaches the log file.
            SetupTrace();
            LanguageHelper.SetLanguage(new RegistryHelper().GetKeyValue<string>("Language", null));
            // The splash is shown only when there is no Startup argument and the registry setting
            // allows it.
            if (!startupLaunch && MustShowSplashScreen())
            {
                ShowSplashScreen();
            }

            InitServices();
            // This resolves the unnamed registration, which is the proxied client, so the flag is
            // set through the proxy.
            ServiceLocator.Current.GetInstance<IRemotingClient>().StartupLaunch = startupLaunch;

            // Makes every FrameworkElement default to the current culture's language tag, so
            // bindings format numbers and dates for that culture instead of en-US.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                                                               new FrameworkPropertyMetadata(
                                                                   System.Windows.Markup.XmlLanguage.GetLanguage(
                                                                      System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag)));

            // Int32.MaxValue milliseconds keeps tooltips open for as long as the pointer stays
            // over the element.
            System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(typeof (FrameworkElement),
                                                                     new FrameworkPropertyMetadata(Int32.MaxValue));

            // MainWindow.xaml takes this view model as its DataContext; it needs the services above.
            Resources["mainWindowViewModel"] = new MainWindowViewModel(ProductName);

            base.OnStartup(e);
        }

        private static void SetupTrace()
        {
            // Example: with a product name P, the log goes to P\log.txt under the user's roaming
            // application data folder.
            var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName);
            // Does nothing if the folder already exists; it is needed so the listener can open the
            // file on a first run.
            Directory.CreateDirectory(dataPath);
            var logFilePath = Path.Combine(dataPath, "log.txt");

            // Trace output goes here in addition to any listeners already present.
            Trace.Listeners.Add(new TextWriterTraceListener(logFilePath));
        }

        /// <summary>
        /// The container every service is registered in; the main window passes it to the view
        /// model's Init.
        /// </summary>
        public static IUnityContainer Container { get; private set; }

        /// <summary>
        /// Must run before anything resolves services. It installs the locator behind
        /// ServiceLocator.Current, and each registration here is a single instance created on the
        /// spot.
        /// </summary>
        private static void InitServices()
        {
            Container = new UnityContainer();
            var locator = new UnityServiceLocator(Container);
            // The lambda returns the same locator each time, so every ServiceLocator.Current call
            // sees this one container.
            ServiceLocator.SetLocatorProvider(() => locator);

            Container.RegisterInstance(LocalizedStrings.Instance.ResourceManager);
            // As in the service: a resolve of NLog's ILogger gives a logger named after the class
            // that asks for it (MainWindowViewModelBase resolves one).
            Container
                .AddNewExtension<BuildTracking>()
                .AddNewExtension<LogCreation<NLog.ILogger, NLogFactory>>();
            ProxyGenerator pg = new ProxyGenerator();

            GarraLia.RemotingClient.RemotingClient rc = new GarraLia.RemotingClient.RemotingClient();
            // Calls made on proxiedClient pass through the RemotingClientProxy interceptor, which
            // is given the same rc, before reaching rc.
            IRemotingClient proxiedClient = (IRemotingClient)pg.CreateInterfaceProxyWithTarget(typeof(IRemotingClient), rc, new RemotingClientProxy(rc));

            // The unproxied client can still be reached by resolving the name "real"; plain
            // resolves return the unnamed registration below.
            Container.RegisterInstance<IRemotingClient>("real", rc);
            Container.RegisterInstance<IRemotingClient>(proxiedClient);

            Container.RegisterInstance<IDialogService>(new DialogService());

            Container.RegisterInstance<IFileDialogService>(new FileDialogService());

            Container.RegisterInstance<IFolderDialogService>(new FolderDialogService());

            Container.RegisterInstance<ICursorService>(new CursorService("waitCursor"));

            Container.RegisterInstance<IFileIconService>(new FileIconService());

            // The tray icon service is made and registered by MainWindowViewModelBase.Init.
        }

        /// <summary>
        /// Reads the ShowSplashScreen registry value, using 1 when it is absent. A value of 0 gives
        /// false and any other integer gives true. A value that does not unbox to int, or any read
        /// error, falls back to true, so the splash shows.
        /// </summary>
        private static bool MustShowSplashScreen()
        {
            try
            {
                int v = (int)new RegistryHelper().GetKeyValue<object>("ShowSplashScreen", 1);
                return v != 0;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private void ShowSplashScreen()
        {
            // Without an ImageSource under the "splash" resource key, no splash is created and
            // _splash stays null.
            var imageSource = TryFindResource("splash") as ImageSource;
            if (imageSource != null)
            {
                _splash = new Splash();
                _splash.BackgroundImage = imageSource;
                _splash.SubTitle = ProductName;
                // The logo is looked up in an Images folder beside the running executable. The
                // extra message is set only when that file is missing.
                string soft = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                soft = Path.Combine(soft, "Images\\logo.png");
                if (!File.Exists(soft))
                {
                    _splash.Message = "powered by raltezo";
                }
                _splash.Show();
            }
        }

        /// <summary>
        /// Setting the field to null makes later calls do nothing, so this can be called whether or
        /// not a splash was shown.
        /// </summary>
        public static void CloseSplashScreen()
        {
            if (_splash != null)
            {
                _splash.Close();
                _splash = null;
            }
        }

        /// <summary>
        /// Each unhandled UI-thread exception is first written to the trace log with its details.
        /// </summary>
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

            // The dialog service is used only once the container exists and has it registered. An
            // exception raised before InitServices falls back to a plain message box.
            IDialogService service = null;
            if (Container != null && Container.IsRegistered<IDialogService>())
                service = Container.Resolve<IDialogService>();
            ThreadStart showError;
            if (service == null)
            {
                showError = () => MessageBox.Show(e.Exception.ToString());
            }
            else
            {
                showError = () => service.ShowError(e.Exception);
            }
            // The error is shown on a separate thread that is joined, so the UI thread stays
            // blocked until the user dismisses it. e.Handled is left false for these exceptions.
            var thread = new Thread(showError);
            thread.Start();
            thread.Join();

        }

        #endregion

        #region Prop
        /// <summary>
        /// Read lazily: the registry DisplayName value wins, with the ProductName resource as its
        /// default. A null or empty cached value, including one assigned through the setter, makes
        /// the next get read them again.
        /// </summary>
        public static string ProductName
        {
            get
            {
                if(string.IsNullOrEmpty(_productName))
                {
                    _productName = new RegistryHelper().GetKeyValue("DisplayName", ResourceHelper.GetString("ProductName"));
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

        /// <summary>
        /// When Windows ends the session, the main window's view model is told to close with the
        /// Shutdown action. Nothing happens before the main window exists, or if its DataContext is
        /// another type.
        /// </summary>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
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
