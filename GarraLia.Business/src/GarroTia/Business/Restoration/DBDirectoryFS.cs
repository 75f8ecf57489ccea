/*
 * Exposes a directory stored in the client items repository as a browsable, read-only file-system
 * node. A node is made with forDirectory and bound to a path with toBeOpenedAt. That call looks up
 * the stored directory, sets its id and name, and links a parent, opening parent directories
 * recursively up to a drive node. GetAll lists the children whose stored state suits the scan
 * options, opening each as a file or directory node whose parent is this node. Repository lookups
 * are serialized on lock_db, which file nodes share.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.DataAccess.Repositories;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Collections;
using GarroTia.Utils.Extensions.Core;
using GarraLia.ServiceCommon.Repositories;

#endregion

namespace GarroTia.Business.Restoration
{
	public class DBDirectoryFS : DBFileSystem, IDirectoryFS, IFilterableDirectory
	{
		/// <summary>
		/// Shared by directory and file nodes. C# locks re-enter on the same thread, so child opens
		/// inside GetAll's locked loop take this lock again without deadlock.
		/// </summary>
		internal static readonly object lock_db = new object();

		/// <summary>
		/// Starts true and is refreshed only by a GetAll call that finds the stored directory.
		/// </summary>
		private bool _isEmpty;

		public DBDirectoryFS(IClientItemsRepository itemsRepository)
			: base(itemsRepository)
		{
			_path = System.IO.Path.DirectorySeparatorChar.ToString();
			_name = "";
			_isEmpty = true;
		}

		/// <summary>
		/// Returning null gives the remoting object an unlimited lease.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public static DBDirectoryFS forDirectory(IClientItemsRepository saveSetRepository)
		{
			return new DBDirectoryFS(saveSetRepository);
		}

		public override long ModificationDate
		{
			get { return -1; }
			set { throw new NotImplementedException(); }
		}

		public override FileAttributeType Type
		{
			get { return FileAttributeType.Directory; }
		}

		public bool IsEmpty
		{
			get { return _isEmpty; }
		}

		public bool HasSubDirectories
		{
			get { return false; }
		}

		private long _id;

		public override long Id
		{
			get { return _id; }
		}

		public override IIOFileSystem toBeOpenedAt(string path, IDirectoryFS parent)
		{
			this._path = path;
		    if (!IsPathValid())
		    {
		        _exists = false;
		        return this;
		    }

            // The lookup key always ends with a separator, so C:\Data is queried as C:\Data\.
            if (!_path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                _path = _path + System.IO.Path.DirectorySeparatorChar;
            }
			DirectoryItem dirItem;
			lock (lock_db)
			{
				dirItem = ItemsRepository.GetByPath<DirectoryItem>(this._path);
			}

			_exists = false;
			if (dirItem != null)
			{
			    _id = dirItem.Id;
				_exists = true;
				if (_exists)
				{
					// Longer paths use their last segment: C:\Data\ trims to C:\Data, giving the
					// name Data. A three-character root such as C:\ keeps the whole path as its
					// name.
					if (_path.Length > 3)
						_name = SystemIOHelper.GetFileName(_path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
					else
					{
						_name = _path;
					}

					// With no parent supplied, the stored parent is opened recursively. The chain
					// climbs until a directory has no stored parent, and that directory gets a
					// drive node from GetDrive.
					if (parent == null)
					{
						IDirectoryItem parentDirectoryItem = dirItem.Parent;
						if (parentDirectoryItem != null)
						{
							_parent = (DBDirectoryFS) forDirectory(ItemsRepository).toBeOpenedAt(parentDirectoryItem.Path);
						}
						else
						{
							_parent = GetDrive();
						}
					}
					else
					{
						_parent = parent;
					}

					if (_parent != null)
					{

						// RootDrive is the parent itself when the parent is a drive; otherwise it
						// is inherited from the parent.
						RootDrive = _parent as IDriveFS ?? _parent.RootDrive;
					}
				}
			}

			return this;
		}

		private DBDriveFS GetDrive()
		{
			string rootPath = SystemIOHelper.GetPathRoot(_path);
			// Matches this path's root, such as C:\, against the repository's root items. With no
			// match the parent stays null, and so does RootDrive.
			IDirectoryItem driveItem = ItemsRepository.GetRoots().FirstOrDefault(d => d.Path == rootPath);

			if (driveItem != null)
			{
				return new DBDriveFS(ItemsRepository, rootPath, driveItem.Caption, driveItem.Path,
									 DBDriveFS.GetDriveTypeFromPath(driveItem.Path));
			}

			return null;
		}

		public override IIOFileSystem toBeCreatedAt(string path)
		{
			throw new NotImplementedException();
		}

		public override IIOFileSystem toBeOpenedAt(string path)
		{
			return toBeOpenedAt(path, null);
		}

		public bool HasRestorableItems()
		{
			return ItemsRepository.HasRestorableItems(Path);
		}

		public bool ContainsItemsByState(List<FileState> states)
		{
			return ItemsRepository.DirectoryContainsItems(Path, states);
		}

		public bool ContainsItems()
		{
			return ItemsRepository.DirectoryContainsItems(Path);
		}

		public IIOFileSystem[] GetAll(ScanOptions scanOptions)
		{
			DirectoryItem saveSetDirectory;

			lock (lock_db)
			{
				saveSetDirectory = ItemsRepository.GetByPath<DirectoryItem>(Path);
			}

			// An unknown directory yields an empty array and leaves IsEmpty as it was.
			if (saveSetDirectory == null)
			{
				return new IIOFileSystem[0];
			}

			var collection = new List<IIOFileSystem>();

			lock (lock_db)
			{
				foreach (IItem subItem in saveSetDirectory.EnumChildren(ItemsRepository))
				{
					if (subItem is IFileItem)
					{
						IFileItem fileItem = (IFileItem) subItem;
						// && binds tighter than ||. The saved states OK, OkIndirectly and
						// OkUnsupported always pass; the two indirect not-saved states pass only
						// with IncludeNotSavedFiles.
						if (scanOptions.IncludeNotSavedFiles && subItem.State.In(FileState.ChangedIndirectly,
							FileState.NotSavedIndirectly)
							|| subItem.State.In(FileState.OK, FileState.OkIndirectly, FileState.OkUnsupported))
						{
							var fileDB = (DBFileFS) DBFileFS.forFile(ItemsRepository).toBeOpenedAt(subItem.Path, this);
							fileDB.DbState = subItem.State;
							fileDB.Time = fileItem.Time;
							collection.Add(fileDB);
						}
					}


					if (subItem is IDirectoryItem)
					{
						List<FileState> stateFilter = scanOptions.IncludeNotSavedFiles
													? new List<FileState>
														{
															FileState.OK,
															FileState.OkIndirectly,
															FileState.OkUnsupported,
															FileState.ChangedIndirectly,
															FileState.NotSavedIndirectly
														}
													: new List<FileState>
														{
															FileState.OK,
															FileState.OkIndirectly,
															FileState.OkUnsupported
														};

						// A subdirectory is listed only if the repository reports it holds items
						// in the same state set that files are filtered by.
						if (ItemsRepository.DirectoryContainsItems(subItem.Path, stateFilter))
						{
							var dirDB = (DBDirectoryFS) forDirectory(ItemsRepository).toBeOpenedAt(subItem.Path, this);
							dirDB.DbState = subItem.State;
							collection.Add(dirDB);
						}
					}
				}
			}

			_isEmpty = collection.Count == 0;

			return collection.ToArray();
		}

		public IEnumerable<IIOFileSystem> GetAllForCount(ScanOptions scanOptions)
		{
			return GetAll(scanOptions);
		}

		public override string ToString()
		{
			return Path;
		}

		public override bool IsFilterable
		{
			get { return true; }
		}
	}
}
