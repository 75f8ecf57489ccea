/*
 * Presents a group node of the explorer tree, backed by a GroupFileSystem item that carries a
 * virtual path. Instances come from Create, which resolves the view model from the Unity container
 * and then sets its item, selection flag and icon path. Children are fetched in pages from
 * SelectionBrowser between StartLoadingGroup and StopLoadingGroup, and are merged with any
 * partially loaded entries. The icon is built lazily: it is either extracted from the file named
 * in the group's icon path or chosen from embedded images by matching the virtual path.
 */
namespace GarroTia.ViewModel.Common.Explorer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using GarroTia.Common.Utils;
    using GarroTia.Common.Utils.Collections;
    using GarroTia.Common.ViewModel;

    using Microsoft.Practices.Unity;

    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Filesystem;

    using Utils.Extensions.Core;

    public class GroupDirectoryViewModel : DirectoryViewModel
    {
        /// <summary>
        /// Maps a virtual path to an image file under Themes/Images in the ViewModelCore assembly.
        /// GetInternalIcon also uses the keys as path prefixes.
        /// </summary>
        private static readonly Dictionary<string, string> _embeddedIcons = new Dictionary<string, string>
                                                                    {
                                                                        { "Browser", "ico_arbo_favoris.png" },
                                                                        { "Email", "ico_arbo_messagerie.png" },
                                                                        { "SQLServer", "ico_arbo_db.png" },
                                                                        { "SQLServer\\", "ico_sqlinstance.png" },
                                                                        { "Hyper-V", "ico_arbo_machinevirtuelle.png" },
                                                                        { "Microsoft Exchange", "ico_arbo_exchange.png" },
                                                                        { "Browser\\Internet Explorer", "ico_arbo_internetexplorer.png" },
                                                                        { "Browser\\Firefox", "ico_arbo_firefox.png" },
                                                                        { "Browser\\Google Chrome", "ico_arbo_chrome.png" },
                                                                        { "Browser\\Opera", "ico_arbo_opera.png" },
                                                                        { "Email\\Microsoft Outlook", "ico_arbo_outlook.png" },
                                                                        { "Email\\Mozilla Thunderbird", "ico_arbo_thunderbird.png" },
                                                                        { "SageSpain\\SP ContaPlus", "ico_sage_contaplus.png" },
                                                                        { "SageSpain\\SP FacturaPlus", "ico_sage_facturaplus.png" },
                                                                        { "SageSpain\\SP NominaPlus", "ico_sage_nominaplus.png" },
                                                                        { "SageSpain", "ico_sage.png" },
                                                                        { $@"Custom Applications\{ApplicationSourceModel.StaticApps}_", "ico_arbo_db.png" },
                                                                        { $@"Custom Applications\{ApplicationSourceModel.DynamicApps}_", "ico_arbo_machinevirtuelle.png" },
                                                                        { "Custom Applications", "ico_arbo_appPerso.png" }
                                                                    };
        private ImageSource _icon;

        /// <summary>
        /// Icon source taken from the group item, expected as a file path and an icon index
        /// separated by a comma. Any other form falls back to the embedded icons.
        /// </summary>
        private string _iconPath;

        private bool _hasSelection;

        /// <summary>
        /// Resolving through the container injects the base dependencies. Name, VirtualPath and
        /// Icon all read the state that SetItem stores, so SetItem must run before they are used.
        /// </summary>
        public static GroupDirectoryViewModel Create(IUnityContainer container, DirectoryViewModel parent, GroupItem item)
        {
            var viewModel = container.Resolve<GroupDirectoryViewModel>();
            viewModel.SetItem(parent, item);
            return viewModel;
        }

        public GroupDirectoryViewModel(IUnityContainer container)
            : base(container)
        {
        }

        public override string Name
        {
            get
            {
                // The root group shows its name in upper case, and other groups show it unchanged.
                return !IsRoot ? Item.FileName : Item.FileName.ToUpper();
            }
        }

        public override string FullName => VirtualPath;

        public override bool HideTreeChildren => _hasSelection || base.HideTreeChildren;

        public override ImageSource Icon
        {
            get
            {
                // LoadGroupIcon never returns null, so the image is built once and reused on later
                // reads.
                _icon = _icon ?? LoadGroupIcon();
                return _icon;
            }
        }

        /// <summary>
        /// Splits _iconPath on commas. With exactly two parts and a numeric second part, as in
        /// "C:\App\app.exe",2, it extracts icon 2 from the quote-trimmed path and writes it as PNG
        /// into a memory stream. A path containing a comma, a non-numeric index or a null
        /// extraction falls back to the embedded icon.
        /// </summary>
        private ImageSource LoadGroupIcon()
        {
            var img = new BitmapImage();
            var icon = (_iconPath ?? string.Empty).Split(',');
            img.BeginInit();
            // OnLoad makes EndInit read the whole source at once. Freeze then makes the image
            // read-only and usable from other threads.
            img.CacheOption = BitmapCacheOption.OnLoad;

            int iconId;
            if (icon.Length == 2 && int.TryParse(icon[1], out iconId))
            {
                var bitmap = IconExtractor.Extract(icon[0].Trim('"'), iconId, false);
                if (bitmap != null)
                {
                    img.StreamSource = new MemoryStream();
                    bitmap.Save(img.StreamSource, ImageFormat.Png);
                    img.StreamSource.Position = 0;
                }
                else
                {
                    img.UriSource = GetInternalIcon();
                }
            }
            else
            {
                img.UriSource = GetInternalIcon();
            }

            img.EndInit();
            img.Freeze();

            return img;
        }

        public string VirtualPath => ((GroupFileSystem)Item).VirtualPath;

        /// <summary>
        /// Returns at once while a load is running or after one has finished. PartiallyLoaded
        /// entries are shown first, sorted by Name. The remaining children arrive in pages of up to
        /// 1000 from a background task, until an empty page ends the loop. IsLoaded is set only
        /// after a full pass, so a cancelled or failed load runs again on the next call.
        /// </summary>
        protected override async Task LoadChildsAsync()
        {
            if (IsLoading || IsLoaded)
            {
                return;
            }

            IsLoading = true;
            Directories = new RangeObservableCollection<DirectoryViewModel>(PartiallyLoaded.OfType<DirectoryViewModel>());
            Childs = new RangeObservableCollection<FileSystemViewModel>(PartiallyLoaded);
            Directories.Sort("Name", ListSortDirection.Ascending);
            Childs.Sort("Name", ListSortDirection.Ascending);

            var chunk = new List<GroupItem>();
            long? groupToken = null;
            try
            {
                var snapshot = GetSnapshot();
                // The returned token identifies this load in every page request and is released in
                // finally.
                groupToken = SelectionBrowser.StartLoadingGroup(VirtualPath, snapshot, GetOfflineDriveLetter());
                var ct = Container.Resolve<CancellationToken>("ExplorerCancelToken");

                do
                {
                    await Task.Factory.StartNew(() => { chunk = SelectionBrowser.GetNextGroupItems(groupToken.Value, 1000); }, ct);
                    // A page is dropped on cancellation, but the loop condition still sees it as
                    // non-empty. The next StartNew then runs with the cancelled token, and
                    // awaiting it throws TaskCanceledException, which is caught below.
                    if (chunk.Count <= 0 || ct.IsCancellationRequested)
                    {
                        continue;
                    }

                    foreach (var directory in chunk.Select(item => Create(Container, this, item)))
                    {
                        // Only PartiallyLoaded entries are checked, matched by virtual path;
                        // children added from earlier pages are not compared.
                        if (!ItemExists(directory.Item, PartiallyLoaded.OfType<DirectoryViewModel>()))
                        {
                            Directories.Add(directory);
                            Childs.Add(directory);
                        }
                    }
                }
                while (chunk.Count > 0);

                IsLoaded = true;
            }
            catch (TaskCanceledException)
            {
                Log.Warn("Cancel loading of '{0}'", FullName);
            }
            catch (UnauthorizedAccessException)
            {
                Log.Warn("Access denied on '{0}'", FullName);
                FileSystemState |= FileSystemState.AccessDenied;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cannot browse children of '{0}'", FullName);
                DialogService.ShowError(ex);
                // Dropping both collections discards the children gathered before the failure.
                Directories = null;
                Childs = null;
            }
            finally
            {
                IsLoading = false;
                // groupToken stays null when the failure came before StartLoadingGroup returned.
                if (groupToken != null)
                {
                    SelectionBrowser.StopLoadingGroup((long)groupToken);
                }
            }
        }

        /// <summary>
        /// Returns false for a null list or a non-group item. Otherwise it compares virtual paths
        /// with IsIdenticalPath, looking only at the GroupDirectoryViewModel entries.
        /// </summary>
        protected override bool ItemExists(FileSystemItem item, IEnumerable<DirectoryViewModel> list)
        {
            var groupItem = item as GroupFileSystem;
            return list != null && groupItem != null && list.OfType<GroupDirectoryViewModel>().Any(g => g.VirtualPath.IsIdenticalPath(groupItem.VirtualPath));
        }

        private void SetItem(DirectoryViewModel parent, GroupItem item)
        {
            // A null selection and an empty one both count as no selection.
            _hasSelection = item.Selection != null && item.Selection.Any();
            SetItem(parent, new GroupFileSystem(item.Name, item.VirtualPath, item.SelectionState));
            _iconPath = item.IconPath;
        }

        /// <summary>
        /// Tries an exact key match first, then any key that VirtualPath starts with, using
        /// case-sensitive comparison. For example, Hyper-V\VM1 has no exact entry but starts with
        /// Hyper-V, which gives ico_arbo_machinevirtuelle.png. When several keys are prefixes, the
        /// first one enumerated wins. No match yields icon_help16.png.
        /// </summary>
        private Uri GetInternalIcon()
        {
            // Check if icon is assigned to a child
            var iconInfo = _embeddedIcons.Where(i => i.Key == VirtualPath).Select(s => s.Value).FirstOrDefault();

            // In case group folder doesn't have a visible child, try to get its icon from a parent directory
            if (iconInfo == null)
            {
                iconInfo = _embeddedIcons.Where(i => VirtualPath.StartsWith(i.Key)).Select(s => s.Value).FirstOrDefault();
            }

            var icon = iconInfo;
            return !string.IsNullOrEmpty(icon) ? PackUri.MakePackUri(typeof(ViewModelCore).Assembly, $"Themes/Images/{icon}") : PackUri.MakePackUri(typeof(ViewModelCore).Assembly, "Themes/Images/icon_help16.png");
        }
    }
}
