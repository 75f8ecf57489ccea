/*
 * Raises Open, Quit, Help and MouseMove events to listeners, exposes a normal and a disconnected
 * System.Drawing icon, starts, pauses or stops animation per OperationType, switches the icon by
 * connection state, and is IDisposable, so its owner disposes it.
 */
using System;
using ErrorEventArgs = System.IO.ErrorEventArgs;
using GarraLia.RemotingSharedLib;
using System.Drawing;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.Common.Service
{
    public interface INotifyIconService : IDisposable
    {
        event EventHandler Open;
        event EventHandler Quit;
        event EventHandler Help;
        event EventHandler MouseMove;

        Icon MainIcon { get; }
        Icon DisconnectedMainIcon { get; }

        void StopAnimation();
        void PauseAnimation(OperationType operationType);
        void TrayIconAnimate(OperationType operationType);
        void ShowBalloonTipMouseMove(MessageEventArgs e, object tag);
        void UpdateTrayIcon(bool connected);
    }
}
