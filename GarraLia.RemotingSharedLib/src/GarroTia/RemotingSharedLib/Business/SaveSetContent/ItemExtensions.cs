/*
 * Compares items by path, ignoring case under the current culture. IsTheSameAs treats two nulls as
 * equal and one null as different. IsDescendantOf is a plain prefix test, so a directory counts as
 * its own descendant.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public static class ItemExtensions
    {
        const StringComparison PathComparison = StringComparison.CurrentCultureIgnoreCase;

        public static bool IsTheSameAs(this IItem item, IItem other)
        {
            if (item == null && other == null)
            {
                return true;
            }
            if (item == null || other == null)
            {
                return false;
            }

            return string.Equals(item.Path, other.Path, PathComparison);
        }

        public static bool IsDescendantOf(this IItem item, IDirectoryItem directory)
        {
            return item.Path.StartsWith(directory.Path, PathComparison);
        }
    }
}
