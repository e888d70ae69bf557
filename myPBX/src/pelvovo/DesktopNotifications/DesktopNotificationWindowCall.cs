/*
 * Shows one DesktopNotification as a borderless, topmost pop-up that does not take focus. The
 * constructor builds the controls and then calls Updated, which copies the notification's title,
 * text and button states into them and, when AutoHide is set, starts the timer. The form appears
 * only once ShowAt sets Visible, stacked by slot in a screen corner. Clicks, the close button and
 * the timer all report back to the notification, which passes them to the manager by Id.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace pelvovo.DesktopNotifications {
    /// <summary>
    /// Pop-up for calls with a title, up to two text lines, and accept and reject buttons. Each
    /// button shows only when its callback message exists.
    /// </summary>
    public class DesktopNotificationWindowCall : Form, IDesktopNotificationWindow {
        /// <summary>
        /// Sizes in 96 DPI pixels: the gap to the screen edge, the gap between stacked windows, and
        /// the height each slot reserves. AutoHideTimeout is in milliseconds.
        /// </summary>
        private const int NotificationPadding = 20;
        private const int NotificationMargin = 5;
        private const int NotificationSlotHeight = 80;
        private const int AutoHideTimeout = 5000;
        /// <summary>
        /// Slots count from 0, so slots 0 to 5 are visible, which is up to six windows at once.
        /// </summary>
        private const int MaxSlot = 5;

        private System.ComponentModel.IContainer components;
        private Label title;
        private Label text;
        private PictureBox closeButton;
        private PictureBox acceptButton;
        private PictureBox rejectButton;
        private Label text2;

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

        /// <summary>
        /// InitializeComponent must run first, because Updated writes into the labels and buttons
        /// it creates and replaces their placeholder text.
        /// </summary>
        public DesktopNotificationWindowCall(DesktopNotification notification) {
            InitializeComponent();

            Notification = notification;
            updating = false;

            Updated();
        }
        /// <summary>
        /// Showing without activation leaves keyboard focus in the application the user is working
        /// in.
        /// </summary>
        protected override bool ShowWithoutActivation {
            get {
                return true;
            }
        }
        protected override CreateParams CreateParams {
            get {
                CreateParams parameters = base.CreateParams;
                // Keeps the pop-up above ordinary windows.
                parameters.ExStyle |= 0x08 /* WS_EX_TOPMOST */;
                return parameters;
            }
        }

        public void Updated() {
            updating = true;

            // Only the first two lines of Text are shown and any further lines are dropped. Split
            // always yields at least one element, and a "\r\n" break leaves '\r' at the end of the
            // first line.
            string[] lines = Notification.Text.Split('\n');
            int count = lines.Length;
            title.Text = Notification.Title;
            text.Text = count > 0 ? lines[0] : "";
            text2.Text = count > 1 ? lines[1] : "";
            // A button is hidden when the notification has no callback message for it.
            acceptButton.Visible = Notification.CanAccept;
            rejectButton.Visible = Notification.CanReject;

            if (Notification.AutoHide) {
                // The timer and its Tick handler are created only on the first auto-hide update.
                // Later updates reuse them, so the handler is never attached twice.
                if (Timer == null) {
                    Timer = new System.Windows.Forms.Timer();
                    Timer.Tick += Timer_Tick;
                }
                // Disabling before re-enabling restarts the countdown, so every update gives the
                // window a fresh 5 seconds.
                Timer.Enabled = false;
                Timer.Interval = AutoHideTimeout;
                Timer.Enabled = true;
            }

            updating = false;
        }
        /// <summary>
        /// The timer is stopped and dropped first, so it fires only once before the notification is
        /// removed.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) {
            if (Timer != null) {
                Timer.Enabled = false;
                Timer = null;
            }

            // Cancel asks the manager to remove the notification by Id, rather than closing this
            // form directly.
            Notification.Cancel();
        }
        public void ShowAt(DektopNotificationPosition position, int slot) {
            // Sizes scale from a 96 DPI baseline and round up. At 144 DPI this gives padding 30,
            // margin 8 (7.5 rounded up) and slot height 120.
            float dpiRatio = 1;
            using (Graphics graphics = Graphics.FromHwnd(Handle)) {
                // DpiY is a float, so the division keeps fractions, for example 120 / 96 = 1.25.
                dpiRatio = graphics.DpiY / 96;
            }

            int padding = (int)Math.Ceiling(NotificationPadding * dpiRatio);
            int margin = (int)Math.Ceiling(NotificationMargin * dpiRatio);
            int slotHeight = (int)Math.Ceiling(NotificationSlotHeight * dpiRatio);

            // Slots above MaxSlot are still positioned but hidden.
            Visible = slot <= MaxSlot;
            switch (position) {
                case DektopNotificationPosition.TopLeft: {
                    // Each slot steps by margin plus slot height, so at 96 DPI slot 2 starts at 20
                    // + 2 * 85 = 190. The bottom corners stack upward from the primary screen's
                    // working area.
                    Location = new Point(padding, padding + slot * (margin + slotHeight));
                    break;
                }
                case DektopNotificationPosition.BottomLeft: {
                    // Subtracting Height keeps slot 0's bottom edge padding pixels above the
                    // working area. At 96 DPI, with a working-area bottom of 1040 and a height of
                    // 80, slot 1's top is 1040 - 20 - 80 - 85 = 855.
                    Location = new Point(padding, Screen.PrimaryScreen.WorkingArea.Bottom - padding - Height - slot * (margin + slotHeight));
                    break;
                }
                case DektopNotificationPosition.TopRight: {
                    // Subtracting Width lines the form's right edge up padding pixels inside the
                    // working area's right edge.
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
        /// Stopping the timer keeps a pending tick from cancelling the notification after the
        /// window closes.
        /// </summary>
        private void DesktopNotificationWindow_FormClosing(object sender, FormClosingEventArgs e) {
            if (Timer != null) {
                Timer.Enabled = false;
                Timer = null;
            }
        }
        /// <summary>
        /// Closing goes through the same removal path as the auto-hide timer.
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e) {
            Notification.Cancel();
        }
        /// <summary>
        /// This handler is attached to the form, the title and the first text line, so clicking any
        /// of them sends the notification's plain callback message.
        /// </summary>
        private void DesktopNotificationWindow_Click(object sender, EventArgs e) {
            Notification.Callback();
        }
        private void acceptButton_Click(object sender, EventArgs e) {
            Notification.CallbackAccept();
        }
        private void rejectButton_Click(object sender, EventArgs e) {
            Notification.CallbackReject();
        }

        /// <summary>
        /// These explicit interface members let DesktopNotification drive the window through
        /// IDesktopNotificationWindow. Close goes to Form.Close, which raises FormClosing and stops
        /// the timer.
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
        /// Builds the fixed layout: a 350 by 80 client area, matching NotificationSlotHeight, with
        /// button images loaded from the form's resources. The label texts here are placeholders
        /// until Updated overwrites them.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesktopNotificationWindowCall));
            title = new Label();
            text = new Label();
            closeButton = new PictureBox();
            acceptButton = new PictureBox();
            rejectButton = new PictureBox();
            text2 = new Label();
            ((System.ComponentModel.ISupportInitialize)closeButton).BeginInit();
            ((System.ComponentModel.ISupportInitialize)acceptButton).BeginInit();
            ((System.ComponentModel.ISupportInitialize)rejectButton).BeginInit();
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
            text.Size = new Size(269, 37);
            text.TabIndex = 1;
            text.Text = "[Text] Lorem ipsum dolor sit amet";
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

            acceptButton.Cursor = Cursors.Hand;
            acceptButton.Image = (Image)resources.GetObject("acceptButton.Image");
            acceptButton.Location = new Point(17, 40);
            acceptButton.Name = "acceptButton";
            acceptButton.Size = new Size(20, 20);
            acceptButton.SizeMode = PictureBoxSizeMode.StretchImage;
            acceptButton.TabIndex = 5;
            acceptButton.TabStop = false;
            acceptButton.Click += acceptButton_Click;

            rejectButton.Cursor = Cursors.Hand;
            rejectButton.Image = (Image)resources.GetObject("rejectButton.Image");
            rejectButton.Location = new Point(318, 40);
            rejectButton.Name = "rejectButton";
            rejectButton.Size = new Size(20, 20);
            rejectButton.SizeMode = PictureBoxSizeMode.StretchImage;
            rejectButton.TabIndex = 6;
            rejectButton.TabStop = false;
            rejectButton.Click += rejectButton_Click;

            text2.Font = new Font("Microsoft Sans Serif", 10F);
            text2.Location = new Point(43, 49);
            text2.Name = "text2";
            text2.Size = new Size(267, 20);
            text2.TabIndex = 17;
            text2.Text = "[Text] Lorem ipsum dolor sit amet";

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(34, 46, 50);
            ClientSize = new Size(350, 80);
            Controls.Add(text2);
            Controls.Add(rejectButton);
            Controls.Add(acceptButton);
            Controls.Add(closeButton);
            Controls.Add(text);
            Controls.Add(title);
            ForeColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            Name = "DesktopNotificationWindowCall";
            Opacity = 0.95D;
            ShowInTaskbar = false;
            Text = "DesktopNotificationWindowCall";
            FormClosing += DesktopNotificationWindow_FormClosing;
            Click += DesktopNotificationWindow_Click;
            ((System.ComponentModel.ISupportInitialize)closeButton).EndInit();
            ((System.ComponentModel.ISupportInitialize)acceptButton).EndInit();
            ((System.ComponentModel.ISupportInitialize)rejectButton).EndInit();
            ResumeLayout(false);
        }
    }
}
