/*
 * Static accessors for icon and cursor resources, each getter calling ResHelper again on every
 * access; the animation properties return frames in numeric order for the caller to cycle through.
 */
using System.Windows;
using System.Windows.Input;

using ResHelper = GarroTia.Common.Utils.ResourceHelper;

namespace RalneFen.Utils
{
    /// <summary>
    /// Contains all common data stored as resources within the assembly.
    /// </summary>
    internal static class ThemeData
    {
        /// <summary>
        /// Contains all image resources.
        /// </summary>
        public static class Images
        {
            public static System.Drawing.Icon ApplicationIcon
            {
                get { return ResHelper.GetGdiIcon("appIcon"); }
            }

            public static System.Drawing.Icon[] BackupAnimationIcons
            {
                // Each read builds a new four-element array, so callers that animate should fetch
                // it once and keep the reference instead of re-reading it every frame.
                get { return new[] {ResHelper.GetGdiIcon("save1"), ResHelper.GetGdiIcon("save2"), ResHelper.GetGdiIcon("save3"), ResHelper.GetGdiIcon("save4")}; }
            }

            public static System.Drawing.Icon[] RestoreAnimationIcons
            {
                get { return new[] {ResHelper.GetGdiIcon("restore1"), ResHelper.GetGdiIcon("restore2"), ResHelper.GetGdiIcon("restore3"), ResHelper.GetGdiIcon("restore4")}; }
            }

            public static Cursor WaitCursor
            {
                get { return ResHelper.GetCursor("waitCursor"); }
            }
        }
    }
}
