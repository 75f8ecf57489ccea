/*
 * XML-serializable shapes for exporting and importing configuration. GeneralConfigurationTemplate
 * is written under a Parameters root with application preferences and file groups.
 * SaveSetConfigurationTemplate is written under SaveSetParameters. It carries one save set's name,
 * id, storage type and local path, its preferences, scheduled tasks, selection and filters. It
 * also holds a SaveSetExportOptions block whose three booleans flag which sections are exported.
 * The attribute, element and array names set the XML layout, so renaming them changes the file
 * format.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business
{
    [XmlRoot(ElementName = "Parameters")]
    [Serializable]
    public class GeneralConfigurationTemplate
    {
        [XmlAttribute()]
        public string Version { get; set; }

        [XmlElement("ApplicationPreferences")]
        public ApplicationPreferences ApplicationPreferences { get; set; }
        
        /// <summary>
        /// Written as a FileGroups wrapper element holding one FileGroup element per list entry.
        /// </summary>
        [XmlArray("FileGroups"), XmlArrayItem("FileGroup")]
        public List<FileGroup> FileGroups { get; set; }

    }

    [XmlRoot(ElementName = "SaveSetParameters")]
    [Serializable]
    public class SaveSetConfigurationTemplate
    {
        [XmlAttribute()]
        public string Version { get; set; }

        [XmlAttribute()]
        public string SaveSetName { get; set; }

        /// <summary>
        /// Simple values such as this long id, the version and the storage type are written as
        /// attributes of the root element.
        /// </summary>
        [XmlAttribute()]
        public long SaveSetId { get; set; }

        [XmlAttribute()]
        public SaveSetStorageType StorageType { get; set; }

        [XmlAttribute()]
        public string LocalStoragePath { get; set; }

        [XmlElement("SaveSetPreferences")]
        public SaveSetPreferences SaveSetPreferences { get; set; }

        /// <summary>
        /// The wrapper is named ScheduledTasks while each item element is ScheduleTask; both
        /// spellings are part of the format.
        /// </summary>
        [XmlArray("ScheduledTasks"), XmlArrayItem("ScheduleTask")]
        public List<ExportScheduleTask> ScheduledTasks { get; set; }

        [XmlArray("Selection"), XmlArrayItem("SelectionItem")]
        public List<SelectionItem> Selection { get; set; }

        /// <summary>
        /// The property is named Filters, but its XML wrapper is SelectionFilters.
        /// </summary>
        [XmlArray("SelectionFilters"), XmlArrayItem("SelectionFilter")]
        public List<SelectionFilter> Filters { get; set; }

        [XmlElement("ExportOptions")]
        public SaveSetExportOptions ExportOptions { get; set; }
    }


    /// <summary>
    /// Each flag is serialized as an attribute holding true or false.
    /// </summary>
    [Serializable]
    [XmlRoot("SaveSetExportOptions")]
    public class SaveSetExportOptions
    {
        [XmlAttribute()]
        public bool ExportPreferences { get; set; }

        [XmlAttribute()]
        public bool ExportScheduledTasks { get; set; }

        [XmlAttribute()]
        public bool ExportSelection { get; set; }
    }
}
