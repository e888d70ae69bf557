using System;
using System.Drawing;
using System.Windows.Forms;

namespace myPBXwrap
{
    /// <summary>
    /// Video call window driven through IVideoDisplay. The video library draws the remote pictures
    /// into up to four video panels and the local picture into the preview panel; their handles
    /// exist from the start. Calls come from the library's threads, so those that touch controls
    /// marshal to the UI thread with Invoke.
    /// </summary>
    public class VideoForm : Form, pelvovo.RemoteMedia.IVideoDisplay
    {
        private pelvovo.RemoteMedia.IVideoDisplayUser user;
        private Panel[] videoPanels;
        private bool[] activePanels = new bool[4];
        /// <summary>
        /// Native size of each panel's video and of the local video; the panels keep their
        /// aspect ratio inside the window.
        /// </summary>
        private Size[] videoSizes = { new Size(320, 240), new Size(320, 240), new Size(320, 240), new Size(320, 240) };
        private Size previewSize = new Size(320, 240);

        public VideoForm()
        {
            user = null;
            InitializeComponent();

            ((pelvovo.RemoteMedia.IVideoDisplay)this).LoadLanguage();

            // force form creation, with the handles of all panels
            this.Visible = true;
            while (!IsHandleCreated)
            {
                System.Threading.Thread.Sleep(10);
            }
            this.Visible = false;
            foreach (Panel p in videoPanels)
            {
                p.Visible = false;
            }
            ArrangePanels();
        }

        /// <summary>
        /// Clears user first so that FormClosing lets the close go through.
        /// </summary>
        void pelvovo.RemoteMedia.IVideoDisplay.Close()
        {
            this.Invoke((MethodInvoker)delegate()
            {
                user = null;
                this.Close();
            });
        }

        void pelvovo.RemoteMedia.IVideoDisplay.SetUser(pelvovo.RemoteMedia.IVideoDisplayUser user)
        {
            this.user = user;
        }

        void pelvovo.RemoteMedia.IVideoDisplay.Unminimize()
        {
            this.Invoke((MethodInvoker)delegate()
            {
                this.Visible = true;
                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                }
                Activate();
            });
        }

        void pelvovo.RemoteMedia.IVideoDisplay.Minimize()
        {
            this.Invoke((MethodInvoker)delegate()
            {
                WindowState = FormWindowState.Minimized;
            });
        }

        void pelvovo.RemoteMedia.IVideoDisplay.GetMainHandle(out IntPtr handle)
        {
            handle = this.Handle;
        }

        void pelvovo.RemoteMedia.IVideoDisplay.GetHandles(out IntPtr previewHandle, out IntPtr videoHandle0, out IntPtr videoHandle1, out IntPtr videoHandle2, out IntPtr videoHandle3)
        {
            previewHandle = previewPanel.Handle;
            videoHandle0 = videoPanel0.Handle;
            videoHandle1 = videoPanel1.Handle;
            videoHandle2 = videoPanel2.Handle;
            videoHandle3 = videoPanel3.Handle;
        }

        /// <summary>
        /// A panel gets a remote picture; the window is shown with the first one.
        /// </summary>
        void pelvovo.RemoteMedia.IVideoDisplay.ActivatePanel(IntPtr panel)
        {
            this.Invoke((MethodInvoker)delegate()
            {
                SetPanelActive(PanelIndex(panel), true);
                this.Visible = true;
            });
        }

        /// <summary>
        /// The window is hidden with the last panel.
        /// </summary>
        void pelvovo.RemoteMedia.IVideoDisplay.DeactivatePanel(IntPtr panel)
        {
            this.Invoke((MethodInvoker)delegate()
            {
                SetPanelActive(PanelIndex(panel), false);
                if (Array.IndexOf(activePanels, true) == -1)
                {
                    this.Visible = false;
                }
            });
        }

        void pelvovo.RemoteMedia.IVideoDisplay.DeactivateAllPanels()
        {
            this.Invoke((MethodInvoker)delegate()
            {
                for (int i = 0; i < videoPanels.Length; i++)
                {
                    SetPanelActive(i, false);
                }
                this.Visible = false;
            });
        }

        void pelvovo.RemoteMedia.IVideoDisplay.SetPanelSize(IntPtr panel, uint width, uint height)
        {
            this.Invoke((MethodInvoker)delegate()
            {
                int i = PanelIndex(panel);
                if (i != -1)
                {
                    videoSizes[i] = new Size((int)width, (int)height);
                    ArrangePanels();
                }
            });
        }

        void pelvovo.RemoteMedia.IVideoDisplay.SetPreviewSize(uint width, uint height)
        {
            this.Invoke((MethodInvoker)delegate()
            {
                previewSize = new Size((int)width, (int)height);
                ArrangePanels();
            });
        }

        void pelvovo.RemoteMedia.IVideoDisplay.LoadLanguage()
        {
            Text = lang.Resources.videoCall;
        }

