/*
 * Gives an upload's content as a Stream, and must be disposed.
 */
using System;
using System.IO;

namespace GarraLia.ServiceCommon.Protocols
{
    public interface IReportUpload : IDisposable
    {
        Stream GetStream();
    }
}
