/*
 * Declares BackupStopHandler, a void delegate with the usual sender and EventArgs event signature.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    public delegate void BackupStopHandler(object sender, EventArgs e);
}
