/*
 * Describes a named group of file extensions. The id, custom name and resource key are XML
 * attributes, and the extensions go in an Extensions/Extension element list. DisplayName and
 * FilterPattern are worked out on each read and are left out of both XML and JSON output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using GarraLia.Localization;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    [Serializable]
    public class FileGroup : ICloneable
    {
        public FileGroup()
        {
            Extensions = new List<string>();
        }

        #region Static content

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string CustomName { get; set; }

        [XmlAttribute]
        public string ResourceKey { get; set; }

        [XmlArray("Extensions")]
        [XmlArrayItem("Extension")]
        public List<string> Extensions { get; set; }

        [XmlIgnore, JsonIgnore]
        public string DisplayName
        {
            get
            {
                // A non-empty ResourceKey wins: a key with no localized string shows as "[key]".
                // Without a key, CustomName is used, then "[Id]" if that is null too.
                if (!string.IsNullOrEmpty(ResourceKey))
                {
                    return LocalizedStrings.Instance.ResourceManager.GetString(ResourceKey) ?? $"[{ResourceKey}]";
                }
                return CustomName ?? $"[{Id}]";
            }
        }

        [XmlIgnore, JsonIgnore]
        public string FilterPattern
        {
            get
            {
                // Each entry gets a "*" prefix, so entries are stored without the wildcard. For
                // example [".doc", ".txt"] gives "*.doc,*.txt".
                if (Extensions != null) return string.Join(",", Extensions.Select(e => "*" + e).ToArray());
                return string.Empty;
            }
        }

        #endregion

        public object Clone()
        {
            // The copy is shallow: the clone and the original share the same Extensions list
            // instance.
            return this.MemberwiseClone();
        }
    }
}
