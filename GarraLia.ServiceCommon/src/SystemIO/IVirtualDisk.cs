namespace GarraLia.ServiceCommon.SystemIO
{
    using System.Collections.Generic;
    using Unity;
    using Repositories;

    /// <summary>
    /// Both members take the Unity container and the client repository from the caller, and
    /// granularGroupId may be null. The explorer returned by GetFromPath is IDisposable and must be
    /// disposed.
    /// </summary>
    public interface IVirtualDisk
    {
        /// <summary>
        /// Create a virtual disk from physical devices and transferred files
        /// </summary>
        /// <param name="container">Service container</param>
        /// <param name="clientItemsRepository">Client repository</param>
        /// <param name="granularGroupId">Granular group identifier</param>
        /// <returns></returns>
        IEnumerable<IDirectoryInfo> LoadVolumeRoots(IUnityContainer container, IClientItemsRepository clientItemsRepository, long? granularGroupId);
        /// <summary>
        /// Restore a virtual disk from a directory
        /// <param name="path">path</param>
        /// </summary>
        IVirtualDiskExplorer GetFromPath(string path, IUnityContainer container, IClientItemsRepository clientItemsRepository);
    }
}
