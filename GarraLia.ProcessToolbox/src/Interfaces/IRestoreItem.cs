/*
 * Contract for rebuilding one file's content: set up from a file work item, fed blocks with their
 * hashes, then its index is written and it is completed. It is also disposable.
 */
using System;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.ProcessToolbox.Interfaces
{
    public interface IRestoreItem : IDisposable
    {
        FileWorkItem FileWorkItem { get; }
        int BlockIndex { get; }
        IFileInfo FileInfo { get; }
        string TargetFilename { get; }
        long ContentLength { get; }

        void Initialise(FileWorkItem item);
        long AddBlock(byte[] blockHash, byte[] block);
        byte[] GetContentHash();
        void WriteIndex();
        void Complete();
    }
}
