/*
 * Core file-system item contract, plus the factory that loads such items from a path. An item is
 * located with toBeOpenedAt, optionally under a parent directory, or with toBeCreatedAt. It then
 * exposes its path, name, id, a settable modification date, its attribute type, its parent and its
 * root details. SetRootDrive pairs with the RootDrive property.
 */
using System;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    public interface IIOFileSystem : IFilterable
    {
        IIOFileSystem toBeOpenedAt(string path);
        IIOFileSystem toBeOpenedAt(string path, IDirectoryFS parent);
        IIOFileSystem toBeCreatedAt(string path);

        bool Exists();

        string Path { get; }
        string Name { get; }
        long Id { get; }

        long ModificationDate { get; set; }
        FileAttributeType Type { get; }
        IDirectoryFS Parent { get; }
        bool IsRoot { get; }
        string RootName { get; }

        IDriveFS RootDrive { get; }

        void SetRootDrive(IDriveFS rootDrive);
        void RetryAccess();
    }

    /// <summary>
    /// IRemotingIO extends this factory, so every remoting IO implementation also loads file
    /// objects; the three-argument overload takes the attribute type and parent from the caller.
    /// </summary>
    public interface IIOFileSystemFactory
    {
        IIOFileSystem LoadFileObject(string path);
        IIOFileSystem LoadFileObject(string path, FileAttributeType fileAttributeType, IDirectoryFS parent);
    }

}
