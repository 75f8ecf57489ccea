/*
 * Extends the remoting IO contract with save-set database queries and disposal. Items under a path
 * can be checked or listed by FileState, and ids fetched up to max, before CloseSaveSetRepository
 * closes the repository.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib
{

    public interface IRemotingDBIO : IRemotingIO, IDisposable
    {
        bool DBContainsItemsByState(string path, FileState[] itemStates);
        void CloseSaveSetRepository();
        IList<long> GetItemIdByPathState(string path, IList<FileState> states, int max);
        IList<IItem> GetItemsByPathState(string path, IList<FileState> states);
    }
}
