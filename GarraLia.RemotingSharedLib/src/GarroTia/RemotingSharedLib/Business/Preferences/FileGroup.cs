/*
 * Describes a named group of file extensions used for filtering, serializable to XML and JSON,
 * with two computed read-only views excluded from serialization: a localized display name and a
 * comma-joined wildcard pattern.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using GarroTia.Localization;
using Newtonsoft.Json;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Files group for filter.
    /// </summary>
    [Serializable]
    public class FileGroup : ICloneable
    {
        public FileGroup()
        {
            // Starts with an empty list so callers can add extensions without a null check.
            Extensions = new List<string>();
        }

        /// <summary>
        /// Group ID.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        /// Custom name.
        /// </summary>
        [XmlAttribute]
        public string CustomName { get; set; }

        /// <summary>
        /// Resource key.
        /// </summary>
        [XmlAttribute]
        public string ResourceKey { get; set; }

        /// <summary>
        /// List of extensions.
        /// </summary>
        [XmlArray("Extensions")]
        [XmlArrayItem("Extension")]
        public List<string> Extensions { get; set; }

        /// <summary>
        /// Display name.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // A set ResourceKey wins even if CustomName is set; a key missing from resources
                // shows as [key], and without a key a null CustomName shows as [Id].
                if (!string.IsNullOrEmpty(ResourceKey))
                    return LocalizedStrings.Instance.ResourceManager.GetString(ResourceKey) ?? string.Format("[{0}]", ResourceKey);
                return CustomName ?? string.Format("[{0}]", Id);
            }
        }

        /// <summary>
        /// File pattern ("*.doc,*.pdf").
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string FilterPattern
        {
            get
            {
                // Each extension is prefixed with *, so .doc and .pdf give *.doc,*.pdf, while an
                // entry without a dot such as doc gives *doc; an empty or null list gives an empty
                // string.
                return (Extensions != null) ? string.Join(",", Extensions.Select(e => "*" + e).ToArray()) : string.Empty;
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            // Shallow copy: the clone shares the Extensions list.
            return MemberwiseClone();
        }

        #endregion
    }
}
