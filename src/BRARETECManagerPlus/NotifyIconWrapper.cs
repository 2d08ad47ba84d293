/*
 * Wraps a system-tray NotifyIcon that has an Open/Exit context menu, and shows queued
 * notifications as balloon tips one at a time. notifyIcon.Tag holds the notification currently on
 * screen and acts as the busy flag. PushNotificationList enqueues items and starts the display
 * only while Tag is null. When a balloon closes or is clicked, the next queued item is shown, or
 * Tag is cleared once the queue is empty. Choosing Open, double-clicking the icon or clicking a
 * balloon asks MainWindow to show the latest login; a balloon click also passes that
 * notification's Url.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;
using Garlatix.BRARETECManagerPlus.Communication;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using Screen = System.Windows.Forms.Screen;

namespace Garlatix.BRARETECManagerPlus
{
    public class NotifyIconWrapper : System.ComponentModel.Component
    {
        /// <summary>
        /// Timeout in milliseconds passed to each ShowBalloonTip call.
        /// </summary>
        private const int BALLOON_INTERVAL_MSEC = 3000;
        private MainWindowPresenter _mainWindow;
        public MainWindowPresenter MainWindow { get { return _mainWindow; } set { _mainWindow = value; } }

        private ConcurrentQueue<NotificationInfo> _queue;

        public NotifyIconWrapper()
        {
            InitializeComponent();
            SetupEvents();
        }

        /// <summary>
        /// Registering with the container lets disposing that container also dispose this
        /// component.
        /// </summary>
        public NotifyIconWrapper(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            InitializeComponent();
            SetupEvents();
        }

        /// <summary>
        /// Handlers are attached here, after InitializeComponent has created the controls they
        /// hook.
        /// </summary>
        private void SetupEvents()
        {
            toolStripMenuItem_Open.Click += new System.EventHandler(OnOpenClick);
            toolStripMenuItem_Exit.Click += new System.EventHandler(OnExitClick);
            notifyIcon.DoubleClick += new EventHandler(OnOpenClick);
            _queue = new ConcurrentQueue<NotificationInfo>();

            notifyIcon.BalloonTipClosed += new EventHandler(BalloonTipClosed);
            notifyIcon.BalloonTipClicked += new EventHandler(BalloonTipClicked);
        }

        void BalloonTipClicked(object sender, EventArgs e)
        {
            Console.WriteLine("BalloonTipClicked remain {0}", _queue.Count);

            NotificationInfo notificationInfo;
            // Tag holds the notification whose balloon was clicked. It is null when no balloon is
            // being shown.
            if ((notificationInfo = notifyIcon.Tag as NotificationInfo) != null)
            {
                Console.WriteLine("BalloonTipClicked : {0}?{1}", notificationInfo.Url, notificationInfo.PostParameter);
                _mainWindow?.ShowWindow(LoginDataManager.Instance.LatestLogin, notificationInfo.Url);
            }

            // Moves on to the next queued item. When none is left, Tag is cleared so that a later
            // push starts the display again.
            if(!ShowBalloonTip())
            {
                notifyIcon.Tag = null;
            }
        }

        void BalloonTipClosed(object sender, EventArgs e)
        {
            Console.WriteLine("BalloonTipClosed remain {0}", _queue.Count);
            if (!ShowBalloonTip())
            {
                notifyIcon.Tag = null;
            }
        }

        private void OnOpenClick(object sender, System.EventArgs e)
        {
            _mainWindow?.ShowWindow(LoginDataManager.Instance.LatestLogin, null);
        }

        private void OnExitClick(object sender, System.EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Example: pushing three items while idle shows the first at once, and the other two
        /// appear one each time a balloon is closed or clicked.
        /// </summary>
        public void PushNotificationList(List<NotificationInfo> list)
        {
            list.ForEach(item =>
            {
                _queue.Enqueue(item);
            });

            // A non-null Tag means a balloon is already showing. Its close or click handler will
            // then pick up the newly queued items.
            if (notifyIcon.Tag == null)
            {
                ShowBalloonTip();
            }
        }

        private bool ShowBalloonTip()
        {
            NotificationInfo info;
            // If TryDequeue still fails, for instance because another thread emptied the queue,
            // false is returned and the caller clears Tag.
            if (!_queue.IsEmpty)
            {
                if (_queue.TryDequeue(out info))
                {
                    notifyIcon.Tag = info;

                    notifyIcon.ShowBalloonTip(BALLOON_INTERVAL_MSEC, "BRARETEC Manager Plus", info.Message, ToolTipIcon.Info);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// components owns notifyIcon and the context menu, so disposing it disposes them as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form デザイナーによって生成されたコード
        private System.ComponentModel.IContainer components = null;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Open;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Exit;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconWrapper));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Open = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            //
            // notifyIcon
            //
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = Properties.Resources.Application_Name;
            this.notifyIcon.Visible = true;
            //
            // contextMenuStrip1
            //
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Open,
            this.toolStripMenuItem_Exit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(99, 48);
            //
            // toolStripMenuItem_Open
            //
            this.toolStripMenuItem_Open.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Bold);
            this.toolStripMenuItem_Open.Name = "toolStripMenuItem_Open";
            this.toolStripMenuItem_Open.Size = new System.Drawing.Size(98, 22);
            this.toolStripMenuItem_Open.Text = Properties.Resources.Menu_Open;
            //
            // toolStripMenuItem_Exit
            //
            this.toolStripMenuItem_Exit.Name = "toolStripMenuItem_Exit";
            this.toolStripMenuItem_Exit.Size = new System.Drawing.Size(98, 22);
            this.toolStripMenuItem_Exit.Text = Properties.Resources.Menu_Exit;
            this.contextMenuStrip1.ResumeLayout(false);
        }


        #endregion

    }
}
