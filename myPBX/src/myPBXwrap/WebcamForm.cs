/*
 * Hosts a webcam preview window that another component drives through the IWebcamPreview
 * interface. The form hands out the native handle of webcamPanel for the video, lists cameras in a
 * drop-down, and reports camera choices, settings clicks, close requests and monitor changes back
 * through the IWebcamPreviewUser given to SetUser. Interface calls that touch controls are moved
 * onto the UI thread with Invoke, which is why the constructor forces the window handle to exist.
 * Rescale keeps the panel at the aspect ratio of VideoSize, never smaller than VideoSize, and
 * resizes the form around it. Window position and size are copied into Configuration as the window
 * moves or resizes, and Show restores them from there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace myPBXwrap
{
	/// <summary>
	/// Carries a single activity flag, fixed at construction because the setter is private.
	/// </summary>
	public class UserActivityChangedEventArgs : System.EventArgs
	{
		public UserActivityChangedEventArgs(bool IsActive)
		{
			this.IsActive = IsActive;
		}

        public bool IsActive { get; private set; }
    }

    public class WebcamForm : Form, pelvovo.RemoteMedia.IWebcamPreview
    {
        /// <summary>
        /// Receiver of every callback from this form. While it is null, selection changes, settings
        /// clicks and monitor checks are not reported, and a user close is not cancelled.
        /// </summary>
        private pelvovo.RemoteMedia.IWebcamPreviewUser user;

        /// <summary>
        /// Shared settings object: Show reads its VideoLoc and VideoSize values and SavePosition
        /// writes them.
        /// </summary>
        private Configuration config;
        private pelvovo.RemoteMedia.Webcam[] webcams;
        /// <summary>
        /// Id of the camera currently chosen; WebcamSelected compares against it so the user is
        /// told only about real changes.
        /// </summary>
        private string selectedWebcamId;
        /// <summary>
        /// Ids in the same order as webcams and the selector items, passed whole to WebcamChanged
        /// together with num_webcams.
        /// </summary>
        private string[] WebcamsId;
        private int num_webcams;
        /// <summary>
        /// True while UpdateWebcams refills the selector, so the SelectedIndexChanged events it
        /// raises do not reach the user.
        /// </summary>
        private bool updatingWebcams;
        /// <summary>
        /// Cleared by Show while it restores the stored geometry, so the LocationChanged and
        /// SizeChanged events raised by that restore are not written back before both location and
        /// size are applied.
        /// </summary>
        private bool saveWindowPosition;
        /// <summary>
        /// Native size of the video. Rescale uses it for the aspect ratio and as the minimum panel
        /// size, and does nothing while it is empty.
        /// </summary>
        private Size VideoSize;
        /// <summary>
        /// Client size captured at ResizeBegin so ResizeEnd can tell which dimension the drag
        /// changed most.
        /// </summary>
        private Size lastClientSize;

        public WebcamForm(System.Windows.Forms.Form owner, Configuration config)
        {
            user = null;
            this.config = config;
            this.webcams = null;
            this.selectedWebcamId = null;
            this.WebcamsId = null;
            this.num_webcams = 0;
            this.updatingWebcams = false;
            this.saveWindowPosition = true;
            this.VideoSize = Size.Empty;
            this.lastClientSize = Size.Empty;
            InitializeComponent();
            // Gives VideoSize a value of 320x240 before anything can call Rescale.
            SetSize(320, 240);

            ((pelvovo.RemoteMedia.IWebcamPreview)this).LoadLanguage();

            // force form creation
            this.Visible = true;
            // Showing the form creates its handle. Waiting for it here means Invoke, Handle and
            // webcamPanel.Handle work for callers on other threads before the form is ever shown;
            // the form is hidden again straight after.
            while (!IsHandleCreated)
            {
                System.Threading.Thread.Sleep(10);
            }
            this.Visible = false;
        }

        void pelvovo.RemoteMedia.IWebcamPreview.Close()
        {
            // Clearing user first means WebcamForm_FormClosing, which cancels user closes only
            // while user is set, lets this close go through instead of turning it back into a
            // WebcamPreviewClose request.
            user = null;
            this.Invoke((MethodInvoker)delegate()
            {
                this.Close();
            });
        }

        void pelvovo.RemoteMedia.IWebcamPreview.SetUser(pelvovo.RemoteMedia.IWebcamPreviewUser user)
        {
            this.user = user;
        }

        void pelvovo.RemoteMedia.IWebcamPreview.setTopMost(bool top)
        {
            this.Invoke((MethodInvoker)delegate()
            {
                // Running on the UI thread
                if (top == true)
                {
                    this.TopMost = true;
                }
                else
                {
                    this.TopMost = false;
                }
            });
        }

        void pelvovo.RemoteMedia.IWebcamPreview.GetMainHandle(out IntPtr handle)
        {
            handle = this.Handle;
        }

        /// <summary>
        /// Hands out the handle of webcamPanel, the area that Rescale sizes and positions below the
        /// controls bar; GetMainHandle returns the form's own handle instead.
        /// </summary>
        void pelvovo.RemoteMedia.IWebcamPreview.GetHandle(out IntPtr handle)
        {
            handle = webcamPanel.Handle;
        }

        void pelvovo.RemoteMedia.IWebcamPreview.Show()
        {
            this.Invoke((MethodInvoker)delegate()
            {
                // Saving is switched off while stored geometry is applied, so the move and resize
                // events raised on the way do not overwrite config.
                saveWindowPosition = false;
                webcamPanel.BackColor = Color.DarkGray;
                this.Visible = true;
                // Stored geometry is used only when both sizes are positive. The height gets 30
                // added back because SavePosition stores the window height minus 30; for example,
                // a stored 240 gives a window 270 pixels high.
                if (config.VideoSizeX > 0 && config.VideoSizeY > 0)
                {
                    Location = new System.Drawing.Point(config.VideoLocX, config.VideoLocY);
                    this.Size = new System.Drawing.Size(config.VideoSizeX, config.VideoSizeY + 30);
                }
                // Pulls the restored window back onto a screen if it lies off all of them, then
                // rescales the video.
                MakeVisible();
                saveWindowPosition = true;
                return;
            });
        }

        void pelvovo.RemoteMedia.IWebcamPreview.Hide()
        {
            this.Invoke((MethodInvoker)delegate()
            {
                this.Visible = false;
                webcamPanel.BackColor = Color.DarkGray;
                return;
            });
        }

        void pelvovo.RemoteMedia.IWebcamPreview.SetSize(uint width, uint height)
        {
            this.Invoke((MethodInvoker)delegate()
            {
                // Running on the UI thread
                SetSize(width, height);
            });
        }

        void pelvovo.RemoteMedia.IWebcamPreview.UpdateWebcams(pelvovo.RemoteMedia.Webcam[] webcams, string selectedId)
        {
            this.Invoke((MethodInvoker)delegate()
            {
                // Running on the UI thread
                UpdateWebcams(webcams, selectedId);
            });
        }

        void pelvovo.RemoteMedia.IWebcamPreview.LoadLanguage()
        {
            Text = lang.Resources.webCamPreview;
            return;
        }

        /// <summary>
        /// Linear search by Id. Returns -1 when webcams is null or nothing matches, and
        /// UpdateWebcams turns that into index 0.
        /// </summary>
        private int GetSelectedWebcamIndex(string selectedId)
        {
            if (webcams != null)
            {
                for (int i = 0; i < webcams.Length; i++)
                {
                    if (webcams[i].Id == selectedId)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public void UpdateWebcams(pelvovo.RemoteMedia.Webcam[] webcams, string selectedId)
        {
            // Set first because Items.Clear and the SelectedIndex assignment below raise
            // SelectedIndexChanged, and WebcamSelected must not report those events to the user.
            updatingWebcams = true;
            this.webcams = webcams;
            webcamSelector.Items.Clear();
            selectedWebcamId = null;
            num_webcams = 0;
            WebcamsId = null;

            // reponse if no webcams
            if (webcams != null && webcams.Length > 0)
            {
                string name;

                foreach (pelvovo.RemoteMedia.Webcam webcam in webcams)
                {
                    // Blank or missing names show as Unknown, so there is one selector item per
                    // camera and item indexes match webcams.
                    name = (String.IsNullOrWhiteSpace(webcam.FriendlyName) ? "Unknown" : webcam.FriendlyName);
                    webcamSelector.Items.Add(name);
                }

                int index = GetSelectedWebcamIndex(selectedId);
                if (index == -1)
                {
                    index = 0;
                }
                // This assignment runs WebcamSelected, which records the chosen Id without
                // notifying anyone; the loop below then sets selectedWebcamId again from
                // selectedId.
                webcamSelector.SelectedIndex = index;

                // Example: ids A and B with selectedId C give selector index 0, WebcamsId {A, B}
                // and selectedWebcamId A, the first camera.
                WebcamsId = new string[webcams.Length];
                index = 0;
                bool selectedFound = false;
                foreach (pelvovo.RemoteMedia.Webcam webcam in webcams)
                {
                    if (webcam.Id == selectedId)
                    {
                        selectedWebcamId = webcam.Id;
                        selectedFound = true;
                    }
                    WebcamsId[index] = webcam.Id;
                    index++;
                }
                num_webcams = webcams.Length;
                if (!selectedFound)
                {
                    selectedWebcamId = WebcamsId[0];
                }

                // The settings button is usable only when at least one camera is listed.
                configButton.Enabled = true;
            }
            else
            {
                configButton.Enabled = false;
            }

            updatingWebcams = false;
        }

        /// <summary>
        /// Runs on every selector change. It updates selectedWebcamId whenever the index is in
        /// range and the Id differs from the current one, but reports to user only when no refill
        /// is running and user is set.
        /// </summary>
        public void WebcamSelected()
        {
            int index = webcamSelector.SelectedIndex;
            if (webcams != null && index >= 0 && index < webcams.Length && selectedWebcamId != webcams[index].Id)
            {
                selectedWebcamId = webcams[index].Id;
                if (!updatingWebcams && user != null)
                {
                    user.WebcamChanged(selectedWebcamId, WebcamsId, num_webcams);
                }
            }
        }
        public void SetSize(uint width, uint height)
        {
            // Converts the uint sizes to int, then rebuilds the layout for the new aspect ratio.
            // The current video height is kept, or the new native height if that is larger.
            VideoSize = new Size((int)width, (int)height);
            Rescale(ScaleMode.PRESERVE_HEIGHT);
        }
        private void SavePosition()
        {
            // Writes geometry only outside Show's restore, only while the window is visible and
            // only in normal state, so maximized or minimized bounds never reach config.
            if (saveWindowPosition == true && Visible == true && WindowState == System.Windows.Forms.FormWindowState.Normal)
            {
                if (ClientSize.Width > 0 && ClientSize.Height > 0)
                {
                    config.VideoLocX = Location.X;
                    config.VideoLocY = Location.Y;

                    config.VideoSizeX = Size.Width;
                    // The stored height is 30 less than the window height, and Show adds it back;
                    // for example, a 270-pixel window is saved as 240.
                    config.VideoSizeY = Size.Height - 30;
                }
            }
        }

        public void MakeVisible()
        {
            // Make sure the window is at least 80x80
            if (this.Width < 80)
            {
                this.Width = 80;
            }
            if (this.Height < 80)
            {
                this.Height = 80;
            }

            bool visible = false;
            // check if the window is visible on any monitor
            foreach (Screen screen in Screen.AllScreens)
            {
                // A screen counts only if the window overlaps its working area shrunk by 20 pixels
                // on each side, so a window that reaches only the outer edge of a screen is
                // treated as off-screen.
                if (Rectangle.Inflate(screen.WorkingArea, -20, -20).IntersectsWith(this.Bounds))
                {
                    visible = true;
                    break;
                }
            }

            if (visible == false)
            {
                // window is not visible on any monitor, position it intelligently

                // find the monitor containing the call window (null = main monitor)
                Screen screen = Screen.FromControl(this);
                if (screen == null)
                {
                    screen = Screen.PrimaryScreen;
                }
                if (screen != null)
                {
                    // If the working area is smaller than 120x120, the window stays where it is.
                    // Otherwise the window is shrunk to at most 40 pixels less than the working
                    // area and centred; for example, a 400x300 window on a 1920x1040 area at 0,0
                    // lands at 760,370.
                    if (screen.WorkingArea.Width >= 120 && screen.WorkingArea.Height >= 120)
                    {
                        // adust the window size to fit on the screen
                        if (this.Width > screen.WorkingArea.Width - 40)
                        {
                            this.Width = screen.WorkingArea.Width - 40;
                        }
                        if (this.Height > screen.WorkingArea.Height - 40)
                        {
                            this.Height = screen.WorkingArea.Height - 40;
                        }

                        // position it in the center of the screen
                        int x = (screen.WorkingArea.Width - this.Width) / 2;
                        int y = (screen.WorkingArea.Height - this.Height) / 2;
                        Location = new Point(screen.WorkingArea.X + x, screen.WorkingArea.Y + y);
                    }
                }
            }
            // Recomputes the client size from VideoSize and the current height after any move or
            // shrink.
            Rescale(ScaleMode.PRESERVE_HEIGHT);
        }

        private void Rescale(ScaleMode mode)
        {
            if (VideoSize.IsEmpty == false)
            {
                int w = 0;
                int h = 0;

                // left is the horizontal margin on both sides of the video. extra_h is every
                // height except the video: the margin above the controls, the controls bar, the
                // gap below it and a bottom margin, each gap taken as the controls' top offset.
                // With the designer layout (controls at 10,10 and 21 high), left is 10 and extra_h
                // is 51.
                int left = controls.Location.X;
                int extra_h = controls.Location.Y * 3 + controls.Size.Height;

                if (mode == ScaleMode.PRESERVE_WIDTH)
                {
                    // PRESERVE_WIDTH takes the video width from the client width, derives the
                    // height from the aspect ratio and resizes the client to fit.
                    w = Math.Max(VideoSize.Width, ClientSize.Width - left*2);
                    h = w * VideoSize.Height / VideoSize.Width;
                    controls.Width = w;
                    ClientSize = new Size(w + left*2, h + extra_h);
                }
                else if (mode == ScaleMode.PRESERVE_HEIGHT)
                {
                    // Example with VideoSize 320x240 and a client area 323 high: h = max(240, 272)
                    // = 272, w = 272*320/240 = 362 after integer division, and the client becomes
                    // 382x323.
                    h = Math.Max(VideoSize.Height, ClientSize.Height - extra_h);
                    w = h * VideoSize.Width / VideoSize.Height;
                    controls.Width = w;
                    ClientSize = new Size(w + left * 2, h + extra_h);
                }
                else if (mode == ScaleMode.PRESERVE_NONE)
                {
                    // PRESERVE_NONE, chosen for a maximized window, leaves ClientSize unchanged.
                    // It fits the width first and switches to height-based sizing when the derived
                    // height is more than the client height.
                    w = Math.Max(VideoSize.Width, ClientSize.Width - left*2);
                    h = w * VideoSize.Height / VideoSize.Width;

                    if (h > ClientSize.Height)
                    {
                        h = Math.Max(VideoSize.Height, ClientSize.Height);
                        w = h * VideoSize.Width / VideoSize.Height;
                    }
                    controls.Width = w;
                }

                if (VideoSize.IsEmpty == false && w > 0 && h > 0)
                {
                    float ratio = ((float)w) / VideoSize.Width;
                    float inv_ratio = ((float)VideoSize.Width) / w;

                    // The panel first gets the unscaled VideoSize and a location divided by the
                    // ratio; Scale then multiplies both size and location by w / VideoSize.Width.
                    // This puts the panel at about (left, 2*top + controls height) with a size of
                    // about w x h; in the example above the ratio is 362/320 = 1.13125.
                    webcamPanel.Size = VideoSize;
                    webcamPanel.Location = new Point((int)Math.Round(controls.Location.X * inv_ratio), (int)Math.Round((controls.Location.Y * 2 + controls.Size.Height) * inv_ratio));
                    webcamPanel.Scale(new SizeF(ratio, ratio));

                    // Makes the controls bar as high as the shorter of the button and the
                    // selector; equal heights leave it unchanged.
                    if (configButton.Size.Height < webcamSelector.Size.Height)
                    {
                        controls.Height = configButton.Size.Height;
                    }
                    else if (configButton.Size.Height > webcamSelector.Size.Height)
                    {
                        controls.Height = webcamSelector.Size.Height;
                    }
                }
            }
        }

        private void webcamSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            WebcamSelected();
        }

        private void WebcamForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close by the user while user is set is cancelled and passed to WebcamPreviewClose,
            // so the user object decides what happens. Other close reasons, or no user, close
            // normally.
            if (e.CloseReason == CloseReason.UserClosing && user != null)
            {
                e.Cancel = true;
                user.WebcamPreviewClose();
            }
        }

        private void configButton_Click(object sender, EventArgs e)
        {
            if (user != null)
            {
                user.WebcamPreviewConfig();
            }
        }

        private void WebcamForm_LocationOrSizeChanged(object sender, EventArgs e)
        {
            // Runs on every move and resize, including those made by Rescale, MakeVisible and
            // Show.
            CheckMonitor();
            SavePosition();
        }

        private void WebcamForm_ResizeBegin(object sender, EventArgs e)
        {
            lastClientSize = ClientSize;
        }

        private void WebcamForm_ResizeEnd(object sender, EventArgs e)
        {
            // Only a changed client size triggers a rescale. In normal state the dimension that
            // changed most is preserved: for example, 382x323 dragged to 500x330 changes the width
            // by 118 and the height by 7, so PRESERVE_WIDTH is used, and a tie picks
            // PRESERVE_HEIGHT. A maximized window uses PRESERVE_NONE and any other state uses
            // PRESERVE_WIDTH.
            if (ClientSize != lastClientSize)
            {
                // if the window is resized, adjust the size of the video
                ScaleMode mode = ScaleMode.PRESERVE_WIDTH;

                // if window's state is normal, check direction of resize
                if (WindowState == FormWindowState.Normal)
                {
                    mode = (Math.Abs(lastClientSize.Width - ClientSize.Width) > Math.Abs(lastClientSize.Height - ClientSize.Height)) ? ScaleMode.PRESERVE_WIDTH : ScaleMode.PRESERVE_HEIGHT;
                }
                else
                {
                    if (WindowState == FormWindowState.Maximized)
                    {
                        mode = ScaleMode.PRESERVE_NONE;
                    }
                }

                Rescale(mode);
            }
        }

        private void WebcamForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                CheckMonitor();
            }
        }

        private void CheckMonitor()
        {
            // Reports the device name of the screen holding the largest part of the form on every
            // call; deciding whether the monitor changed is left to user.
            if (this.user != null)
            {
                Screen screen;

                screen = Screen.FromControl(this);
                if (screen != null && screen.DeviceName != null)
                {
                    user.CheckMonitorChanged(screen.DeviceName);
                }
            }
        }
         
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebcamForm));
            this.webcamPanel = new System.Windows.Forms.Panel();
            this.webcamSelector = new System.Windows.Forms.ComboBox();
            this.configButton = new System.Windows.Forms.Button();
            this.controls = new System.Windows.Forms.Panel();
            this.controls.SuspendLayout();
            this.SuspendLayout();
            // 
            // webcamPanel
            // 
            this.webcamPanel.Location = new System.Drawing.Point(10, 40);
            this.webcamPanel.Name = "webcamPanel";
            this.webcamPanel.Size = new System.Drawing.Size(320, 240);
            this.webcamPanel.TabIndex = 0;
            // 
            // webcamSelector
            // 
            this.webcamSelector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webcamSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.webcamSelector.Location = new System.Drawing.Point(0, 0);
            this.webcamSelector.Name = "webcamSelector";
            this.webcamSelector.Size = new System.Drawing.Size(260, 21);
            this.webcamSelector.TabIndex = 1;
            this.webcamSelector.SelectedIndexChanged += new System.EventHandler(this.webcamSelector_SelectedIndexChanged);
            // 
            // configButton
            // 
            this.configButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.configButton.Location = new System.Drawing.Point(260, 0);
            this.configButton.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.configButton.Name = "configButton";
            this.configButton.Size = new System.Drawing.Size(60, 21);
            this.configButton.TabIndex = 2;
            this.configButton.Text = "Settings";
            this.configButton.UseVisualStyleBackColor = true;
            this.configButton.BackColor = System.Windows.Forms.Control.DefaultBackColor;
            this.configButton.Click += new System.EventHandler(this.configButton_Click);
            // 
            // controls
            // 
            this.controls.BackColor = System.Drawing.Color.Transparent;
            this.controls.Controls.Add(this.webcamSelector);
            this.controls.Controls.Add(this.configButton);
            this.controls.Location = new System.Drawing.Point(10, 10);
            this.controls.Name = "controls";
            this.controls.Size = new System.Drawing.Size(320, 21);
            this.controls.TabIndex = 3;
            // 
            // WebcamForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImage = global::myPBXwrap.Properties.ResourcesIcons.mypbx10_background;
            this.ClientSize = new System.Drawing.Size(429, 323);
            this.Controls.Add(this.controls);
            this.Controls.Add(this.webcamPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebcamForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Webcam preview";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WebcamForm_FormClosing);
            this.ResizeBegin += new System.EventHandler(this.WebcamForm_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.WebcamForm_ResizeEnd);
            this.LocationChanged += new EventHandler(WebcamForm_LocationOrSizeChanged);
            this.SizeChanged += new EventHandler(WebcamForm_LocationOrSizeChanged);
            this.VisibleChanged += new System.EventHandler(this.WebcamForm_VisibleChanged);
            this.controls.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel webcamPanel;
        private System.Windows.Forms.ComboBox webcamSelector;
        private System.Windows.Forms.Button configButton;
        /// <summary>
        /// Panel that holds webcamSelector, which fills it, and configButton, docked on the right;
        /// its offset and height set the margins used in Rescale.
        /// </summary>
        private System.Windows.Forms.Panel controls;
    }
}
