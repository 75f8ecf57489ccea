/*
 * Defines the configuration model: version data, shared application preferences, file groups,
 * impersonation settings, custom applications, systematic extensions and per-save-set
 * configurations.
 */
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.Business.CustomApplications;

namespace GarraLia.ServiceCommon.Business.Preferences
{
    public interface IConfiguration
    {
        /// <summary>
        /// Read-only, unlike the settable Version string.
        /// </summary>
        long VersionNumber { get; }
        /// <summary>
        /// Configuration Version
        /// </summary>
        int ConfigurationVersion { get; set; }
        string Version { get; set; }
        IServerApplicationPref CommunApplicationPref { get; set; }
        List<FileGroup> FileGroups { get; set; }
        ImpersonationConfig ImpersonationConfig { get; set; }
        List<CustomApplication> CustomApplications { get; set; }
        List<string> SystematicExtensions { get; set; }
        /// <summary>
        /// Keyed by a long save set id, so each id holds at most one SaveSetConfiguration.
        /// </summary>
        Dictionary<long, SaveSetConfiguration> SaveSetConfigurationList { get; set; }
    }
}
