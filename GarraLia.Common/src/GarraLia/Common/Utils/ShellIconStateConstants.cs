/*
 * Bit flags that combine with |: LinkOverlay | Selected gives 0x00018000, and Normal, being zero,
 * adds nothing.
 */
using System;

namespace GarraLia.Common.Utils
{
    [Flags]
    public enum ShellIconStateConstants : int
    {
        ShellIconStateNormal = 0x00000000,
        ShellIconStateLinkOverlay = 0x00008000,
        ShellIconStateSelected = 0x00010000,
        ShellIconStateOpen = 0x00000002,
        ShellIconAddOverlays = 0x00000020,
    }
}
