/*
 * Declares RestoreStopHandler, a void delegate with the usual sender and EventArgs event
 * signature.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    public delegate void RestoreStopHandler(object sender, EventArgs e);
}
