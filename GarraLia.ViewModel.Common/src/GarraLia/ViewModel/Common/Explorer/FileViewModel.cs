/*
 * Represents one file in the explorer tree, built through `Create` so that its parent and item are
 * set together. Its size and name come from the FileItem, and its full path is built from the
 * parent's FullName.
 */
using System;
using System.IO;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Utils;
using Unity;


namespace GarraLia.ViewModel.Common.Explorer
{
   public class FileViewModel : FileSystemViewModel
   {
      public static FileViewModel Create( IUnityContainer container, DirectoryViewModel parent, FileItem item )
      {
         FileViewModel fileViewModel = container.Resolve<FileViewModel>();
         fileViewModel.SetItem( parent, item );
         return fileViewModel;
      }

      public FileViewModel( IUnityContainer container ) : base( container )
      {
      }

      public string Size => FormatHelper.FormatSizeToString( ( (FileItem)Item ).Size );

      public long SizeInBytes => ( (FileItem)Item ).Size;

      public override string Name => ( (FileItem)Item ).FileName;

      public override string FullName
      {
         get
         {
            try
            {
               // When the path is flagged invalid, or when Path.Combine throws ArgumentException
               // (for example on characters it rejects), the name is joined to the parent path by
               // plain string concatenation and no separator is inserted.
               return IsInvalidPath ? Parent.FullName + ( (FileItem)Item ).FileName : Path.Combine( Parent.FullName, ( (FileItem)Item ).FileName );
            }
            catch( ArgumentException )
            {
               return Parent.FullName + ( (FileItem)Item ).FileName;
            }
         }
      }
   }
}
