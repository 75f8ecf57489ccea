using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// What to restore, from which snapshot and how. Options of one kind of restore (granular,
    /// VMware…) travel as custom parameters.
    /// </summary>
    [Serializable]
    public class RestoreOptions
    {
        private object _customParameters;

        public RestoreRule RestoreRule { get; set; }

        /// <summary>
        /// True when files go to a path the user chose rather than to their original place.
        /// </summary>
        public bool IsManualPath { get; set; }

        public long SnapshotId { get; set; }

        public byte[] SnapshotHash { get; set; }

        public bool IsDisconnected { get; set; }

        /// <summary>
        /// Drive holding the offline restore data; null for a restore from the server.
        /// </summary>
        public string DriveLetter { get; set; }

        public IList<ISelectionItem> Selection { get; set; }

        public IList<ISelectionFilter> Filters { get; set; } = new List<ISelectionFilter>();

        /// <summary>
        /// Ids of single items to restore; null or empty to restore the selection.
        /// </summary>
        public IList<long> ItemIds { get; set; }

        public bool SavePermissions { get; set; }

        public bool RestorePermissions { get; set; }

        public bool ExcludeReparsePointFiles { get; set; }

        public void SetCustomParameters(object parameters)
        {
            _customParameters = parameters;
        }

        /// <summary>
        /// The custom parameters if they are of type T, else null.
        /// </summary>
        public T GetCustomParameters<T>() where T : class
        {
            return _customParameters as T;
        }
    }
}
