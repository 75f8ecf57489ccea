/*
 * Contract for USN scanners: create them for a selection and task, save the USN state afterwards
 * depending on whether the backup succeeded, and look up the scanner for an item.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.ProcessToolbox.Interfaces
{
    public interface IUsnSelectionManager
    {
        void CreateScanners(IList<ISelectionItem> selectionItems, Guid taskId);
        void SaveNtfsUsnInfos(Guid taskId, bool backupOk);
        IUsnScanner GetScanner(ISelectionItem selectionItem);
    }
}
