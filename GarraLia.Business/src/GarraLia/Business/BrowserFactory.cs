using System;
using GarraLia.IOSystem.GroupSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.Business
{
    /// <summary>
    /// Creates the browsers of the live machine: the application (group) browser and the volume
    /// browser. Each call builds a new browser through the container, so each one gets its own
    /// dependencies and state.
    /// </summary>
    public class BrowserFactory : IBrowserFactory
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public IGroupBrowser CreateApplicationBrowser()
        {
            return Container.Resolve<ApplicationBrowser>();
        }

        public IGroupBrowser CreateApplicationBrowser(string path, ISelectionManager selectionManager)
        {
            var browser = Container.Resolve<ApplicationBrowser>();
            browser.Initialise(path, selectionManager);
            return browser;
        }

        public IVolumeBrowser CreateVolumeBrowser()
        {
            return Container.Resolve<RemotingVolumeBrowser>();
        }

        public IVolumeBrowser CreateVolumeBrowser(string path, ISelectionManager selectionManager, Predicate<IFilterable> predicate, ScanOptions scanOptions)
        {
            var browser = Container.Resolve<RemotingVolumeBrowser>();
            browser.Initialise(path, selectionManager, predicate, scanOptions);
            return browser;
        }
    }
}
