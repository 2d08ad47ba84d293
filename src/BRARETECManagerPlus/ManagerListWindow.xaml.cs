/*
 * Hosts the manager list overlay, keeps it pinned to its owner window as the owner moves, and
 * layers at most one progress window and one message window exactly over itself. Messages report
 * the pressed button through a callback, which is kept in the message window's Tag until that
 * window closes.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// ManagerListWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ManagerListWindow : OverlayWindow
    {
        private ProgressWindow _progress;

        private Point _marginFromWindow;

        private MessageWindow _messageWindow;

        public ManagerListWindow()
        {
            this.InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs arg)
        {
            if (this.Owner != null)
            {
                // Records the offset from the owner at load time, so later owner moves keep the
                // same relative position.
                _marginFromWindow = new Point(Left - Owner.Left, Top - Owner.Top);
                Owner.LocationChanged += this.OnOwnerLocationChanged;
                // Unhooks the owner's event when this window closes, so a moved owner no longer
                // repositions a closed window.
                this.Closed += (s, e) => Owner.LocationChanged -= this.OnOwnerLocationChanged;
            }
        }
        private void OnOwnerLocationChanged(object sender, EventArgs arg)
        {
            Left = Owner.Left + _marginFromWindow.X;
            Top = Owner.Top + _marginFromWindow.Y;
            // Progress and message overlays share this window's position and size, so they are
            // moved along with it.
            if (_progress != null)
            {
                _progress.Top = this.Top;
                _progress.Left = this.Left;
            }
            if (_messageWindow != null)
            {
                _messageWindow.Top = Top;
                _messageWindow.Left = Left;
            }
        }

        public void ShowProgress()
        {
            // A second call while progress is shown does nothing, so only one progress window
            // exists at a time.
            if (_progress != null)
            {
                return;
            }
            _progress = new ProgressWindow()
            {
                Owner = this,
                Width = this.ActualWidth,
                Height = this.ActualHeight,
                Left = this.Left,
                Top = this.Top,
            };
            _progress.Show();

        }

        public void CloseProgress()
        {
            _progress?.Close();
            _progress = null;
        }

        public void ShowMessage(string message, MessageWindow.MessageButtonType type, Action<bool> callback = null)
        {
            // Runs on the UI thread; a call from another thread is marshalled through the
            // dispatcher and blocks until the window is shown.
            Action act = () =>
            {
                if (_messageWindow != null)
                {
                    // The handler is detached before closing the old message, so its callback is
                    // dropped instead of fired with its default false result.
                    _messageWindow.Closed -= this.OnMessageClosed;
                    _messageWindow.Close();
                }
                _messageWindow = new MessageWindow(message, type)
                {
                    Owner = this,
                    Width = this.ActualWidth,
                    Height = this.ActualHeight,
                    Left = this.Left,
                    Top = this.Top,
                    Tag = callback,
                };
                _messageWindow.Closed += this.OnMessageClosed;
                _messageWindow.Show();
            };
            if (this.Dispatcher.CheckAccess() == true)
            {
                act();
            }
            else
            {
                this.Dispatcher.Invoke(act);
            }
        }

        private void OnMessageClosed(object sender, EventArgs e)
        {
            // Reports the pressed button to the caller's callback, then clears the field so the
            // next ShowMessage starts fresh.
            if (_messageWindow.Tag is Action<bool> callback)
            {
                callback(_messageWindow.ButtonResult);
            }
            _messageWindow.Closed -= this.OnMessageClosed;
            _messageWindow = null;
        }
    }
}
