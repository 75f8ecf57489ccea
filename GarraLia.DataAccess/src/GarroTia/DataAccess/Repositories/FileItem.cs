/*
 * Represents a file in the item tree with its modification time and size. When the item is built
 * from an IIOFileSystem, the file is probed once and Time and Size are copied only if it seems to
 * exist. Filtering reads the name from Path and the date from Time, not from disk.
 */
using System;
using System.IO;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business.IOSystem;

namespace GarroTia.DataAccess.Repositories
{
    [Serializable]
    public class FileItem : AItem, GarroTia.RemotingSharedLib.Business.SaveSetContent.IFileItem
    {
        #region CTOR

        public FileItem()
        {
        }

        public FileItem(string path)
            : this()
        {
            Path = path;
        }

        public FileItem(IIOFileSystem file)
            : this(file.Path)
        {
            _file = file;
            // A path-too-long or access-denied error while probing leaves the flag false. The item
            // is still created, with Time and Size left at 0.
            bool fileSeemsToExist = false;
            try
            {
                fileSeemsToExist = _file.Exists();
            }
            catch (PathTooLongException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            if (fileSeemsToExist)
            {
                Time = _file.ModificationDate;
                // The size is read by casting the same file object to IFileFS.
                Size = ((IFileFS)file).Size;
            }
        }

        #endregion

        /// <summary>
        /// Modification Time
        /// </summary>
        public virtual long Time { get; set; }

        public virtual long Size { get; set; }

        public override bool IsFilterable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the name of the file
        /// </summary>
        protected override string FilterableFileName
        {
            get
            {
                return SystemIOHelper.GetFileName(Path);
            }
        }

        /// <summary>
        /// Gets the modification date of the file
        /// </summary>
        protected override DateTime FilterableModificationDate
        {
            get
            {
                // Time is read as ticks: 0 gives DateTime.MinValue, and a value outside the
                // DateTime range throws ArgumentOutOfRangeException.
                return new DateTime(Time);
            }
        }

        protected override long FilterableSize
        {
            get { return Size; }
        }
    }
}
