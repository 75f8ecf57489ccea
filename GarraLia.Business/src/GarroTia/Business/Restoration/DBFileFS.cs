/*
 * Exposes a file stored in the client items repository as a read-only file node. toBeOpenedAt
 * loads the stored file item under the lock shared with directory nodes and records its state,
 * name and size. It then links a parent directory, opening one from the stored parent when the
 * caller passes none.
 */
#region Usings

using System;
using System.IO;
using GarroTia.DataAccess.Repositories;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Core;
using Alphaleonis.Win32.Filesystem;
using GarraLia.ServiceCommon.Repositories;

#endregion

namespace GarroTia.Business.Restoration
{
	public class DBFileFS : DBFileSystem, IFileFS, IFilterableFile
	{
		public DBFileFS(IClientItemsRepository itemsRepository)
			: base(itemsRepository)
		{
		}

		public static DBFileFS forFile(IClientItemsRepository itemsRepository)
		{
			return new DBFileFS(itemsRepository);
		}

		/// <summary>
		/// Returning null gives the remoting object an unlimited lease.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public override long ModificationDate
		{
			// Returns -1 when no file item was loaded.
			get { return _fileItem != null ? _fileItem.Time : -1; }
			set { throw new NotImplementedException(); }
		}

		public Stream GetFileStream(string path, bool checkZipHeader)
		{
			throw new NotImplementedException();
		}

		private long _size;

		public long Size
		{
			get { return _size; }
		}

		public void createParents()
		{
			throw new NotImplementedException();
		}

		public string Extension
		{
			get { return Alphaleonis.Win32.Filesystem.Path.GetExtension(_path); }
		}

		public override FileAttributeType Type
		{
			get { return FileAttributeType.File; }
		}

		public Stream OpenRead()
		{
			throw new NotImplementedException();
		}

		public void SetReadShare()
		{
			throw new NotImplementedException();
		}

		public override IIOFileSystem toBeOpenedAt(string path)
		{
			return toBeOpenedAt(path, null);
		}

		private IFileItem _fileItem;

		public override IIOFileSystem toBeOpenedAt(string path, IDirectoryFS parent)
		{
			// The whole lookup runs under lock_db, including opening the parent, whose own lock on
			// the same object re-enters on this thread.
			lock (DBDirectoryFS.lock_db)
			{
				this._path = path;
				if (!IsPathValid())
				{
					_exists = false;
					return this;
				}

				FileItem fileItem = ItemsRepository.GetByPath<FileItem>(path);
				if (fileItem != null)
				{
				    _fileItem = fileItem;
					// A file stored in any other state still gets its name, DbState and parent,
					// but it reports not existing and Size stays 0.
					_exists = fileItem.State.In(FileState.OK, FileState.OkIndirectly, FileState.OkUnsupported);
					DbState = fileItem.State;

					_name = SystemIOHelper.GetFileName(path);
					if (_exists)
					{
						_size = fileItem.Size;
					}

					if (parent == null)
					{
						// The nested directory open climbs the stored hierarchy, so a file opened
						// on its own still gets a parent chain and RootDrive as far as the
						// repository records them.
						var parentId = fileItem.GetParent(ItemsRepository);
						if (parentId != null) 
						{
							_parent = (DBDirectoryFS) DBDirectoryFS.forDirectory(ItemsRepository).toBeOpenedAt(parentId.Path);
						}
					}
					else
					{
						_parent = parent;
					}

					if (_parent != null)
					{
						RootDrive = _parent as IDriveFS ?? _parent.RootDrive;
					}
				}
				else
				{
					_exists = false;
					_name = "";
				}
			}

			return this;
		}

		public override IIOFileSystem toBeCreatedAt(string path)
		{
			throw new NotImplementedException();
		}

		public long Write(Stream dataStream, string path)
		{
			throw new NotImplementedException();
		}

		public void Delete()
		{
			throw new NotImplementedException();
		}

		public void ReplaceFile(IFileFS file)
		{
			throw new NotImplementedException();
		}

		public override long Id
		{
			get
			{
				// Reads the loaded item, so this needs an earlier toBeOpenedAt that found the
				// path.
				return _fileItem.Id;
			}
		}

		public override string ToString()
		{
			return Path;
		}

		public override bool IsFilterable
		{
			get { return true; }
		}


		DateTime IFilterable.ModificationDate
		{
			// The stored Time value is read as DateTime ticks.
			get { return new DateTime(ModificationDate); }
		}

		long IFilterableFile.Size
		{
			get { return Size; }
		}
	}
}
