/*
 * Represents a single file in the explorer tree. The static Create resolves the view model from
 * the container and then binds it to its parent directory and FileItem. Name, Size and SizeInBytes
 * read straight from that FileItem, while FullName joins the parent directory's path with the file
 * name.
 */
using System;
using Microsoft.Practices.Unity;
using FileItem = GarroTia.RemotingSharedLib.Business.Filesystem.FileItem;
using GarroTia.RemotingSharedLib.Utils;

namespace GarroTia.ViewModel.Common.Explorer
{
    public class FileViewModel : FileSystemViewModel
    {
        public static FileViewModel Create(Microsoft.Practices.Unity.IUnityContainer container, DirectoryViewModel parent, FileItem item)
        {
            FileViewModel vm = container.Resolve<FileViewModel>();
            vm.SetItem(parent, item);
            return vm;
        }

        public FileViewModel(Microsoft.Practices.Unity.IUnityContainer container)
            : base(container)
        { }
        
        public string Size
        {
            // The raw byte count from the FileItem is formatted into a display string by
            // FormatHelper.
            get { return FormatHelper.FormatSizeToString(((FileItem)Item).Size); }
        }

        public long SizeInBytes
        {
            get { return ((FileItem) Item).Size; }

        }

        public override string Name
        {
            get { return ((FileItem)Item).FileName; }
        }

        public override string FullName
        {
            // The path is always built from Parent.FullName, so a parent must have been set.
            get
            {
                try
                {
                    // Invalid paths skip Path.Combine, which can throw ArgumentException on bad
                    // characters, and use plain concatenation instead; the catch falls back to the
                    // same concatenation. Concatenation adds no separator, while Combine does:
                    // "C:\Data" with "a.txt" gives "C:\Data\a.txt".
                    return IsInvalidPath ? Parent.FullName + ((FileItem)Item).FileName :
                    System.IO.Path.Combine(Parent.FullName, ((FileItem)Item).FileName);
                }catch(ArgumentException)
                {
                    return Parent.FullName + ((FileItem)Item).FileName;
                }
            }
        }
    }
}
