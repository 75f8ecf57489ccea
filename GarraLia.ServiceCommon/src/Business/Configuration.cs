using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Impersonation;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarraLia.ServiceCommon.Business
{
    /// <summary>
    /// Generic configuration.
    /// </summary>
    [Serializable]
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// Gets or sets the last version of configuration file.
        /// </summary>
        [JsonProperty(PropertyName = "ConfigurationVersion")]
        public int ConfigurationVersion { get; set; }

        /// <summary>
        /// Gets or sets version ID of the Backup configuration.
        /// The versioning policy is :
        /// - Version ID is set to Cx by default.
        /// - During package creation process, x is replaced by the package ID.
        /// - Whenever the configuration is updated, x is incremented by 1
        /// </summary>
        [JsonProperty(PropertyName = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the common application preferences.
        /// </summary>
        [JsonProperty(PropertyName = "CommunApplicationPreferences")]
        public IServerApplicationPref CommunApplicationPref { get; set; }

        /// <summary>
        /// Gets or sets the save set configurations by id.
        /// </summary>
        [JsonProperty(PropertyName = "SaveSetConfigurationList")]
        public Dictionary<long, SaveSetConfiguration> SaveSetConfigurationList { get; set; }

        /// <summary>
        /// Gets or sets filegroups.
        /// </summary>
        [JsonProperty(PropertyName = "FileGroups")]
        [JsonConverter(typeof(RemoveFileGroupDuplicatesConverter))]
        public List<FileGroup> FileGroups { get; set; }

        /// <summary>
        /// Gets or sets impersonation configuration.
        /// </summary>
        [JsonProperty(PropertyName = "ImpersonationConfig")]
        public ImpersonationConfig ImpersonationConfig { get; set; }

        /// <summary>
        /// Gets or sets custom applications.
        /// </summary>
        [JsonProperty(PropertyName = "CustomApplications")]
        public List<CustomApplication> CustomApplications { get; set; }

        /// <summary>
        /// Gets or sets the temporary system extensions preference value.
        /// </summary>
        [JsonProperty(PropertyName = "SystematicExtensions")]
        public List<string> SystematicExtensions { get; set; }

        /// <summary>
        /// Gets version number.
        /// </summary>
        [JsonIgnore]
        public long VersionNumber
        {
            get
            {
                // Version must look like "C<number>"; "C12" gives 12. A null Version or a missing
                // or non-numeric suffix throws.
                return long.Parse(Version.Substring(1));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        public Configuration()
        {
            // "C0" is the starting version, so VersionNumber gives 0 until the configuration is
            // updated.
            Version = "C0";
            SaveSetConfigurationList = new Dictionary<long, SaveSetConfiguration>();
            CustomApplications = new List<CustomApplication>();
            CommunApplicationPref = new ServerApplicationPref();
            // Default file groups come from an embedded JSON resource. If the resource name
            // changes, the stream is null and the constructor throws.
            FileGroups = GetDefaultFileGroups();
            // 18 is the configuration file format version stamped on every new instance.
            ConfigurationVersion = 18;
            SystematicExtensions = new List<string>();
            ImpersonationConfig = new ImpersonationConfig();
        }

        private List<FileGroup> GetDefaultFileGroups()
        {
            var filegroups = new List<FileGroup>();
            using (var stream = typeof(Configuration).Assembly.GetManifestResourceStream("GarraLia.ServiceCommon.Resources.filegroups.json"))
            using (var reader = new StreamReader(stream))
            {
                filegroups = JsonConvert.DeserializeObject<List<FileGroup>>(reader.ReadToEnd());
            }

            return filegroups;
        }
    }
}
