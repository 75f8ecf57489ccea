/*
 * Bit flags for explorer node state that combine, e.g. Expanded|Selected is 3.
 */
using System;

namespace GarraLia.ViewModel.Common.Explorer
{
    [Flags]
    public enum VisualState
    {
        None = 0,
        Expanded = 1,
        Selected = 2,
        Loading = 4,
        Loaded = 8,
        PartialExpand=16
    }
}
