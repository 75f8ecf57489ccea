using System;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// These match the Win32 image list ILS_ state flags and are combined with OR. ILS_NORMAL is 0
    /// and cannot be tested as a single bit.
    /// </summary>
    [Flags]
    public enum ImageListDrawStateConstants : int
    {
        ILS_NORMAL = 0,
        ILS_GLOW = 0x00000001, // The color for the glow effect
        ILS_SHADOW = 0x00000002, // The color for the shadow effect
        ILS_SATURATE = 0x00000004, // The color for the saturate effect
        ILS_ALPHA = 0x00000008, // The alpha value for the overlay mask
    }
}
