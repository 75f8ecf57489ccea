using System;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ProcessToolbox.Modules
{
    public partial class DataUpdater
    {
        /// <summary>
        /// Writes every buffered item to the catalog in one transaction, then empties the buffers.
        /// Saved files and folders get their full info and backup date; every other item only its
        /// state, and files are marked processed so the deletion pass does not take them for
        /// removed. Items whose warning is ignored do not change the report result.
        /// </summary>
        private void SavePendingItems()
        {
            if (PendingItems == 0)
            {
                return;
            }

            var backupDateUtc = DateTime.UtcNow;
            using (var transaction = ItemsRepository.CreateDbTransaction())
            {
                foreach (var item in _pendingFileItems)
                {
                    if (item.State == FileState.SavedToCatalog && item.FileInfo != null)
                    {
                        ItemsRepository.UpdateFileInfo(item.ItemId, item.State, backupDateUtc, item.FileInfo, transaction.Transaction);
                    }
                    else
                    {
                        ItemsRepository.UpdateFileState(item.ItemId, item.State, true, transaction.Transaction);
                    }
                    if (!IgnoreWarning(item))
                    {
                        UpdateReportResult(item);
                    }
                }

                foreach (var item in _pendingDirectoryItems)
                {
                    if (item.State == FileState.SavedToCatalog && item.DirectoryInfo != null)
                    {
                        ItemsRepository.UpdateFolderInfo(item.ItemId, item.State, backupDateUtc, item.DirectoryInfo, transaction.Transaction);
                    }
                    else
                    {
                        ItemsRepository.UpdateFolderState(item.ItemId, item.State, transaction.Transaction);
                    }
                    if (!IgnoreWarning(item))
                    {
                        UpdateReportResult(item);
                    }
                }

                foreach (var item in _pendingGroupItems)
                {
                    ItemsRepository.UpdateGroupState(item.ItemId, item.State, transaction.Transaction);
                    if (!IgnoreWarning(item))
                    {
                        UpdateReportResult(item);
                    }
                }

                foreach (var item in _pendingVolumeItems)
                {
                    ItemsRepository.UpdateVolumeState(item.ItemId, item.State, transaction.Transaction);
                    if (!IgnoreWarning(item))
                    {
                        UpdateReportResult(item);
                    }
                }

                transaction.Commit();
            }

            _pendingFileItems.Clear();
            _pendingDirectoryItems.Clear();
            _pendingGroupItems.Clear();
            _pendingVolumeItems.Clear();
        }
    }
}
