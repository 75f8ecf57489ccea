/*
 * Contract supplying the service with platform-specific pieces: local configuration, crypto
 * manager, OS helper and OS info. It also builds system info from a temp folder and a crypto
 * service from a key and backup config.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.ServiceCommon
{
	public interface IServicePlatformFactory
	{
        ILocalConfig Configuration { get; }

        ICryptoManager Crypto { get; }

        IOSHelper OSHelper { get; }

        SystemInfo GetSystemInfo(string tempFolder);

        OSInfo OsInfo { get; }

        ICryptoService CreateCryptoService(string cypherKey, BackupConfig config);
    }
}
