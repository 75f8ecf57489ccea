/*
 * Holds one counter line of a save-set report: a count, compressed and uncompressed byte sizes,
 * and a numeric mode that a private switch turns into a readable label. The same properties are
 * written as XML attributes and as JSON, under different names in two cases. ModeName and ToString
 * both go through GetModeLabel, so a label change there shows up in both places.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public class ReportActionType
    {
        /// <summary>
        /// Serialized as the "number" XML attribute but as "value" in JSON, so readers of each
        /// format expect a different name for the same count.
        /// </summary>
        [XmlAttribute("number")]
        [JsonProperty(PropertyName = "value")]
        public long Number { get; set; }
        [XmlAttribute("sizeCompressed")]
        [JsonProperty(PropertyName = "sizeCompressed")]
        public long SizeCompressed { get; set; }
        [XmlAttribute("sizeUncompressed")]
        [JsonProperty(PropertyName = "sizeUncompressed")]
        public long SizeUncompressed { get; set; }
        /// <summary>
        /// Stored as a plain int rather than as ReportAction, so values outside the enum survive
        /// serialization and are shown as "Unknown"; JSON calls it "type".
        /// </summary>
        [XmlAttribute("mode")]
        [JsonProperty(PropertyName = "type")]
        public int Mode { get; set; }

        /// <summary>
        /// Computed from Mode on each read and ignored by both serializers, so it never appears in
        /// stored or sent data.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public string ModeName { get { return GetModeLabel(Mode); } }

        /// <summary>
        /// Example: Mode set to BackupOk, Number 12, SizeCompressed 400 and SizeUncompressed 1000
        /// gives "BackupOk : count=12, comp size=400, uncomp size=1000".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} : count={1}, comp size={2}, uncomp size={3}", GetModeLabel(Mode), Number, SizeCompressed, SizeUncompressed);
        }

        /// <summary>
        /// C# rejects duplicate case labels, so each ReportAction member listed here has its own
        /// int value; a member without a case here gets the "Unknown" label.
        /// </summary>
        private string GetModeLabel(int mode)
        {
            switch (mode)
            {
                // The label for FilesScannedNew drops the "New" suffix, so here the text differs
                // from the enum member name.
                case ((int)ReportAction.FilesScannedNew):
                    return "FilesScanned";
                case ((int)ReportAction.FilesNew):
                    return "FilesNew";
                case ((int)ReportAction.FilesModified):
                    return "FilesModified";
                case ((int)ReportAction.ToDelete):
                    return "ToDelete";
                case ((int)ReportAction.ToBackup):
                    return "ToBackup";
                case ((int)ReportAction.BackupOk):
                    return "BackupOk";
                case ((int)ReportAction.FilesFailed):
                    return "FilesFailed";
                case ((int)ReportAction.RemoveOk):
                    return "RemoveOk";
                case ((int)ReportAction.FilesTotal):
                    return "FilesTotal";
                case ((int)ReportAction.InUse):
                    return "InUse";
                case ((int)ReportAction.ToRestore):
                    return "ToRestore";
                case ((int)ReportAction.RestoreOk):
                    return "RestoreOk";
                case ((int)ReportAction.FileNotFound):
                    return "FileNotFound";
                case ((int)ReportAction.BackupFailed):
                    return "BackupFailed";
                case ((int)ReportAction.RestoreFailed):
                    return "RestoreFailed";
                case ((int)ReportAction.StockSizeTooSmall):
                    return "StockSizeTooSmall";
                case ((int)ReportAction.PathTooLong):
                    return "PathTooLong";
                case ((int)ReportAction.AvailableFreeSpace):
                    return "AvailableFreeSpace";
                case ((int)ReportAction.AccessDenied):
                    return "AccessDenied";
                case ((int)ReportAction.ServerError):
                    return "ServerError";
                case ((int)ReportAction.CommunicationLost):
                    return "CommunicationLost";
                case ((int)ReportAction.ManualStop):
                    return "ManualStop";
                case ((int)ReportAction.ToDeleteLater):
                    return "ToDeleteLater";
                case ((int)ReportAction.TooMuchOpenConnection):
                    return "TooMuchOpenConnection";
                case ((int)ReportAction.NetworkShareUnavailable):
                    return "NetworkShareUnavailable";
                case ((int)ReportAction.InvalidPathChars):
                    return "InvalidPathChars";
                case ((int)ReportAction.DirectoryNotFound):
                    return "DirectoryNotFound";
                case ((int)ReportAction.InvalidFile):
                    return "InvalidFile";
                
                // The file, group and volume count labels below match the names of ReportItem's
                // counter properties, each written exactly as the member name.
                case ((int)ReportAction.FilesProcessedCount):
                    return "FilesProcessedCount";
                case ((int)ReportAction.FilesWarningCount):
                    return "FilesWarningCount";
                case ((int)ReportAction.FilesErrorCount):
                    return "FilesErrorCount";
                case ((int)ReportAction.FilesRemovedCount):
                    return "FilesRemovedCount";

                case ((int)ReportAction.GroupsProcessedCount):
                    return "GroupsProcessedCount";
                case ((int)ReportAction.GroupsWarningCount):
                    return "GroupsWarningCount";
                case ((int)ReportAction.GroupsErrorCount):
                    return "GroupsErrorCount";
                case ((int)ReportAction.GroupsRemovedCount):
                    return "GroupsRemovedCount";

                case ((int)ReportAction.VolumesProcessedCount):
                    return "VolumesProcessedCount";
                case ((int)ReportAction.VolumesWarningCount):
                    return "VolumesWarningCount";
                case ((int)ReportAction.VolumesErrorCount):
                    return "VolumesErrorCount";
                case ((int)ReportAction.VolumesRemovedCount):
                    return "VolumesRemovedCount";

                // ForlderErrorCount is returned spelled exactly as the enum member, so any code
                // matching on the label must use that same spelling.
                case ((int)ReportAction.FolderWarningCount):
                    return "FolderWarningCount";
                case ((int)ReportAction.ForlderErrorCount):
                    return "ForlderErrorCount";

                // Any int with no matching case maps to "Unknown" rather than throwing, so an
                // unexpected Mode never breaks ToString.
                default:
                    return "Unknown";
            }
        }
    }
}
