/*
 * Extends the shared operation settings with what a restore needs: a file-system factory, the
 * restore transport, a target path, a selection map from items to a flag that its comment marks as
 * recursive, the restore rule, the report counters, and flags such as forcing unzip or decryption.
 */
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public class RestoreParameters : AParametersBase
    {
        public IOSystem.IIOFileSystemFactory FileSystemFactory { get; set; }

        public GarroTia.RemotingSharedLib.Business.Communication.IRestoreCommProvider CommunicationTransport { get; set; }

        public string RestorePath { get; set; }

        public bool StopOperation { get; set; }

        /// <summary>
        /// [ISelectionItem, recursive]
        /// </summary>
        public IDictionary<ISelectionItem, bool> RestoreSelection { get; set; }

        public RestorationsInfo ReportsInfo { get; set; }

        public RestoreRule RestoreOption { get; set; }

        public bool IsManualPath { get; set; }

        public bool CheckNetworkLimitationEnabled { get; set; }

        public bool UseRestoreGodMode { get; set; }

        public bool ForceUnzip { get; set; }

        public bool ForceDecrypt { get; set; }

        public bool HasPathTooLong { get; set; }
    }
}
