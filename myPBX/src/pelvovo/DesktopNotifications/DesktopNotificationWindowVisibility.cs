/*
 * A borderless, topmost pop-up shows a title, a text and a stack of choice rows, and reports
 * either the chosen name or a cancel back to its DesktopNotification. The constructor adds rows in
 * order through AddChoice, and each row is placed under the last one and makes the form taller.
 * Updated then copies the title and text and, when the notification auto-hides, restarts a timer
 * whose tick cancels the notification. ShowAt scales the offsets to the screen DPI and puts the
 * form in a corner, stacked by slot. Closing the form stops the timer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace pelvovo.DesktopNotifications {
    /// <summary>
    /// Pop-up that offers the visibility choices with their descriptions below the title and text.
    /// A choice answers with its name (online, presence, note, otf, dialog or ids).
    /// </summary>
    public class DesktopNotificationWindowVisibility : Form, IDesktopNotificationWindow {
        /// <summary>
        /// Padding from the working-area edge, the gap between stacked slots and the slot height
        /// are all in 96-DPI pixels, and ShowAt scales them to the real DPI.
        /// </summary>
        private const int NotificationPadding = 20;
        private const int NotificationMargin = 5;
        private const int NotificationSlotHeight = 80;
        /// <summary>
        /// Milliseconds, because it is assigned straight to Timer.Interval.
        /// </summary>
        private const int AutoHideTimeout = 5000;
        /// <summary>
        /// Slots numbered above this are placed but hidden: slot 6 sets Visible to false.
        /// </summary>
        private const int MaxSlot = 5;
        /// <summary>
        /// Vertical step for one choice row, which is the 24-pixel control height plus 4 pixels of
        /// spacing.
        /// </summary>
        private const int ChoiceHeight = 28;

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

        public DesktopNotificationWindowVisibility(DesktopNotification notification) {
            InitializeComponent();

            Notification = notification;
            updating = false;

            // Note and otf are offered only from the second and third level on.
            AddChoice("online", notification.TextOnline, notification.TextOnlineDescription);
            AddChoice("presence", notification.TextPresence, notification.TextPresenceDescription);
            if (notification.CanSetVisibility2) {
                AddChoice("note", notification.TextNote, notification.TextNoteDescription);
            }
            if (notification.CanSetVisibility3) {
                AddChoice("otf", notification.TextOtf, notification.TextOtfDescription);
            }
            AddChoice("dialog", notification.TextDialog, notification.TextDialogDescription);
            AddChoice("ids", notification.TextIds, notification.TextIdsDescription);

            // Runs after the rows exist, so the first fill of title and text and the first
            // auto-hide countdown start from the finished form.
            Updated();
        }
        /// <summary>
        /// The pop-up appears without taking focus from the window the user is working in.
        /// </summary>
        protected override bool ShowWithoutActivation {
            get {
                return true;
            }
        }
        /// <summary>
        /// Adds the topmost extended style when the window is created, so the pop-up stays above
        /// ordinary windows.
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                CreateParams parameters = base.CreateParams;
                parameters.ExStyle |= 0x08 /* WS_EX_TOPMOST */;
                return parameters;
            }
        }

        /// <summary>
        /// Adds a button with the description beside it below the rows already there, and grows the
        /// form by one row.
        /// </summary>
        private void AddChoice(string name, string choiceText, string description) {
            // Each row starts 8 pixels above the current bottom, because the resize below leaves 8
            // pixels under every row. With the initial 80-pixel client height, the first row goes
            // at 72 and the form grows to 72 + 28 + 8 = 108, so the second row goes at 100.
            int top = ClientSize.Height - 8;

            Button button = new Button();
            button.Cursor = Cursors.Hand;
            button.FlatStyle = FlatStyle.Flat;
            button.Location = new Point(43, top);
            button.Name = name + "Button";
            button.Size = new Size(110, 24);
            // The Tag carries the name that choiceButton_Click reports, independent of the text
            // shown on the button.
            button.Tag = name;
            button.Text = choiceText;
            button.Click += choiceButton_Click;

            Label label = new Label();
            label.Location = new Point(159, top);
            label.Name = name + "Description";
            label.Size = new Size(179, 24);
            label.Text = description;
            label.TextAlign = ContentAlignment.MiddleLeft;

            Controls.Add(button);
            Controls.Add(label);
            ClientSize = new Size(ClientSize.Width, top + ChoiceHeight + 8);
        }

        private void Updated() {
            updating = true;

            title.Text = Notification.Title;
            text.Text = Notification.Text;

            // The timer is created once and reused. Disabling it before setting Interval and
            // enabling it again restarts the countdown, so each Updated call gives a full five
            // seconds again.
            if (Notification.AutoHide) {
                if (Timer == null) {
                    Timer = new System.Windows.Forms.Timer();
                    Timer.Tick += Timer_Tick;
                }
                Timer.Enabled = false;
                Timer.Interval = AutoHideTimeout;
                Timer.Enabled = true;
            }

            updating = false;
        }
        /// <summary>
        /// The tick acts only once: the timer is stopped and dropped before the cancel, and a later
        /// Updated with AutoHide creates a new one.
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
            // Reading Handle makes sure the window handle exists before the DPI is measured.
            using (Graphics graphics = Graphics.FromHwnd(Handle)) {
                // Example: at 144 DPI the ratio is 1.5, so padding becomes 30, margin becomes 8
                // (7.5 rounded up) and slot height becomes 120.
                dpiRatio = graphics.DpiY / 96;
            }

            int padding = (int)Math.Ceiling(NotificationPadding * dpiRatio);
            int margin = (int)Math.Ceiling(NotificationMargin * dpiRatio);
            int slotHeight = (int)Math.Ceiling(NotificationSlotHeight * dpiRatio);

            Visible = slot <= MaxSlot;
            switch (position) {
                case DektopNotificationPosition.TopLeft: {
                    // Top corners stack downward and bottom corners stack upward from the
                    // working-area bottom. At 96 DPI, slot 2 at the top gets y = 20 + 2 * (5 + 80)
                    // = 190. Right corners also subtract the form width, and all positions use the
                    // primary screen only.
                    Location = new Point(padding, padding + slot * (margin + slotHeight));
                    break;
                }
                case DektopNotificationPosition.BottomLeft: {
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
        /// Stops the auto-hide timer, so a closed pop-up cannot still cancel its notification when
        /// the timer fires.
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
        private void choiceButton_Click(object sender, EventArgs e) {
            // The sender is always one of the choice buttons, and its Tag holds the choice name.
            Notification.CallbackVisibility((string)((Control)sender).Tag);
        }

        /// <summary>
        /// Explicit interface members that only forward to the private methods.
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

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesktopNotificationWindowVisibility));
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
            title.Text = "[Title]";

            text.Font = new Font("Microsoft Sans Serif", 10F);
            text.Location = new Point(43, 32);
            text.Name = "text";
            text.Size = new Size(295, 37);
            text.TabIndex = 1;
            text.Text = "[Text]";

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
            BackColor = Color.FromArgb(34, 46, 50);
            ClientSize = new Size(350, 80);
            Controls.Add(closeButton);
            Controls.Add(text);
            Controls.Add(title);
            ForeColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            Name = "DesktopNotificationWindowVisibility";
            Opacity = 0.95D;
            ShowInTaskbar = false;
            Text = "DesktopNotificationWindowVisibility";
            FormClosing += DesktopNotificationWindow_FormClosing;
            ((System.ComponentModel.ISupportInitialize)closeButton).EndInit();
            ResumeLayout(false);
        }
    }
}
