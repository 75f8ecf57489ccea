/*
 * Holds a temp folder and an optional stop callback and passes both to each CompressedFileFS it
 * creates; the callback is read at creation time, so changing it affects only objects created
 * afterwards.
 */
using System;
using System.IO;
using GarroTia.RemotingSharedLib.Business.IOSystem;

namespace GarroTia.IOSystem
{
	public class CompressedFileFSFactory : ICompressedFileFSFactory
	{
        private readonly string _tempPath;
        public Action CheckStopEvents { get; set; }

        public CompressedFileFSFactory(string tempPath)
		{
            _tempPath = tempPath;
		}

        public IDisposableFileFS CreateCompressedFileFS(Stream inputStream, string originalFile, DateTime modificationDateUtc)
        {
            return new CompressedFileFS(inputStream, originalFile, modificationDateUtc, _tempPath, CheckStopEvents);
        }
	}
}
