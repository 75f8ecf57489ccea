/*
 * Holds one counter entry of a report: an item count, compressed and uncompressed sizes, and a
 * mode code. Its XML attribute names and JSON property names differ. The mode is kept as a raw int
 * and is turned into a readable label only for ModeName and ToString.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    public class ReportActionType
    {
        /// <summary>
        /// The same value is named "number" in XML but "value" in JSON. Renaming either one changes
        /// that wire format on its own.
        /// </summary>
        [XmlAttribute("number")]
        [JsonProperty(PropertyName = "value")]
        public Int64 Number { get; set; }
        [XmlAttribute("sizeCompressed")]
        [JsonProperty(PropertyName = "sizeCompressed")]
        public Int64 SizeCompressed { get; set; }
        [XmlAttribute("sizeUncompressed")]
        [JsonProperty(PropertyName = "sizeUncompressed")]
        public Int64 SizeUncompressed { get; set; }
        /// <summary>
        /// Mode is a plain int named "mode" in XML and "type" in JSON. GetModeLabel casts it to
        /// ItemMode only when a label is needed.
        /// </summary>
        [XmlAttribute("mode")]
        [JsonProperty(PropertyName = "type")]
        public int Mode { get; set; }

        /// <summary>
        /// This is computed on every read and is ignored by both serializers, so it never appears
        /// in the serialized data.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public string ModeName { get { return GetModeLabel(this.Mode); } }
        
        #region ToString()

        /// <summary>
        /// For example, a FilesNew entry with Number 3, SizeCompressed 100 and SizeUncompressed 250
        /// prints "FilesNew : count=3, comp size=100, uncomp size=250".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} : count={1}, comp size={2}, uncomp size={3}",
                GetModeLabel(Mode),
                Number,
                SizeCompressed,
                SizeUncompressed
                );
        }

        #endregion ToString()

        /// <summary>
        /// Maps each listed ItemMode to a label equal to its member name. Casting an int to an enum
        /// does no range check, so a code with no case falls through to "Unknown" and does not
        /// throw.
        /// </summary>
        private string GetModeLabel(int mode)
        {
            switch ((ItemMode)mode)
            {
                case ItemMode.FilesScanned: return "FilesScanned";
                case ItemMode.FilesNew: return "FilesNew";
                case ItemMode.FilesModified: return "FilesModified";
                case ItemMode.ToDelete: return "ToDelete";
                case ItemMode.ToBackup: return "ToBackup";
                case ItemMode.BackupOk: return "BackupOk";
                case ItemMode.FilesFailed: return "FilesFailed";
                case ItemMode.RemoveOk: return "RemoveOk";
                case ItemMode.FilesTotal: return "FilesTotal";
                case ItemMode.InUse: return "InUse";
                case ItemMode.ToRestore: return "ToRestore";
                case ItemMode.RestoreOk: return "RestoreOk";
                case ItemMode.FileNotFound: return "FileNotFound";
                case ItemMode.BackupFailed: return "BackupFailed";
                case ItemMode.RestoreFailed: return "RestoreFailed";
                case ItemMode.StockSizeTooSmall: return "StockSizeTooSmall";
                case ItemMode.PathTooLong: return "PathTooLong";
                case ItemMode.AvailableFreeSpace: return "AvailableFreeSpace";
                case ItemMode.AccessDenied: return "AccessDenied";
                case ItemMode.ServerError: return "ServerError";
                case ItemMode.CommunicationLost: return "CommunicationLost";
                case ItemMode.ManualStop: return "ManualStop";
                case ItemMode.ToDeleteLater: return "ToDeleteLater";
                case ItemMode.TooMuchOpenConnection: return "TooMuchOpenConnection";
                case ItemMode.NetworkShareUnavailable: return "NetworkShareUnavailable";
                case ItemMode.InvalidPathChars: return "InvalidPathChars";
                case ItemMode.DirectoryNotFound: return "DirectoryNotFound";
                case ItemMode.InvalidFile: return "InvalidFile";
                case ItemMode.FilesProcessedCount: return "FilesProcessedCount";
                case ItemMode.FilesWarningCount: return "FilesWarningCount";
                case ItemMode.FilesErrorCount: return "FilesErrorCount";
                case ItemMode.FilesRemovedCount: return "FilesRemovedCount";
                case ItemMode.GroupsProcessedCount: return "GroupsProcessedCount";
                case ItemMode.GroupsWarningCount: return "GroupsWarningCount";
                case ItemMode.GroupsErrorCount: return "GroupsErrorCount";
                case ItemMode.GroupsRemovedCount: return "GroupsRemovedCount";
                case ItemMode.VolumesProcessedCount: return "VolumesProcessedCount";
                case ItemMode.VolumesWarningCount: return "VolumesWarningCount";
                case ItemMode.VolumesErrorCount: return "VolumesErrorCount";
                case ItemMode.VolumesRemovedCount: return "VolumesRemovedCount";
                case ItemMode.FolderWarningCount: return "FolderWarningCount";
                case ItemMode.ForlderErrorCount: return "ForlderErrorCount";
                
            }

            // This is reached by any mode code that none of the cases above match.
            return "Unknown";
        }
    }
}
