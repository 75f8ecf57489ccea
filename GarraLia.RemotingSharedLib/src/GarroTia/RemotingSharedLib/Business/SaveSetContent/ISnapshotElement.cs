/*
 * Read-only snapshot record exposing id, creation date and hash bytes.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public interface ISnapshotElement
    {
        long Id { get; }
        DateTime CreationDate { get; }
        byte[] Hash { get; }
    }
}
