/*
 * Resolves a path to its node in the explorer tree and builds any missing levels on the way.
 * LoadPath picks a root: the network node for UNC paths, otherwise a matching quick-access entry
 * or the computer node. For each ancestor below that root it reuses the node that Find locates, or
 * creates a new one and attaches it. IsPathPrefix supplies the segment-aware prefix test used by
 * both lookups.
 */
namespace GarroTia.ViewModel.Common.Explorer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RemotingSharedLib.Business;

    using Utils.Extensions.Core;

    using Microsoft.Practices.Unity;

    public static class PathLoader
    {
        /// <summary>
        /// new Uri throws on a relative path, so itemPath must be absolute. Each level is searched
        /// from the root. A missing first level under the network root becomes a ComputerViewModel
        /// named after the UNC host, and is marked fully selected when setState is true.
        /// </summary>
        public static DirectoryViewModel LoadPath(string itemPath, IUnityContainer unityContainer, VirtualDirectoryViewModel networkViewModel, QuickAccessViewModel quickAccessViewModel = null, VirtualDirectoryViewModel computeryViewModel = null, bool setState = false)
        {
            var uri = new Uri(itemPath);
            var root = uri.IsUnc ? networkViewModel : FindLocalRoot(itemPath, quickAccessViewModel, computeryViewModel);
            var ancestors = GetAncestors(itemPath, root.FullName);
            var node = root;
            foreach (var ancestor in ancestors)
            {
                var ancestorNode = Find(ancestor, root);
                if (ancestorNode == null)
                {
                    if (uri.IsUnc && node == root)
                    {
                        ancestorNode = ComputerViewModel.Create(unityContainer, node, uri.Host);
                        if (setState)
                        {
                            ancestorNode.SelectionState = SelectionItemState.SelectedAll;
                        }
                    }
                    else
                    {
                        ancestorNode = DirectoryViewModel.Create(unityContainer, node, ancestor);
                    }

                    if (node == null)
                    {
                        root.Add(ancestorNode);
                    }
                    else
                    {
                        node.Add(ancestorNode);
                    }
                }

                node = ancestorNode;
            }

            return node;
        }

        /// <summary>
        /// Descends into the first child whose FullName is a path prefix of itemPath, returning the
        /// node with an identical path. Returns null when a level has no match or its Directories
        /// is null.
        /// </summary>
        public static DirectoryViewModel Find(string itemPath, DirectoryViewModel root)
        {
            while (root?.Directories != null)
            {
                root = root.Directories.FirstOrDefault(d => IsPathPrefix(itemPath, d.FullName));
                if (root != null && root.FullName.IsIdenticalPath(itemPath))
                {
                    return root;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the path and its parents, excluding rootPath, then reverses them so the
        /// shallowest comes first.
        /// </summary>
        private static IEnumerable<string> GetAncestors(string path, string rootPath)
        {
            var ancestors = new List<string>();
            while (!string.IsNullOrEmpty(path) && !path.IsIdenticalPath(rootPath))
            {
                ancestors.Add(path);
                path = path.GetParentDirectory();
            }

            ancestors.Reverse();
            return ancestors;
        }

        private static DirectoryViewModel FindLocalRoot(string itemPath, DirectoryViewModel quickAccessViewModel, DirectoryViewModel computerViewModel)
        {
            DirectoryViewModel root = null;

            if (quickAccessViewModel?.Directories != null)
            {
                // Among the containing quick-access entries, the one with the shortest FullName
                // wins, which is the outermost.
                root = quickAccessViewModel.Directories.OrderBy(d => d.FullName.Length).FirstOrDefault(d => IsPathPrefix(itemPath, d.FullName));
                if (root != null)
                {
                    quickAccessViewModel.IsExpanded = true;
                }
            }

            return root ?? computerViewModel;
        }

        /// <summary>
        /// Case-insensitive and whole-segment only. C:\Data\x against C:\Data is true because the
        /// next character is a backslash. C:\Database against C:\Data is false at b. An empty
        /// prefix matches anything.
        /// </summary>
        private static bool IsPathPrefix(string path, string prefix)
        {
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (path.Length == prefix.Length || prefix.Length == 0)
            {
                return true;
            }

            var last = prefix[prefix.Length - 1];
            var next = path[prefix.Length];
            return last == '\\' || last == '/' || next == '\\' || next == '/';
        }
    }
}
