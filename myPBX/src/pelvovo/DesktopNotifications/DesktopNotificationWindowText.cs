/*
 * Shows one notification as a borderless, always-on-top form that appears without taking focus.
 * The constructor builds the controls and then calls Updated. Updated copies the title and text
 * from the notification and, when AutoHide is set, restarts a 5000 ms timer whose tick cancels the
 * notification. ShowAt scales the layout constants by the screen DPI and places the form in a
 * numbered slot stacked from one corner of the primary screen's working area. Clicking the form,
 * title or text sends the notification's general callback, the close button cancels it, and
 * closing the form stops the timer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace pelvovo.DesktopNotifications {
    public class DesktopNotificationWindowText : Form, IDesktopNotificationWindow {
        private const int NotificationPadding = 20;
        private const int NotificationMargin = 5;
        /// <summary>
        /// This is the fixed stacking step between slots, independent of the form's actual height.
        /// </summary>
        private const int NotificationSlotHeight = 80;
        private const int AutoHideTimeout = 5000;
        /// <summary>
        /// Slots 0 through 5 are shown and any higher slot hides the form, so at most six are
        /// visible.
        /// </summary>
        private const int MaxSlot = 5;

        private System.ComponentModel.IContainer components;
        private Label title;
        private Label text;
        private PictureBox closeButton;

        private DesktopNotification Notification {
            get;
            set;
        }
        private System.Windows.Forms.Timer Timer {
            get;
            set;
        }
        private bool updating {
            get;
            set;
        }

        public DesktopNotificationWindowText(DesktopNotification notification) {
            InitializeComponent();

            Notification = notification;
            updating = false;

            Updated();
        }
        /// <summary>
        /// Lets the form appear without stealing focus from the active application.
        /// </summary>
        protected override bool ShowWithoutActivation {
            get {
                return true;
            }
        }
        protected override CreateParams CreateParams {
            get {
                CreateParams parameters = base.CreateParams;
                parameters.ExStyle |= 0x08 /* WS_EX_TOPMOST */;
                return parameters;
            }
        }

        private void Updated() {
            updating = true;

            title.Text = Notification.Title;
            text.Text = Notification.Text;

            if (Notification.AutoHide) {
                // The timer and its Tick handler are created once, so repeated updates don't
                // attach duplicate handlers.
                if (Timer == null) {
                    Timer = new System.Windows.Forms.Timer();
                    Timer.Tick += Timer_Tick;
                }
                // Disabling before re-enabling restarts the countdown, so each update grants a
                // full 5000 ms again.
                Timer.Enabled = false;
                Timer.Interval = AutoHideTimeout;
                Timer.Enabled = true;
            }

            updating = false;
        }
        /// <summary>
        /// The timer is stopped and released before Cancel, so it fires at most once.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) {
            if (Timer != null) {
                Timer.Enabled = false;
                Timer = null;
            }

            Notification.Cancel();
        }
        public void ShowAt(DektopNotificationPosition position, int slot) {
            float dpiRatio = 1;
            using (Graphics graphics = Graphics.FromHwnd(Handle)) {
                // The ratio is relative to 96 DPI. At 144 DPI it is 1.5.
                dpiRatio = graphics.DpiY / 96;
            }

            // Rounding up at 1.5 gives padding 30, margin ceil(7.5) = 8 and slot height 120. Slot
            // 2 at TopLeft then sits at y = 30 + 2 × (8 + 120) = 286.
            int padding = (int)Math.Ceiling(NotificationPadding * dpiRatio);
            int margin = (int)Math.Ceiling(NotificationMargin * dpiRatio);
            int slotHeight = (int)Math.Ceiling(NotificationSlotHeight * dpiRatio);

            Visible = slot <= MaxSlot;
            switch (position) {
                case DektopNotificationPosition.TopLeft: {
                    Location = new Point(padding, padding + slot * (margin + slotHeight));
                    break;
                }
                case DektopNotificationPosition.BottomLeft: {
                    // Bottom corners subtract the form's own Height first, so slot 0 rests on the
                    // working area's bottom edge and higher slots stack upward.
                    Location = new Point(padding, Screen.PrimaryScreen.WorkingArea.Bottom - padding - Height - slot * (margin + slotHeight));
                    break;
                }
                case DektopNotificationPosition.TopRight: {
                    Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - padding - Width, padding + slot * (margin + slotHeight));
                    break;
                }
                case DektopNotificationPosition.BottomRight: {
                    Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - padding - Width, Screen.PrimaryScreen.WorkingArea.Bottom - padding - Height - slot * (margin + slotHeight));
                    break;
                }
            }
        }

        /// <summary>
        /// Stops a pending auto-hide tick from reaching the notification after the form is closed.
        /// </summary>
        private void DesktopNotificationWindow_FormClosing(object sender, FormClosingEventArgs e) {
            if (Timer != null) {
                Timer.Enabled = false;
                Timer = null;
            }
        }
        private void closeButton_Click(object sender, EventArgs e) {
            Notification.Cancel();
        }
        private void DesktopNotificationWindow_Click(object sender, EventArgs e) {
            Notification.Callback();
        }

        /// <summary>
        /// The explicit interface members forward to the private or inherited methods. This is how
        /// DesktopNotification drives the window.
        /// </summary>
        void IDesktopNotificationWindow.Updated() {
            Updated();
        }
        void IDesktopNotificationWindow.ShowAt(DektopNotificationPosition position, int slot) {
            ShowAt(position, slot);
        }
        void IDesktopNotificationWindow.Close() {
            Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the labels and close button at fixed pixel positions. The form, title and text
        /// all route clicks to the same callback handler, and only the close button cancels.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesktopNotificationWindowText));
            title = new Label();
            text = new Label();
            closeButton = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)closeButton).BeginInit();
            SuspendLayout();

            title.BackColor = Color.Transparent;
            title.Font = new Font("Microsoft Sans Serif", 10F);
            title.ForeColor = Color.FromArgb(240, 176, 6);
            title.Location = new Point(43, 12);
            title.Name = "title";
            title.Size = new Size(269, 19);
            title.TabIndex = 0;
            title.Text = "[Title] Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt ut labore et dolore magna aliquyam erat, sed diam voluptua.";
            title.Click += DesktopNotificationWindow_Click;

            text.Font = new Font("Microsoft Sans Serif", 10F);
            text.Location = new Point(43, 32);
            text.Name = "text";
            text.Size = new Size(295, 37);
            text.TabIndex = 1;
            text.Text = "[Text] Lorem ipsum dolor sit amet Lorem ipsum dolor sit amet Lorem ipsum dolor sit amet Lorem ipsum dolor sit amet";
            text.Click += DesktopNotificationWindow_Click;

            closeButton.Cursor = Cursors.Hand;
            closeButton.Image = (Image)resources.GetObject("closeButton.Image");
            closeButton.Location = new Point(318, 12);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(20, 20);
            closeButton.SizeMode = PictureBoxSizeMode.StretchImage;
            closeButton.TabIndex = 4;
            closeButton.TabStop = false;
            closeButton.Click += closeButton_Click;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            BackColor = Color.FromArgb(34, 46, 50);
            ClientSize = new Size(350, 80);
            Controls.Add(closeButton);
            Controls.Add(text);
            Controls.Add(title);
            ForeColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            Name = "DesktopNotificationWindowText";
            Opacity = 0.95D;
            ShowInTaskbar = false;
            Text = "DesktopNotificationWindowText";
            FormClosing += DesktopNotificationWindow_FormClosing;
            Click += DesktopNotificationWindow_Click;
            ((System.ComponentModel.ISupportInitialize)closeButton).EndInit();
            ResumeLayout(false);
        }
    }
}
