/*
 * Owns the tray icon and its Open/Help/Exit menu, and raises the Open, Help, Quit and MouseMove
 * events when the user double-clicks, picks a menu item or moves the mouse over the icon. During a
 * backup, restore or sync, TrayIconAnimate starts a background thread that shows that operation's
 * three frames in turn, one every 500 ms. StopAnimation ends that thread and shows the main or
 * disconnected icon, and PauseAnimation shows the operation's pause icon instead. The
 * stopAnimation flag is shared between the caller and the animation thread, and it also decides
 * whether UpdateTrayIcon may replace the icon. Dispose hides and releases the tray icon, and after
 * that ShowBalloonTipMouseMove does nothing.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Localization;

namespace GarraLia.Common.Service.Implementation
{
    public class NotifyIconService : INotifyIconService, IDisposable
    {
        private readonly NotifyIcon _trayNotify;
        private readonly ContextMenuStrip _ctxTrayMenu;
        private readonly ToolStripMenuItem _mnuExit;
        private bool _disposed;
        private bool _connected;

        private readonly Icon _mainIcon;

        private readonly Icon _saveIcon1;
        private readonly Icon _saveIcon2;
        private readonly Icon _saveIcon3;
        private readonly Icon _saveIconPause;

        private readonly Icon _restoreIcon1;
        private readonly Icon _restoreIcon2;
        private readonly Icon _restoreIcon3;
        private readonly Icon _restoreIconPause;

        private readonly Icon _syncIcon1;
        private readonly Icon _syncIcon2;
        private readonly Icon _syncIcon3;
        private readonly Icon _syncIconPause;

        public event EventHandler Open;
        public event EventHandler Quit;
        public event EventHandler Help;
        public event EventHandler MouseMove;

        /// <summary>
        /// backupIcons and restoreIcons must each hold at least four icons: indices 0 to 2 are
        /// animation frames and index 3 is the pause icon. syncIcons may be null, and then every
        /// sync icon field stays null.
        /// </summary>
        public NotifyIconService(Icon mainIcon, Icon[] backupIcons, Icon[] restoreIcons, Icon[] syncIcons, Icon disconnectedMainIcon)
        {
            _trayNotify = new NotifyIcon();
            _mainIcon = mainIcon;

            _saveIcon1 = backupIcons[0];
            _saveIcon2 = backupIcons[1];
            _saveIcon3 = backupIcons[2];
            _saveIconPause = backupIcons[3];

            _restoreIcon1 = restoreIcons[0];
            _restoreIcon2 = restoreIcons[1];
            _restoreIcon3 = restoreIcons[2];
            _restoreIconPause = restoreIcons[3];

            if (syncIcons != null)
            {
                _syncIcon1 = syncIcons[0];
                _syncIcon2 = syncIcons[1];
                _syncIcon3 = syncIcons[2];
                _syncIconPause = syncIcons[3];
            }

            DisconnectedMainIcon = disconnectedMainIcon;
            _trayNotify.Icon = _mainIcon;
            // Starting with the flag set marks the icon as idle, so UpdateTrayIcon can switch
            // between the connected and disconnected icons until an animation starts.
            stopAnimation = true;
            _connected = true;
            _trayNotify.Visible = true;
            _trayNotify.DoubleClick += TrayNotify_DoubleClick;
            _trayNotify.MouseMove += TrayNotify_MouseMove;


            var mnuOpen = new ToolStripMenuItem
            {
                Text = LocalizedStrings.Instance.menu_open
            };
            // Open is shown in bold and uses the same handler as a double-click on the icon.
            mnuOpen.Font = new Font(mnuOpen.Font, System.Drawing.FontStyle.Bold);
            mnuOpen.Click += TrayNotify_DoubleClick;

            var mnuHelp = new ToolStripMenuItem
            {
                Text = LocalizedStrings.Instance.menu_help
            };
            mnuHelp.Click += mnuHelp_Click;

            _mnuExit = new ToolStripMenuItem {Text = LocalizedStrings.Instance.menu_exit};
            _mnuExit.Click += mnuExit_Click;


            _ctxTrayMenu = new ContextMenuStrip();
            _ctxTrayMenu.Items.Add(mnuOpen);
            _ctxTrayMenu.Items.Add(mnuHelp);
            _ctxTrayMenu.Items.Add(_mnuExit);
            _trayNotify.ContextMenuStrip = _ctxTrayMenu;
        }

        public Icon MainIcon
        {
            get { return _mainIcon; }
        }

        public Icon DisconnectedMainIcon { get; }

        public void StopAnimation()
        {
            // Setting the flag makes the animation thread leave its loop at its next check, which
            // can take up to one 500 ms sleep; Join blocks until then, and any exception from Join
            // is ignored.
            stopAnimation = true;
            if (animationThread != null)
            {
                try
                {
                    animationThread.Join();
                }
                catch
                {
                }
                animationThread = null;
            }
            // The flag is set again because the animation thread clears it as it exits; if it
            // stayed false, UpdateTrayIcon would stop changing the icon.
            stopAnimation = true;
            if (_trayNotify != null)
                _trayNotify.Icon = _connected ? _mainIcon : DisconnectedMainIcon;
        }

        public void PauseAnimation(OperationType operationType)
        {
            StopAnimation();
            if (_trayNotify != null)
            {
                switch (operationType)
                {
                    case OperationType.Backup:
                        _trayNotify.Icon = _saveIconPause;
                        break;
                    case OperationType.Restore:
                        _trayNotify.Icon = _restoreIconPause;
                        break;
                    case OperationType.Sync:
                        _trayNotify.Icon = _syncIconPause;
                        break;
                }
            }
            // Clearing the flag after the pause icon is shown stops UpdateTrayIcon from replacing
            // it with the main or disconnected icon while paused.
            stopAnimation = false;
        }

        /// <summary>
        /// animationThread holds the running animation thread or null. count is the last frame
        /// shown and is not reset between animations, so a new animation continues from where the
        /// last one stopped.
        /// </summary>
        Thread animationThread;
        private bool stopAnimation;
        int count;

        public void TrayIconAnimate(OperationType operationType)
        {
            StopAnimation();
            // StopAnimation leaves the flag set, so it must be cleared before the new thread
            // starts; otherwise the thread would exit on its first check.
            stopAnimation = false;
            animationThread = ThreadHelper.CreateThread(new ParameterizedThreadStart(Animation));
            // The operation type is passed as the thread argument and cast back in Animation.
            animationThread.Start(operationType);
        }

        private void Animation(object data)
        {
            var operationType = (OperationType)data;
            while (true)
            {
                // Disposal also ends the loop. On exit the thread clears the flag and its own
                // thread reference.
                if (stopAnimation || _disposed)
                {
                    stopAnimation = false;
                    animationThread = null;
                    return;
                }
                // count goes 1, 2, 3 and is reset to 0 after 3, so the frames repeat every 1.5
                // seconds. For example, when count is 3 frame 3 is shown, count becomes 0, and the
                // next pass shows frame 1.
                count++;

                // Any exception from setting the icon is swallowed, so one failed frame never ends
                // the loop.
                try
                {
                    switch (count)
                    {
                        case 1:
                            switch (operationType)
                            {
                                case OperationType.Backup:
                                    _trayNotify.Icon = _saveIcon1;
                                    break;
                                case OperationType.Restore:
                                    _trayNotify.Icon = _restoreIcon1;
                                    break;
                                case OperationType.Sync:
                                    _trayNotify.Icon = _syncIcon1;
                                    break;
                            }
                            break;
                        case 2:
                            switch (operationType)
                            {
                                case OperationType.Backup:
                                    _trayNotify.Icon = _saveIcon2;
                                    break;
                                case OperationType.Restore:
                                    _trayNotify.Icon = _restoreIcon2;
                                    break;
                                case OperationType.Sync:
                                    _trayNotify.Icon = _syncIcon2;
                                    break;
                            }
                            break;
                        case 3:
                            switch (operationType)
                            {
                                case OperationType.Backup:
                                    _trayNotify.Icon = _saveIcon3;
                                    break;
                                case OperationType.Restore:
                                    _trayNotify.Icon = _restoreIcon3;
                                    break;
                                case OperationType.Sync:
                                    _trayNotify.Icon = _syncIcon3;
                                    break;
                            }
                            break;
                    }
                }
                catch { }

                if (count >= 3)
                    count = 0;
                Thread.Sleep(500);
            }
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            if (Quit != null)
            {
                // The flag is set only when Quit has handlers, so the animation thread stops at
                // its next check.
                stopAnimation = true;
                Quit(sender, e);
            }
        }

        private void mnuHelp_Click(object sender, EventArgs e)
        {
            Help?.Invoke(sender, e);
        }

        private void TrayNotify_DoubleClick(object sender, EventArgs e)
        {
            Open?.Invoke(sender, e);
        }

        /// <summary>
        /// Stores the caller's tag together with the message type in Tag, and uses the message as
        /// hover text cut to 63 characters; an 80-character message keeps only its first 63. The
        /// balloon title and icon are set, but no balloon is shown here.
        /// </summary>
        public void ShowBalloonTipMouseMove(MessageEventArgs e, object tag)
        {
            var item = new object[] { tag, e.MessageType };
            if (_disposed)
                return;
            _trayNotify.Tag = item;
            _trayNotify.BalloonTipIcon = ToolTipIcon.Info;
            _trayNotify.BalloonTipTitle = e.Title;
            _trayNotify.Text = e.Message.Length > 63 ? e.Message.Substring(0, 63) : e.Message;
        }

        /// <summary>
        /// Records the connection state for later StopAnimation calls. The icon changes right away
        /// only when no animation or pause is showing.
        /// </summary>
        public void UpdateTrayIcon(bool connected)
        {
            _connected = connected;
            if (stopAnimation)
                _trayNotify.Icon = connected ? MainIcon : DisconnectedMainIcon;
        }

        private void TrayNotify_MouseMove(object sender, EventArgs e)
        {
            MouseMove?.Invoke(sender, e);
        }

        public void Dispose()
        {
            // Repeated calls do nothing. The icon is hidden first, the animation thread is then
            // joined, and the disposed flag is set last.
            if (_disposed)
                return;
            _trayNotify.Visible = false;
            StopAnimation();
            _trayNotify.Dispose();
            _disposed = true;
        }
    }
}
