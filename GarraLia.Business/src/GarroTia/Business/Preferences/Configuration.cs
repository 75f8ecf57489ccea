/*
 * Holds the full set of application preferences as one JSON-serializable object: a shared server
 * preference block, per-saveset configurations keyed by a long id, file groups, impersonation
 * settings, custom applications and a list of extensions. The constructor creates every
 * collection, so a new instance leaves only ImpersonationConfig null.
 */
using System;
using System.Collections.Generic;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.Utils.Collections;
using Newtonsoft.Json;

namespace GarroTia.Business.Preferences
{
    /// <summary>
    /// Class containing all application preferences
    /// </summary>
    /// <remarks>
    /// Update the Version variable each time the configuration is updated to prevent importing incompatible configurations.
    /// </remarks>
    [SerializableAttribute]
    public class Configuration : IConfiguration
    {
        public Configuration()
        {
            // Version must be one prefix character followed by digits, because VersionNumber drops
            // the first character and parses the rest.
            Version = "C0";
            SaveSetConfigurationList = new SerializableDictionary<long, SaveSetConfiguration>();
            CustomApplications = new List<CustomApplication>();
            CommunApplicationPref = new ServerApplicationPref();
            FileGroups = new List<FileGroup>();
            // Newtonsoft fills properties after running this constructor, so a JSON file without a
            // ConfigurationVersion property deserializes with 12 rather than 0.
            ConfigurationVersion = 12;
            SystematicExtensions = new List<string>();
        }

        /// <summary>
        /// used for upgrading configuration files in majors versions
        /// </summary>
        [JsonProperty(PropertyName = "ConfigurationVersion")]
        public int ConfigurationVersion{ get; set; }

        [JsonIgnore]
        public long VersionNumber
        {
            // Parses everything after the first character of Version, so "C0" yields 0 and "C15"
            // yields 15. A null, empty or non-numeric Version makes this throw, and JsonIgnore
            // keeps the derived value out of the file.
            get
            {
                return long.Parse(Version.Substring(1));
            }
        }

        [JsonProperty(PropertyName = "Version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "CommunApplicationPreferences")]
        public IServerApplicationPref CommunApplicationPref { get; set; }

        [JsonProperty(PropertyName = "SaveSetConfigurationList")]
        public SerializableDictionary<long, SaveSetConfiguration> SaveSetConfigurationList { get; set; }

        [JsonProperty(PropertyName = "FileGroups")]
        public List<FileGroup> FileGroups { get; set; }

        [JsonProperty(PropertyName = "ImpersonationConfig")]
        public ImpersonationConfig ImpersonationConfig { get; set; }

        [JsonProperty(PropertyName = "CustomApplications")]
        public List<CustomApplication> CustomApplications { get; set; }

        [JsonProperty(PropertyName = "SystematicExtensions")]
        public List<string> SystematicExtensions { get; set; }
    }
}
