/*
 * Shows a virtual group node in the explorer tree. Its path is a virtual path rather than a disk
 * path, and its children are loaded in chunks from ISelectionBrowser. `Create` resolves the
 * instance and calls a private SetItem overload. That overload records whether the group has a
 * selection and which icon path it uses. The icon is built lazily, either from an executable or
 * library given as "path,index" or from an embedded image matched against the virtual path. Child
 * loading starts with the cached PartiallyLoaded entries and then appends groups from the browser
 * until it returns an empty chunk. It always releases the browser's loading token, whatever the
 * outcome.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GarraLia.Common.Utils;
using GarraLia.Common.Utils.Collections;
using GarraLia.Common.ViewModel;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Utils.Extensions.Core;
using Unity;
using System.Threading;
using System.Collections;
using System.Diagnostics.Contracts;

namespace GarraLia.ViewModel.Common.Explorer
{
   public class GroupDirectoryViewModel : DirectoryViewModel
   {
      /// <summary>
      /// The keys are virtual paths made from segments joined by a backslash, and the values are
      /// image names under Themes/Images. GetInternalIcon first looks for an exact key and then for
      /// a key that is a prefix of the path.
      /// </summary>
      private static readonly Dictionary<string, string> _embeddedIcons = new Dictionary<string, string>
      {
         { "Browser", "ico_arbo_favoris.png" },
         { "Email", "ico_arbo_messagerie.png" },
         { "SQLServer", "ico_arbo_db.png" },
         { "SQLServer" + "\\", "ico_sqlinstance.png" },
         { "Hyper-V", "ico_arbo_machinevirtuelle.png" },
         { "Microsoft Exchange", "ico_arbo_exchange.png" },

         { "Browser" + "\\" + "Internet Explorer", "ico_arbo_internetexplorer.png" },
         { "Browser" + "\\" + "Firefox", "ico_arbo_firefox.png" },
         { "Browser" + "\\" + "Google Chrome", "ico_arbo_chrome.png" },
         { "Browser" + "\\" + "Opera", "ico_arbo_opera.png" },

         { "Email" + "\\" + "Microsoft Outlook", "ico_arbo_outlook.png" },
         { "Email" + "\\" + "Mozilla Thunderbird", "ico_arbo_thunderbird.png" },

         { "SageSpain" + "\\" + "SP ContaPlus", "ico_sage_contaplus.png" },
         { "SageSpain" + "\\" + "SP FacturaPlus", "ico_sage_facturaplus.png" },
         { "SageSpain" + "\\" + "SP NominaPlus", "ico_sage_nominaplus.png" },
         { "SageSpain", "ico_sage.png" },

         { "Custom Applications" + "\\" + "0" + "_", "ico_arbo_db.png" },
         { "Custom Applications" + "\\" + "1" + "_", "ico_arbo_machinevirtuelle.png" },
         { "Custom Applications", "ico_arbo_appPerso.png" }
      };

      private ImageSource _icon;
      private string _iconPath;
      /// <summary>
      /// Set when the group's item has at least one selection entry. It makes HideTreeChildren
      /// true.
      /// </summary>
      private bool _hasSelection;

      public static GroupDirectoryViewModel Create( IUnityContainer container, DirectoryViewModel parent, GroupItem item )
      {
         GroupDirectoryViewModel groupDirectoryViewModel = container.Resolve<GroupDirectoryViewModel>();
         groupDirectoryViewModel.SetItem( parent, item );
         return groupDirectoryViewModel;
      }

      public GroupDirectoryViewModel( IUnityContainer container ) : base( container )
      {
      }

      /// <summary>
      /// At the root level the group name is shown in upper case.
      /// </summary>
      public override string Name => IsRoot ? Item.FileName.ToUpper() : Item.FileName;

      public override string FullName => VirtualPath;

      /// <summary>
      /// Tree children are hidden when the group has a selection or when the base class asks for
      /// it.
      /// </summary>
      public override bool HideTreeChildren => _hasSelection || base.HideTreeChildren;

      public override ImageSource Icon
      {
         get
         {
            // The image is built on the first read and then cached in _icon.
            _icon = _icon ?? LoadGroupIcon();
            return _icon;
         }
      }

      private ImageSource LoadGroupIcon()
      {
         BitmapImage icon = new BitmapImage();
         // A null icon path becomes an empty string, which splits into one element and so falls
         // through to the embedded icon.
         string[] icon_index = ( _iconPath ?? string.Empty ).Split( new[] { ',' } );

         icon.BeginInit();
         // OnLoad decodes the whole stream when EndInit runs, so the image does not depend on the
         // stream afterwards.
         icon.CacheOption = BitmapCacheOption.OnLoad;
         int index = 0;

         if( icon_index.Length == 2 && int.TryParse( icon_index[1], out index ) )
         {
            // icon from dll
            Image image = IconExtractor.Extract( icon_index[0].Trim( '"' ), index, false );

            if( image != null )
            {
               icon.StreamSource = new MemoryStream();
               image.Save( icon.StreamSource, ImageFormat.Png );
               icon.StreamSource.Position = 0;
            }
            else
            {
               icon.UriSource = GetInternalIcon();
            }
         }
         else
         {
            icon.UriSource = GetInternalIcon();
         }

         icon.EndInit();
         // Freezing makes the image read-only, so WPF lets it be used from threads other than the
         // one that created it.
         icon.Freeze();

         return icon;
      }

      public string VirtualPath => ( (GroupSystemItem)Item ).VirtualPath;

      /// <summary>
      /// This method runs at most once at a time and stops loading after a successful load, because
      /// of the IsLoading and IsLoaded guards. Cached children are shown at once, and further
      /// groups are streamed in batches of up to 1000.
      /// </summary>
      protected override async Task LoadChildsAsync()
      {
         if( IsLoading || IsLoaded )
         {
            return;
         }

         IsLoading = true;

         //
         // Preload from cached values
         //
         Directories = new RangeObservableCollection<DirectoryViewModel>( PartiallyLoaded.OfType<DirectoryViewModel>() );
         // Both lists start from the same cached PartiallyLoaded entries. Directories keeps only
         // the DirectoryViewModel ones.
         Childs = new RangeObservableCollection<FileSystemViewModel>( PartiallyLoaded );

         //
         // Sort
         //
         Directories.Sort( "Name", ListSortDirection.Ascending );
         // Only the cached entries are sorted. Groups fetched later are appended in the order the
         // browser returns them.
         Childs.Sort( "Name", ListSortDirection.Ascending );

         List<GroupItem> chunk = new List<GroupItem>();
         long? groupToken = null;

         try
         {
            SnapshotElement snapshot = GetSnapshot();

            // The returned token identifies this loading session. The finally block uses it to
            // stop the session.
            groupToken = SelectionBrowser.StartLoadingGroup(
               VirtualPath,
               snapshot,
               GetOfflineDriveLetter());

            CancellationToken cancelToken = Container.Resolve<CancellationToken>( "ExplorerCancelToken" );

            do
            {
               // If the token is already cancelled, StartNew does not run the fetch. Awaiting it
               // then throws TaskCanceledException, which ends the loop.
               await Task.Factory.StartNew( () =>
               {
                  chunk = SelectionBrowser.GetNextGroupItems( groupToken.Value, 1000 );
               }, cancelToken );

               // A chunk that arrives after cancellation is dropped, but the loop still runs until
               // the browser returns an empty chunk.
               if( chunk.Count > 0 && !cancelToken.IsCancellationRequested )
               {
                  foreach( GroupItem item in chunk )
                  {
                     GroupDirectoryViewModel group = Create( Container, this, item );

                     // Groups already present among the cached entries are skipped, so a preloaded
                     // group is not listed twice.
                     if( !ItemExists( group.Item, PartiallyLoaded.OfType<DirectoryViewModel>() ) )
                     {
                        Directories.Add( group );
                        Childs.Add( group );
                     }
                  }
               }
            } while( chunk.Count > 0 );

            // This is reached only when the loop ends normally, so a cancelled or failed load can
            // be tried again later.
            IsLoaded = true;
         }
         catch( TaskCanceledException )
         {
            Log.Warn( "Cancel loading of '{0}'", FullName );
         }
         catch( UnauthorizedAccessException )
         {
            Log.Warn( "Access denied on '{0}'", FullName );
            // A denied load is recorded as a flag on the node. FileSystemState's setter then also
            // refreshes IsNotAccessible, IsFiltered and IsEnabled.
            FileSystemState |= FileSystemState.PermissionDenied;

         }
         catch( Exception e )
         {
            Log.Error( e, "Cannot browse children of '{0}'", FullName );
            DialogService.ShowError( e );
            // On any other error, both child lists are cleared to null after the error dialog is
            // shown.
            Directories = null;
            Childs = null;
         }
         finally
         {
            IsLoading = false;

            // The token is null only if StartLoadingGroup itself failed, and then there is no
            // session to stop.
            if( groupToken.HasValue )
            {
               SelectionBrowser.StopLoadingGroup( groupToken.Value );
            }
         }
      }

      /// <summary>
      /// An item matches when a group view model in the list has the same virtual path under
      /// PathEquals. It returns false for a null list or for a non-group item.
      /// </summary>
      protected override bool ItemExists( FileSystemItem item, IEnumerable<DirectoryViewModel> list )
      {
         GroupSystemItem groupItem = item as GroupSystemItem;
         return list != null && groupItem != null && list.OfType<GroupDirectoryViewModel>().Any( g => g.VirtualPath.PathEquals( groupItem.VirtualPath ) );
      }

      /// <summary>
      /// This overload takes a GroupItem, which lets `Create` capture the selection flag and icon
      /// path. It passes the parent and the item on to the base SetItem.
      /// </summary>
      private void SetItem( DirectoryViewModel parent, GroupItem item )
      {
         _hasSelection = item.Selection != null && item.Selection.Any();
         base.SetItem( parent, item );

         _iconPath = item.IconPath;
      }

      /// <summary>
      /// An exact key match wins. Failing that, the first key in dictionary enumeration order that
      /// is a prefix of VirtualPath is used, so "Email\Microsoft Outlook\Inbox" can match through
      /// the "Email" key or the "Email\Microsoft Outlook" key.
      /// </summary>
      private Uri GetInternalIcon()
      {
         string image = _embeddedIcons.Where( i => i.Key == VirtualPath ).Select( s => s.Value ).FirstOrDefault();

         if( image == null )
         {
            image = _embeddedIcons.Where( i => VirtualPath.StartsWith( i.Key ) ).Select( s => s.Value ).FirstOrDefault();
         }

         if( !string.IsNullOrEmpty( image ) )
         {
            return PackUri.MakePackUri( typeof( GarraLia.Common.ViewModel.ViewModelCore ).Assembly, string.Format( "Themes/Images/{0}", image ) );
         }

         // When no key matches, a generic help icon is used.
         return PackUri.MakePackUri( typeof( GarraLia.Common.ViewModel.ViewModelCore ).Assembly, "Themes/Images/icon_help16.png" );
      }
   }
}
