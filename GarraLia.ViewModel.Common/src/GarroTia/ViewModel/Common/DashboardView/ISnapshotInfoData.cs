/*
 * Snapshot record: id, hash bytes, owning save set id, creation date.
 */
using System;

namespace GarroTia.ViewModel.Common.DashboardView
{
    public interface ISnapshotInfoData
    {
        long Id { get; set; }
        byte[] Hash { get; set; }
        long SaveSetId { get; set; }
        DateTime CreationDate { get; }
    }
}
