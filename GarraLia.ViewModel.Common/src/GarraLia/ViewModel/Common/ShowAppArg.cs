/*
 * Event data with two settable flags, IsShown and ShowRestrictedAccessPopup.
 */
using System;

namespace GarraLia.ViewModel.Common
{
    public class ShowAppArg : EventArgs
    {
        public bool IsShown { get; set; }

        public bool ShowRestrictedAccessPopup { get; set; }
    }
}
