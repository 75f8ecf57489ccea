/*
 * Carries an optional dialog result with a close request; the value is set once in the constructor
 * and cannot be changed afterwards.
 */
using System;

namespace GarraLia.Common.Service
{
    public class CloseRequestedEventArgs : EventArgs
    {
        public CloseRequestedEventArgs(bool? dialogResult)
        {
            DialogResult = dialogResult;
        }
        public bool? DialogResult { get; private set; }
    }
}
