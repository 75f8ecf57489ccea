using System;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// These are Flags values that are combined with bitwise OR. For example, ILD_TRANSPARENT |
    /// ILD_PRESERVEALPHA gives 0x1001. They match the Win32 image list ILD_ draw flags, so the
    /// numbers must not change. ILD_NORMAL is 0, so HasFlag(ILD_NORMAL) is always true.
    /// </summary>
    [Flags]
    public enum ImageListDrawItemConstants : int
    {
        ILD_NORMAL = 0,
        ILD_TRANSPARENT = 0x00000001,
        ILD_BLEND25 = 0x00000002,
        ILD_SELECTED = 0x00000004,
        ILD_MASK = 0x00000010,
        ILD_IMAGE = 0x00000020,
        ILD_ROP = 0x00000040,
        ILD_PRESERVEALPHA = 0x00001000,  // This preserves the alpha channel in dest
        ILD_SCALE = 0x00002000,  // Causes the image to be scaled to cx, cy instead of clipped
        ILD_DPISCALE = 0x00004000,

    }
}
