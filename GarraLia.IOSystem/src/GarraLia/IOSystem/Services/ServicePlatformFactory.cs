using System;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.IOSystem.Services
{
    /// <summary>
    /// The platform services as the container registers them.
    /// </summary>
    public class ServicePlatformFactory : IServicePlatformFactory
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public ILocalConfig Configuration => Container.Resolve<ILocalConfig>();

        public ICryptoManager Crypto => Container.Resolve<ICryptoManager>();

        public IOSHelper OSHelper => Container.Resolve<IOSHelper>();

        public SystemInfo GetSystemInfo(string tempFolder)
        {
            return Container.Resolve<ISystemInfoBuilder>().CreateSystemInfo(tempFolder);
        }

        public OSInfo OsInfo
        {
            get
            {
                var osHelper = OSHelper;
                return new OSInfo
                {
                    OperatingSystem = osHelper.OperationSystem,
                    Name = osHelper.Name,
                    OSVersion = osHelper.Version.ToString(),
                    DotnetVersion = Environment.Version.ToString(),
                    Edition = osHelper.Edition,
                    ServicePack = osHelper.ServicePack,
                    ProcessorBits = osHelper.ProcessorBits,
                    ProgramBits = osHelper.ProgramBits,
                    ProcessorCount = Environment.ProcessorCount
                };
            }
        }

        public ICryptoService CreateCryptoService(string cypherKey, BackupConfig config)
        {
            return new CryptoService(cypherKey, config);
        }
    }
}
