/*
 * Defines the contract for the collection of service save sets. It loads, creates, finds, renames
 * and deletes IServiceSaveSet instances, and exposes them either as a list or as a dictionary
 * keyed by a long id; it is also an IProcessControl and IDisposable.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.ServiceCommon.Business
{
    public interface IServiceSaveSetManager : IProcessControl, IDisposable
    {
        bool TransferInProgress { get; }
        IList<IServiceSaveSet> GetSaveSetList();
        Dictionary<long, IServiceSaveSet> GetSaveSets();
        void LoadSaveSetsAsync(IRemotingClient client);
        IServiceSaveSet GetSaveSet(long saveSetId);
        /// <summary>
        /// Overload of GetSaveSet that looks up by name instead of by the long id.
        /// </summary>
        IServiceSaveSet GetSaveSet(string saveSetName);
        IServiceSaveSet CreateDummySaveSet();
        IServiceSaveSet CreateSaveSet(SaveSetElement element, string computerId, bool isBackupOffline, int backupOrder, string storagepath, SaveSetType saveSetType);
        void RenameSaveSet(long saveSetId, string newName);
        void DeleteSaveSet(IServiceSaveSet saveSet);
        void InitBackupStatusTimer(bool value = true);
        StorageInfo GetLocalStorageInfo(SaveSetStorageType storageType);
    }
}
