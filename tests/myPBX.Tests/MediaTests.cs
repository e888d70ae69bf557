/*
 * Tests drive the webcam preview and video windows through their IWebcamPreview and IVideoDisplay
 * interfaces, and check how RemoteMediaSession takes repeated and changed configurations. A single
 * Recorder serves as window user, codec and trace, keeping each callback and trace line as a
 * string that tests search by substring. Interface calls are made outside Ui.Run, and window state
 * is read inside it. One test reads back the registry values that the application writes when it
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using myPBXwrap;
using pelvovo.Common;
using pelvovo.RemoteMedia;
using Xunit;

namespace myPBX.Tests
{
    /// <summary>
    /// The media windows driven through their interfaces from another thread, as the codecs drive
    /// them from the native libraries' threads, and the media session's configuration rules.
    /// </summary>
    public class MediaTests
    {
        /// <summary>
        /// Plays the codec's part as the windows' user and the session's codec, and records what
        /// reaches it and the trace.
        /// </summary>
        class Recorder : IWebcamPreviewUser, IVideoDisplayUser, IRemoteMediaCodec, ITrace
        {
            /// <summary>
            /// Access goes through the lock in the three members below, because callbacks and
            /// traces may come from threads other than the test's.
            /// </summary>
            readonly List<string> calls = new List<string>();

            void Add(string call) { lock (calls) calls.Add(call); }
            /// <summary>
            /// Substring match, so "monitor " matches a monitor callback with any id.
            /// </summary>
            public bool Has(string call) { lock (calls) return calls.Any(c => c.Contains(call)); }
            public void Clear() { lock (calls) calls.Clear(); }

            public void CheckMonitorChanged(string id) { Add("monitor " + id); }
            public void WebcamPreviewClose() { Add("preview close"); }
            public void WebcamPreviewConfig() { }
            public void WebcamChanged(string id, string[] ids, int num_webcams) { Add("webcam " + id + " " + string.Join(",", ids) + " " + num_webcams); }

            /// <summary>
            /// The codec does nothing: channel creation yields codec -1, and every operation
            /// returns false.
            /// </summary>
            public bool RemoteMediaChannel(string displayname, string stunServer, string turnServer, string turnUsername, string turnPassword, out int codec, ref object result) { codec = -1; return false; }
            public bool RemoteMediaDelete(int codec) { return false; }
            public bool RemoteMediaConnect(int codec, ref object channels, bool iceControlling) { return false; }
            public bool RemoteMediaDisconnect(int codec, bool reconnect, bool iceReuse) { return false; }
            public void DeleteChannels() { Add("delete channels"); }
            public void SetClosing() { }
            public void Close() { }
            public bool Initialized { get { return true; } }
            /// <summary>
            /// Only the setter exists; each assignment is recorded as "local address " plus the
            /// value.
            /// </summary>
            public string LocalAddress { set { Add("local address " + value); } }
            public string[] LocalAddresses { set { } }

            public void Trace(string text) { Add(text); }
            public void Trace(string format, params object[] args) { Add(string.Format(format, args)); }
        }

        [Fact]
        public void WebcamPreviewOffersTheCamerasAndReportsTheUsersChoice()
        {
            var user = new Recorder();
            WebcamForm form = Ui.Run(() => new WebcamForm(null, new Configuration()));
            IWebcamPreview preview = form;
            preview.SetUser(user);
            ComboBox selector = Ui.Run(() => (ComboBox)form.Controls.Find("webcamSelector", true)[0]);

            // The camera whose name is a single space is listed as "Unknown". "cam-b" is passed as
            // the current camera, so it is preselected.
            preview.UpdateWebcams(new[] { new Webcam("cam-a", "Cam A"), new Webcam("cam-b", " ") }, "cam-b");
            Assert.Equal(new object[] { "Cam A", "Unknown" }, Ui.Run(() => selector.Items.Cast<object>().ToArray()));
            Assert.Equal(1, Ui.Run(() => selector.SelectedIndex));
            // Filling the list and preselecting are not reported as the user's choice.
            Assert.False(user.Has("webcam"));

            Ui.Run(() => selector.SelectedIndex = 0);
            // The recorded form is "webcam <chosen id> <all ids joined by commas> <camera count>".
            Assert.True(user.Has("webcam cam-a cam-a,cam-b 2"));

            // While it has a user, closing the window asks the user instead.
            preview.Show();
            // Closing the window while it has a user only asks that user; the form is disposed
            // only through preview.Close.
            Ui.Run(() => form.Close());
            Assert.True(user.Has("preview close"));
            Assert.False(Ui.Run(() => form.IsDisposed));
            Ui.Run(() => preview.Close());
            Assert.True(Ui.Run(() => form.IsDisposed));
        }

        [Fact]
        public void WebcamPreviewPlaceAloneIsWrittenAtClose()
        {
            Settings.Reset();
            // Settings are reset so that the key holds only what the application writes when it
            // closes.
            var app = Ui.Run(() => new myPBXWrapperApplication());
            ((IWebcamPreview)app.webcamForm).Show();
            Ui.Run(() => app.webcamForm.Bounds = new Rectangle(30, 40, 200, 180));
            Ui.Run(() => app.Close());
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Settings.Key))
                Assert.Equal(new[] { "VideoLocX", "VideoLocY", "VideoSizeX", "VideoSizeY" }, key.GetValueNames().OrderBy(n => n));
            var read = new Configuration();
            // Position and width come back as set, but the height comes back as 150 rather than
            // the 180 given to the bounds.
            Assert.Equal(new[] { 30, 40, 200, 150 }, new[] { read.VideoLocX, read.VideoLocY, read.VideoSizeX, read.VideoSizeY });
        }

        [Fact]
        public void VideoWindowShowsAndSizesTheActivePanels()
        {
            var user = new Recorder();
            VideoForm form = Ui.Run(() => new VideoForm());
            IVideoDisplay display = form;
            display.SetUser(user);
            IntPtr[] handles = Ui.Run(() =>
            {
                IntPtr preview, video0, video1, video2, video3;
                display.GetHandles(out preview, out video0, out video1, out video2, out video3);
                return new[] { preview, video0, video1, video2, video3 };
            });
            // Preview and four video panels each get a distinct non-zero handle.
            Assert.Equal(5, handles.Where(h => h != IntPtr.Zero).Distinct().Count());
            Control panel0 = Ui.Run(() => form.Controls.Find("videoPanel0", true)[0]);
            Control panel1 = Ui.Run(() => form.Controls.Find("videoPanel1", true)[0]);

            Assert.False(Ui.Run(() => form.Visible));
            // handles[1] is the first video handle and maps to videoPanel0, and handles[2] to
            // videoPanel1. Activating a panel also reports the form's monitor to the user.
            display.ActivatePanel(handles[1]);
            display.SetPanelSize(handles[1], 320, 180);
            Assert.True(Ui.Run(() => form.Visible && panel0.Visible && !panel1.Visible));
            Assert.True(user.Has("monitor " + Ui.Run(() => Screen.FromControl(form).DeviceName)));
            // One active panel fills the client width with a 16:9 height; e.g. a width of 640
            // gives 640 × 9 / 16 = 360.
            Assert.True(Ui.WaitFor(() => panel0.Size == new Size(form.ClientSize.Width, form.ClientSize.Width * 9 / 16)));

            display.ActivatePanel(handles[2]);
            // Two active panels split the width and sit side by side, the second to the right of
            // the first.
            Assert.True(Ui.WaitFor(() => panel0.Width == form.ClientSize.Width / 2));
            Assert.True(Ui.Run(() => panel1.Visible && panel1.Left >= panel0.Right));

            // Deactivating one panel hides it; deactivating the last one hides the form.
            display.DeactivatePanel(handles[1]);
            Assert.True(Ui.Run(() => form.Visible && !panel0.Visible));
            display.DeactivatePanel(handles[2]);
            Assert.False(Ui.Run(() => form.Visible));

            display.ActivatePanel(handles[1]);
            user.Clear();
            // Moving the form reports the monitor again, which Clear makes visible.
            Ui.Run(() => form.Location = new Point(form.Left + 10, form.Top + 10));
            Assert.True(user.Has("monitor "));

            // While it has a user, closing the window only hides it; the tray entry brings it back.
            Ui.Run(() => form.Close());
            // Closing while a user is set hides the form without disposing it.
            Assert.False(Ui.Run(() => form.IsDisposed || form.Visible));
            display.Unminimize();
            Assert.True(Ui.Run(() => form.Visible));
            // Only an explicit Close through the interface disposes the form.
            display.Close();
            Assert.True(Ui.Run(() => form.IsDisposed));
        }

        [Fact]
        public void MediaSessionAppliesANewConfigurationAndKeepsAnUnchangedOne()
        {
            var codec = new Recorder();
            // The Recorder serves as both the codec and the trace of the session.
            var session = new RemoteMediaSession("video", codec, codec);
            IRemoteMediaSession s = session;
            const string url = "ws://pbx/PBX0/DEVICES/websocket";

            // Without a device (no remote video) the configuration is invalid: it is taken, no
            // connection is made, and the connect token is handed back.
            s.SetConfiguration(url, null, "user", "pw", null);
            RemoteMediaSessionConfig first = session.CurrentConfig;
            Assert.Equal("user", first.User);
            s.SetConfiguration(url, null, "user", "pw", null);
            // An equal configuration keeps the same config object and traces "complete
            // (unchanged)".
            Assert.Same(first, session.CurrentConfig);
            Assert.True(codec.Has("complete (unchanged)"));
            // A changed user replaces the current configuration. With no device there is still no
            // target configuration and no connect attempt.
            s.SetConfiguration(url, null, "other", "pw", null);
            Assert.Equal("other", session.CurrentConfig.User);
            Assert.Null(session.TargetConfig);
            Assert.False(codec.Has("Connect url="));

            // A valid one starts the connect worker; the session being closed, it stops before
            // the devices websocket (absent here).
            s.Close();
            // With a device id the configuration is valid, so the connect trace shows url, user
            // and device. Because of the Close above, the worker must end with "ConnectFailed
            // (aborted)" and never trace "Connect to PBX".
            s.SetConfiguration(url, null, "other", "pw", "dev1");
            Assert.Equal("dev1", session.CurrentConfig.DeviceId);
            Assert.True(codec.Has("Connect url=" + url + " user=other device=dev1"));
            Assert.True(Ui.WaitFor(() => codec.Has("ConnectFailed (aborted)")));
            Assert.False(codec.Has("Connect to PBX"));
        }
    }
}
