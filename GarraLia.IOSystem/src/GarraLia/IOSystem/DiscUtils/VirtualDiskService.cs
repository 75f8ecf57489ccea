using System.Collections.Generic;
using System.Linq;
using NLog;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.IOSystem.DiscUtils
{
    /// <summary>
    /// Granular restore from bare-metal volume images: a backed-up volume is mounted and its NTFS
    /// file system browsed. No NTFS reader is available on this system, so no volume can be
    /// mounted: no volume root is listed and no path has an explorer (callers then report that
    /// no NTFS explorer was found).
    /// </summary>
    public class VirtualDiskService : IVirtualDisk
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<IDirectoryInfo> LoadVolumeRoots(IUnityContainer container, IClientItemsRepository clientItemsRepository, long? granularGroupId)
        {
            _logger.Warn("Volume images cannot be mounted: no NTFS reader is available");
            return Enumerable.Empty<IDirectoryInfo>();
        }

        public IVirtualDiskExplorer GetFromPath(string path, IUnityContainer container, IClientItemsRepository clientItemsRepository)
        {
            return null;
        }
    }
}
