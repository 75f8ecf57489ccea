/*
 * Contract for raising notifications: messages, progress of backup, restore, synchro, update and
 * selection counting, file changes, configuration updates and disconnection.
 */
using System;

namespace GarraLia.RemotingSharedLib
{
    public interface IMessage
    {
        void RaiseMessageEvent(MessageEventArgs e);
        void RaiseBackupProgress(ProgressEventArgs e);
        void RaiseRestoreProgress(ProgressEventArgs e);
        void RaiseSynchroProgress(ProgressEventArgs e);
        void RaiseUpdateProgress(ProgressEventArgs e);
        void RaiseCountBackupSelectionProgress(ProgressEventArgs e);
        void RaiseEventAdded(EventArgs e);
        /// <summary>
        /// The credential and validation requests both pass their args by ref, so the receiver can
        /// hand back a replacement object that the caller then sees.
        /// </summary>
        void RaiseOnNetworkShareCredentialsNeeded(ref NetworkShareCredentialsNeededEventArgs e);
        void RaiseOnUserValidationNeeded(ref UserValidationNeededEventArgs e);
        void RaiseCSUpdated(CSUpdatedEventArgs e);
        void RaiseCSSynchroConnected(CSSynchroConnectedArgs e);
        void RaiseOnFileChanged(FileChangedEventArgs e);
        void RaiseDisconnected();
    }
}
