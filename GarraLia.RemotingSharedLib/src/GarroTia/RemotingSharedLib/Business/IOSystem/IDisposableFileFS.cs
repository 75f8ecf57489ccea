/*
 * Disposable file exposing ProcessStream and OpenRead; callers dispose it once they are finished
 * with it.
 */
using System;
using System.IO;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    public interface IDisposableFileFS : IDisposable
    {
        void ProcessStream();
        Stream OpenRead();
    }
}
