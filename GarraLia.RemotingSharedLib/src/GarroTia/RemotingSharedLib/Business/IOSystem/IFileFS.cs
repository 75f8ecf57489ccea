/*
 * File contract over the shared file-system item. It opens content for reading, writes a stream to
 * a path and returns a long, creates parent folders, deletes itself, or is replaced by another
 * IFileFS.
 */
using System.IO;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    public interface IFileFS : IIOFileSystem, IFilterableFile
    {
        Stream OpenRead();

        void SetReadShare();

        long Write(Stream dataStream, string path);
        long Size { get; }

        void createParents();
        string Extension { get; }

        void Delete();

        void ReplaceFile(IFileFS file);
    }

}
