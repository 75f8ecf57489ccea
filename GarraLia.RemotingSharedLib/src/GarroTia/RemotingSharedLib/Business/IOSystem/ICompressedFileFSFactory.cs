/*
 * Factory contract that turns an input stream, its original file name and a UTC modification date
 * into a disposable compressed file, with a settable CheckStopEvents callback.
 */
using System;
using System.IO;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    public interface ICompressedFileFSFactory
    {
        IDisposableFileFS CreateCompressedFileFS(Stream inputStream, string originalFile, DateTime modificationDateUtc);
        Action CheckStopEvents { get; set; }
    }
}
