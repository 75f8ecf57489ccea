/*
 * A plain size selector, not flags; values jump from 0x2 to 0x4, skipping 3.
 */
namespace GarraLia.Common.Utils
{
    public enum SysImageListSize : int
    {
        largeIcons = 0x0,
        smallIcons = 0x1,
        extraLargeIcons = 0x2,
        jumbo = 0x4
    }
}