        void pelvovo.RemoteMedia.IVideoDisplay.setTopMost(bool top)
        {
            this.Invoke((MethodInvoker)delegate()
            {
                this.TopMost = top;
            });
        }

        private int PanelIndex(IntPtr panel)
        {
            for (int i = 0; i < videoPanels.Length; i++)
            {
                if (videoPanels[i].Handle == panel)
                {
                    return i;
                }
            }
            return -1;
        }

        private void SetPanelActive(int i, bool active)
        {
            if (i != -1)
            {
                activePanels[i] = active;
                videoPanels[i].Visible = active;
                ArrangePanels();
            }
        }

        /// <summary>
        /// The active panels share the window: one fills it, two stand side by side, three or four
        /// fill a 2x2 grid. The preview takes the bottom right quarter's corner.
        /// </summary>
        private void ArrangePanels()
        {
            int count = 0;
            foreach (bool active in activePanels)
            {
                if (active)
                {
                    count++;
                }
            }
            int columns = count > 1 ? 2 : 1;
            int rows = count > 2 ? 2 : 1;
            int cellWidth = ClientSize.Width / columns;
            int cellHeight = ClientSize.Height / rows;
            int n = 0;
            for (int i = 0; i < videoPanels.Length; i++)
            {
                if (activePanels[i])
                {
                    videoPanels[i].Bounds = Fit(videoSizes[i], new Rectangle((n % columns) * cellWidth, (n / columns) * cellHeight, cellWidth, cellHeight));
                    n++;
                }
            }
            previewPanel.Bounds = Fit(previewSize, new Rectangle(ClientSize.Width * 3 / 4, ClientSize.Height * 3 / 4, ClientSize.Width / 4, ClientSize.Height / 4));
            previewPanel.BringToFront();
        }

        /// <summary>
        /// The largest rectangle of the video's aspect ratio, centred in the area.
        /// </summary>
        private static Rectangle Fit(Size video, Rectangle area)
        {
            if (video.Width <= 0 || video.Height <= 0)
            {
                return area;
            }
            int w = Math.Min(area.Width, area.Height * video.Width / video.Height);
            int h = w * video.Height / video.Width;
            return new Rectangle(area.X + (area.Width - w) / 2, area.Y + (area.Height - h) / 2, w, h);
        }

        private void VideoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close only hides the window while a call can still use it; the tray menu
            // brings it back.
            if (e.CloseReason == CloseReason.UserClosing && user != null)
            {
                e.Cancel = true;
                this.Visible = false;
            }
        }

        private void VideoForm_LocationOrSizeChanged(object sender, EventArgs e)
        {
            CheckMonitor();
            ArrangePanels();
        }

        private void VideoForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                CheckMonitor();
            }
        }

        /// <summary>
        /// Reports the device name of the monitor showing the window.
        /// </summary>
        private void CheckMonitor()
        {
            if (this.user != null)
            {
                Screen screen = Screen.FromControl(this);
                if (screen != null && screen.DeviceName != null)
                {
                    user.CheckMonitorChanged(screen.DeviceName);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebcamForm));
            this.previewPanel = new System.Windows.Forms.Panel();
            this.videoPanel0 = new System.Windows.Forms.Panel();
            this.videoPanel1 = new System.Windows.Forms.Panel();
            this.videoPanel2 = new System.Windows.Forms.Panel();
            this.videoPanel3 = new System.Windows.Forms.Panel();
            this.videoPanels = new System.Windows.Forms.Panel[] { this.videoPanel0, this.videoPanel1, this.videoPanel2, this.videoPanel3 };
            this.SuspendLayout();
            this.previewPanel.BackColor = System.Drawing.Color.DarkGray;
            this.previewPanel.Name = "previewPanel";
            this.videoPanel0.Name = "videoPanel0";
            this.videoPanel1.Name = "videoPanel1";
            this.videoPanel2.Name = "videoPanel2";
            this.videoPanel3.Name = "videoPanel3";
            // 
            // VideoForm
            // 
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.Controls.Add(this.previewPanel);
            this.Controls.Add(this.videoPanel0);
            this.Controls.Add(this.videoPanel1);
            this.Controls.Add(this.videoPanel2);
            this.Controls.Add(this.videoPanel3);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "VideoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Video call";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VideoForm_FormClosing);
            this.LocationChanged += new EventHandler(VideoForm_LocationOrSizeChanged);
            this.SizeChanged += new EventHandler(VideoForm_LocationOrSizeChanged);
            this.VisibleChanged += new System.EventHandler(this.VideoForm_VisibleChanged);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel previewPanel;
        private System.Windows.Forms.Panel videoPanel0;
        private System.Windows.Forms.Panel videoPanel1;
        private System.Windows.Forms.Panel videoPanel2;
        private System.Windows.Forms.Panel videoPanel3;
    }
}
