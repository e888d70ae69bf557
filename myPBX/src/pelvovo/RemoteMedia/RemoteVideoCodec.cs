/*
 * Connects a managed phone client to a video library (VideoDll) for remote media channels, remote
 * video panels and a local webcam preview. The constructor hands window handles and callback
 * delegates to VideoDll.Init, and the Initialized flag it returns gates almost every later call.
 * Channel calls follow the order create, connect, disconnect, delete, and they take Lock.
 * Callbacks from the library and network-change events come back through private methods that
 * resize or activate panels, refresh the webcam list or ask the user object to restart.
 * ConnectedCodecs is shared state: while any channel is connected, the webcam preview is stopped
 * and cannot be started again.
 */
using System;

namespace pelvovo.RemoteMedia
{
    class RemoteVideoCodec : IRemoteMediaCodec, IVideo, IVideoDisplayUser, IWebcamPreviewUser
    {
        /// <summary>
        /// Receives the webcam selection state (selectedWebcamId, selectedWebcamInd, WebcamsId,
        /// numWebcams) and restart requests; the webcam methods below write into it directly.
        /// </summary>
        private IVideoUser User { get; set; }
        private myPBXwrap.ITranslation Translator { get; set; }
        private IVideoDisplay VideoWindow { get; set; }
        private IWebcamPreview WebcamWindow { get; set; }
        private pelvovo.Common.ITrace Trace { get; set; }
        /// <summary>
        /// These callback delegates are held in fields so they stay reachable for as long as this
        /// instance lives after being handed to VideoDll.Init, which may call them at any later
        /// time.
        /// </summary>
        private VideoDll.TraceDelegate TraceDelegate;
        private VideoDll.SizeChangedDelegate VideoSizeChangedDelegate;
        private VideoDll.SizeChangedDelegate PreviewSizeChangedDelegate;
        private VideoDll.ActivatePanelDelegate ActivatePanelDelegate;
        private VideoDll.DeactivatePanelDelegate DeactivatePanelDelegate;
        private VideoDll.WebcamInfoChangedDelegate WebcamInfoChangedDelegate;
        private VideoDll.NatMappingChangedDelegate NatMappingChangedDelegate;
        /// <summary>
        /// One handle per remote video panel, four in all, filled by VideoWindow.GetHandles in the
        /// constructor and passed to Init in the same order.
        /// </summary>
        private IntPtr[] VideoHandles = new IntPtr[] { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
        private IntPtr PreviewHandle = IntPtr.Zero;
        private IntPtr WebcamHandle = IntPtr.Zero;
        private bool Initialized { get; set; }
        private bool TestMode { get; set; }
        private bool WebcamShown { get; set; }
        /// <summary>
        /// Set by SetClosing; it only suppresses ActivatePanel, while DeactivatePanel still runs.
        /// </summary>
        private bool closing = false;
        /// <summary>
        /// Last monitor id the library accepted; null until the first accepted change, so the first
        /// non-null id always goes through to VideoDll.
        /// </summary>
        private string CurrentMonitorId { get; set; }
        private const ushort DEFAULT_H264_PAYLOAD_TYPE = 102;
        private const ushort DEFAULT_VP8_PAYLOAD_TYPE = 107;
        /// <summary>
        /// Ids of channels whose connect succeeded. Being a set, a channel connected twice counts
        /// once. A non-empty set blocks the webcam preview.
        /// </summary>
        private System.Collections.Generic.HashSet<uint> ConnectedCodecs = new System.Collections.Generic.HashSet<uint>();
        private int ConnectedCodecCount { get { return ConnectedCodecs.Count; } }
        private bool IsAnyCodecConnected { get { return ConnectedCodecCount > 0; } }
        private string LocalAddress { get; set; }
        private string[] LocalAddresses { get; set; }
        private const ushort RTP_PORT_MIN = 50000;
        private const ushort RTP_PORT_MAX = 50100;
        /// <summary>
        /// Taken only by the IRemoteMediaCodec channel methods. The webcam, monitor and callback
        /// paths read and change the same state without it.
        /// </summary>
        private object Lock { get; set; }
        private System.Net.NetworkInformation.NetworkAddressChangedEventHandler NetworkAddressChangedHandler { get; set; }

        public RemoteVideoCodec(IVideoUser user, IVideoDisplay videoWindow, IWebcamPreview webcamWindow, pelvovo.Common.ITrace trace, myPBXwrap.ITranslation translator, byte[] certificate, byte[] key)
        {
            this.User = user;
            this.Translator = translator;
            this.VideoWindow = videoWindow;
            this.WebcamWindow = webcamWindow;
            this.Trace = trace;
            Initialized = false;
            TestMode = false;
            // The handles must be fetched before Init, because Init receives them by value.
            VideoWindow.GetHandles(out PreviewHandle, out VideoHandles[0], out VideoHandles[1], out VideoHandles[2], out VideoHandles[3]);
            WebcamWindow.GetHandle(out WebcamHandle);
            WebcamShown = false;
            ConnectedCodecs.Clear();
            CurrentMonitorId = null;
            Lock = new object();
            TraceDelegate = new VideoDll.TraceDelegate(VideoTrace);
            VideoSizeChangedDelegate = new VideoDll.SizeChangedDelegate(VideoSizeChanged);
            PreviewSizeChangedDelegate = new VideoDll.SizeChangedDelegate(PreviewSizeChanged);
            ActivatePanelDelegate = new VideoDll.ActivatePanelDelegate(ActivatePanel);
            DeactivatePanelDelegate = new VideoDll.DeactivatePanelDelegate(DeactivatePanel);
            WebcamInfoChangedDelegate = new VideoDll.WebcamInfoChangedDelegate(WebcamInfoChanged);
            NatMappingChangedDelegate = new VideoDll.NatMappingChangedDelegate(NatMappingChanged);
            Trace.Trace("RemoteVideoCodec: Initialize video library");
            // Certificate and key lengths are sent as 0 when the arrays are null. If Init fails,
            // Initialized stays false, no network handler is registered, and later calls only
            // trace a wrong-state message.
            Initialized = VideoDll.Init(PreviewHandle, VideoHandles[0], VideoHandles[1], VideoHandles[2], VideoHandles[3],
                TraceDelegate, VideoSizeChangedDelegate, PreviewSizeChangedDelegate, ActivatePanelDelegate, DeactivatePanelDelegate, WebcamInfoChangedDelegate, NatMappingChangedDelegate,
                certificate, certificate == null ? 0 : certificate.Length, key, key == null ? 0 : key.Length);
            if (Initialized)
            {
                // The handler is kept in a property so Close can remove the same instance from the
                // static NetworkChange event.
                NetworkAddressChangedHandler = new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(NetworkAddressChanged);
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += NetworkAddressChangedHandler;
            }
            Trace.Trace("RemoteVideoCodec: Initialize video library - {0}", Initialized ? "OK" : "FAILED");
        }

        /// <summary>
        /// Creates a native channel and returns its id through codec, or -1 on any failure. Three
        /// gates apply in order: the library must be initialized, LocalAddresses must be non-empty,
        /// and VideoDll must succeed. LocalAddress is only written to the trace here.
        /// </summary>
        bool IRemoteMediaCodec.RemoteMediaChannel(string displayname, string stunServer, string turnServer, string turnUsername, string turnPassword, out int codec, ref object result)
        {
            lock (Lock)
            {
                if (Initialized)
                {
                    // The TURN password is masked as "***" in the trace and stays empty only when
                    // no password was given.
                    Trace.Trace("RemoteVideoCodec: RemoteMediaChannel displayname=\"{0}\" stunServer=\"{1}\" turnServer=\"{2}\" turnUsername=\"{3}\" turnPassword=\"{4}\"",
                        displayname, stunServer, turnServer, turnUsername, string.IsNullOrEmpty(turnPassword) ? "" : "***");
                    if (LocalAddresses != null && LocalAddresses.Length > 0)
                    {
                        ushort channel;
                        // The RTP ports come from the range 50000 to 50100. The payload types
                        // offer H.264 as 102 and VP8 as 107. channel receives the native channel id,
                        // which is returned to the caller as codec.
                        if (VideoDll.RemoteMediaChannel(stunServer, turnServer, turnUsername, turnPassword, LocalAddresses, LocalAddresses.Length,
                            RTP_PORT_MIN, RTP_PORT_MAX, DEFAULT_H264_PAYLOAD_TYPE, DEFAULT_VP8_PAYLOAD_TYPE, out channel, ref result))
                        {
                            Trace.Trace("RemoteVideoCodec: RemoteMediaChannel ok {0} {1}", channel, LocalAddress);
                            // The ushort channel id widens to int, so a valid id is never negative
                            // and -1 stays free as the failure marker.
                            codec = channel;
                            return true;
                        }
                        else
                        {
                            Trace.Trace("RemoteVideoCodec: RemoteMediaChannel failed (video codec error)");
                            codec = -1;
                            return false;
                        }
                    }
                    else
                    {
                        Trace.Trace("RemoteVideoCodec: RemoteMediaChannel failed (invalid local address)");
                        codec = -1;
                        return false;
                    }
                }
                else
                {
                    Trace.Trace("RemoteVideoCodec: RemoteMediaChannel failed (wrong state)");
                    codec = -1;
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes one native channel. ConnectedCodecs is not changed here, so a channel still in
        /// the set keeps blocking the preview until DisconnectVideo or DeleteChannels removes it.
        /// </summary>
        bool IRemoteMediaCodec.RemoteMediaDelete(int codec)
        {
            lock (Lock)
            {
                if (Initialized)
                {
                    Trace.Trace("RemoteVideoCodec: RemoteMediaDelete {0}", codec);
                    VideoDll.RemoteMediaDelete((ushort)codec);
                    Trace.Trace("RemoteVideoCodec: RemoteMediaDelete complete");
                    return true;
                }
            }
            Trace.Trace("RemoteVideoCodec: RemoteMediaDelete failed (wrong state)");
            return false;
        }

        /// <summary>
        /// Returns true whether or not the connect worked; the outcome shows only in the trace and
        /// in ConnectedCodecs. Unlike the other channel methods, Initialized is not checked first.
        /// </summary>
        bool IRemoteMediaCodec.RemoteMediaConnect(int codec, ref object channels, bool iceControlling)
        {
            lock (Lock)
            {
                Trace.Trace("RemoteVideoCodec: RemoteMediaConnect {0} {1}", codec, iceControlling ? "ice-controlling" : "ice-controlled");
                if (ConnectVideo((ushort)codec, ref channels, iceControlling))
                {
                    Trace.Trace("RemoteVideoCodec: RemoteMediaConnect {0} connected", codec);
                }
                else
                {
                    Trace.Trace("RemoteVideoCodec: RemoteMediaConnect {0} failed", codec);
                }
                return true;
            }
        }

        /// <summary>
        /// As with connect, the result is always true and the native outcome is only traced. The
        /// int codec is cast to uint here and to ushort inside DisconnectVideo.
        /// </summary>
        bool IRemoteMediaCodec.RemoteMediaDisconnect(int codec, bool reconnect, bool iceReuse)
        {
            lock (Lock)
            {
                if (DisconnectVideo((uint)codec, reconnect, iceReuse))
                {
                    Trace.Trace("RemoteVideoCodec: RemoteMediaDisconnect {0} disconnected", codec);
                }
                else
                {
                    Trace.Trace("RemoteVideoCodec: RemoteMediaDisconnect {0} failed", codec);
                }
                return true;
            }
        }

        void IRemoteMediaCodec.DeleteChannels()
        {
            lock (Lock)
            {
                Trace.Trace("RemoteVideoCodec: DeleteChannels");
                if (Initialized)
                    VideoDll.RemoteMediaDeleteAll();
                // The set is cleared even when the library is not initialized, so after this call
                // the webcam preview may be shown again.
                ConnectedCodecs.Clear();
                Trace.Trace("RemoteVideoCodec: DeleteChannels complete");
            }
        }

        /// <summary>
        /// Tears down in this order: delete all channels, close the library, remove the network
        /// handler, then clear Initialized. A second Close finds Initialized false and only traces.
        /// ConnectedCodecs is left as it is.
        /// </summary>
        void IRemoteMediaCodec.Close()
        {
            lock (Lock)
            {
                Trace.Trace("RemoteVideoCodec: Close");
                if (Initialized)
                {
                    Trace.Trace("RemoteVideoCodec: Close - close open channels");
                    VideoDll.RemoteMediaDeleteAll();
                    Trace.Trace("RemoteVideoCodec: Close - uninitialize video library");
                    VideoDll.Close();
                    Trace.Trace("RemoteVideoCodec: Deregister event handlers");
                    if (NetworkAddressChangedHandler != null)
                    {
                        System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= NetworkAddressChangedHandler;
                        NetworkAddressChangedHandler = null;
                    }
                    Initialized = false;
                }
                Trace.Trace("RemoteVideoCodec: Close complete");
            }
        }

        /// <summary>
        /// Written without taking Lock and read by the ActivatePanel callback.
        /// </summary>
        void IRemoteMediaCodec.SetClosing()
        {
            closing = true;
        }

        bool IRemoteMediaCodec.Initialized
        {
            get
            {
                return Initialized;
            }
        }

        string IRemoteMediaCodec.LocalAddress
        {
            set
            {
                LocalAddress = value;
            }
        }

        string[] IRemoteMediaCodec.LocalAddresses
        {
            set
            {
                LocalAddresses = value;
            }
        }

        /// <summary>
        /// Both monitor-check entry points share MonitorChanged and so share CurrentMonitorId.
        /// </summary>
        void IVideoDisplayUser.CheckMonitorChanged(string id)
        {
            if (Initialized)
                MonitorChanged(id);
        }

        void IWebcamPreviewUser.CheckMonitorChanged(string id)
        {
            if (Initialized)
                MonitorChanged(id);
        }

        /// <summary>
        /// Closing the preview window goes through HideWebcam. While a call is connected, that
        /// clears WebcamShown but leaves the native preview running.
        /// </summary>
        void IWebcamPreviewUser.WebcamPreviewClose()
        {
            if (Initialized)
                HideWebcam();
        }

        void IWebcamPreviewUser.WebcamPreviewConfig()
        {
            Trace.Trace("RemoteVideoCodec: WebcamPreviewConfig");
            if (Initialized)
            {
                VideoDll.WebcamConfiguration();
                Trace.Trace("RemoteVideoCodec: WebcamPreviewConfig complete");
            }
            else
            {
                Trace.Trace("RemoteVideoCodec: WebcamPreviewConfig failed (wrong state)");
            }
        }

        /// <summary>
        /// Takes the webcam list from the caller instead of from VideoDll.WebcamInfo. num_webcams
        /// sets the array length, and ids must hold at least that many entries. For example, id "b"
        /// with ids {"a","b","c"} and num 3 gives selectedWebcamInd 1. With ids null but an id
        /// given, that id becomes a one-entry list.
        /// </summary>
        void IWebcamPreviewUser.WebcamChanged(string id, string[] ids, int num_webcams)
        {
            Trace.Trace("RemoteVideoCodec: WebcamChanged({0})", id);
            User.selectedWebcamId = id;
            if (ids != null)
            {
                User.selectedWebcamInd = 0;
                User.WebcamsId = new string[num_webcams];
                for (int i = 0; i < num_webcams; i++)
                {
                    if (ids[i] == id)
                        User.selectedWebcamInd = i;
                    User.WebcamsId[i] = ids[i];
                }
                User.numWebcams = num_webcams;
            }
            else if (id != null)
            {
                User.WebcamsId = new string[1];
                User.selectedWebcamInd = 0;
                User.WebcamsId[0] = id;
                User.numWebcams = 1;
            }
            else
            {
                Trace.Trace("RemoteVideoCodec: No webcam found");
                User.selectedWebcamId = null;
                // Without any webcam the index becomes -1 here, while UpdateWebcam uses 0 in the
                // same case.
                User.selectedWebcamInd = -1;
                User.WebcamsId = null;
                User.numWebcams = 0;
            }
            // RestartWebcam calls UpdateWebcam, which replaces the list just stored with
            // VideoDll.WebcamInfo and keeps the chosen id only if that list still contains it.
            RestartWebcam();
            Trace.Trace("RemoteVideoCodec: WebcamChanged complete");
        }

        /// <summary>
        /// Called by the library with its own messages, which are prefixed so they can be told
        /// apart from this class's trace lines.
        /// </summary>
        private void VideoTrace(string message)
        {
            Trace.Trace("Video codec: " + message);
        }

        /// <summary>
        /// The panel handle from the library is passed back unchanged, so the window can match it
        /// to one of the four VideoHandles.
        /// </summary>
        private void VideoSizeChanged(ushort width, ushort height, IntPtr panel)
        {
            Trace.Trace("RemoteVideoCodec: VideoSizeChanged {0}x{1}", width, height);
            VideoWindow.SetPanelSize(panel, width, height);
            Trace.Trace("RemoteVideoCodec: VideoSizeChanged complete");
        }

        private void PreviewSizeChanged(ushort width, ushort height, IntPtr panel)
        {
            Trace.Trace("RemoteVideoCodec: PreviewSizeChanged {0}x{1}", width, height);
            VideoWindow.SetPreviewSize(width, height);
            Trace.Trace("RemoteVideoCodec: PreviewSizeChanged complete");
            // In test mode the video window is minimized right after each preview resize.
            if (TestMode)
            {
                VideoWindow.Minimize();
            }
        }

        private void ActivatePanel(IntPtr panel)
        {
            Trace.Trace("RemoteVideoCodec: ActivatePanel");
            if (!closing)
            {
                VideoWindow.ActivatePanel(panel);
            }
            Trace.Trace("RemoteVideoCodec: ActivatePanel complete");
        }

        private void DeactivatePanel(IntPtr panel)
        {
            Trace.Trace("RemoteVideoCodec: DeactivatePanel");
            VideoWindow.DeactivatePanel(panel);
            Trace.Trace("RemoteVideoCodec: DeactivatePanel complete");
        }

        /// <summary>
        /// A NAT mapping change is not handled locally; the user object is asked to restart.
        /// </summary>
        private void NatMappingChanged()
        {
            Trace.Trace("RemoteVideoCodec: NatMappingChanged");
            User.NeedRestart();
        }

        /// <summary>
        /// Refreshes only while the preview is shown. The selected id is saved before UpdateWebcam,
        /// because UpdateWebcam may switch to the first camera when the saved one has gone.
        /// </summary>
        private void WebcamInfoChanged()
        {
            Trace.Trace("RemoteVideoCodec: WebcamInfoChanged");
            if (Initialized && WebcamShown)
            {
                Trace.Trace("RemoteVideoCodec: RefreshWebcamList");
                string currentWebcam = User.selectedWebcamId;
                Webcam[] webcams = UpdateWebcam();
                // check if webcam id is still correct
                if (currentWebcam != User.selectedWebcamId)
                {
                    Trace.Trace("RemoteVideoCodec: RefreshWebcamList - webcam changed");
                    // webcam changed, restart the webcam preview
                    VideoDll.videoPreviewOff();
                    WebcamWindow.UpdateWebcams(webcams, User.selectedWebcamId);
                    // The preview must be off before it is restarted with the new index and list.
                    VideoDll.videoPreviewOn(WebcamHandle, true, User.selectedWebcamInd, User.WebcamsId, User.numWebcams);
                }
                else
                {
                    Trace.Trace("RemoteVideoCodec: RefreshWebcamList - keep webcam");
                    // webcam didn't change only update the list
                    WebcamWindow.UpdateWebcams(webcams, User.selectedWebcamId);
                }
                Trace.Trace("RemoteVideoCodec: RefreshWebcamList complete");
            }
            Trace.Trace("RemoteVideoCodec: WebcamInfoChanged complete");
        }

        /// <summary>
        /// Runs on the NetworkChange event and takes no lock. It looks for LocalAddress among the
        /// unicast addresses of all interfaces. A matching interface that is down triggers
        /// NeedRestart, once per match. No match at all, including a null LocalAddress, also
        /// triggers it. If the interface query throws, the event is ignored.
        /// </summary>
        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            Trace.Trace("RemoteVideoCodec: Network address changed " + LocalAddress);
            string theLocalAddress = LocalAddress;
            bool found = false;
            System.Net.NetworkInformation.NetworkInterface[] nets = null;
            try
            {
                nets = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (System.Net.NetworkInformation.NetworkInformationException)
            {
                return;
            }
            if (nets != null)
            {
                for (int i = 0; i < nets.Length; i++)
                {
                    System.Net.NetworkInformation.IPInterfaceProperties ipProps = nets[i].GetIPProperties();
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addr in ipProps.UnicastAddresses)
                    {
                        if (theLocalAddress != null && theLocalAddress == addr.Address.ToString())
                        {
                            found = true;
                            if (nets[i].OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Down)
                            {
                                Trace.Trace("RemoteVideoCodec: Primary Address is now down!");
                                User.NeedRestart();
                            }
                        }
                    }
                }
            }
            if (!found)
            {
                Trace.Trace("RemoteVideoCodec: Primary Address not found. Restart!");
                User.NeedRestart();
            }
        }

        /// <summary>
        /// The webcam check runs only for the first connected channel. It stops the preview while
        /// the set is still empty, so HideWebcam really switches the preview off. It then refreshes
        /// the camera list so the connect gets the current selection.
        /// </summary>
        private bool ConnectVideo(uint codec, ref object channels, bool iceControlling)
        {
            bool ok = false;
            bool wasAlreadyConnected = IsAnyCodecConnected;
            if (!wasAlreadyConnected)
            {
                HideWebcam();
                UpdateWebcam();
            }
            if (VideoDll.RemoteMediaConnect((ushort)codec, User.selectedWebcamInd, User.WebcamsId, User.numWebcams, ref channels, iceControlling))
            {
                ok = true;
                // The channel is recorded only after a successful connect, so a failed connect
                // leaves the preview state as it was.
                ConnectedCodecs.Add(codec);
            }
            return ok;
        }

        private bool DisconnectVideo(uint codec, bool reconnect, bool iceReuse)
        {
            Trace.Trace("RemoteVideoCodec: DisconnectVideo({0}{1}{2})", codec, reconnect ? ", reconnect" : "", iceReuse ? ", iceReuse" : "");
            bool ok = VideoDll.RemoteMediaDisconnect((ushort)codec, reconnect, iceReuse);
            // The count drops even when the native disconnect fails, but only for a codec that
            // connected, so a channel whose connect failed does not hide another active call.
            ConnectedCodecs.Remove(codec);
            return ok;
        }

        /// <summary>
        /// Rebuilds the User webcam fields from VideoDll.WebcamInfo and keeps the saved selection
        /// if its id is still listed. Example: saved "B" with cameras {"A","B"} gives index 1;
        /// saved "X" falls back to "A" at index 0. An empty array gives numWebcams 0 and leaves the
        /// selection unchanged. The array is returned for the preview window.
        /// </summary>
        private Webcam[] UpdateWebcam()
        {
            Webcam[] webcams = VideoDll.WebcamInfo();
            string savedWebcamId = User.selectedWebcamId;
            bool found = false;
            // Cleared first so a null result from WebcamInfo leaves no stale list behind.
            User.WebcamsId = null;
            if (webcams != null)
            {
                int i = 0;
                User.WebcamsId = new string[webcams.Length];
                foreach (Webcam webcam in webcams)
                {
                    if (webcam.Id == savedWebcamId)
                    {
                        Trace.Trace("RemoteVideoCodec: Use saved webcam " + webcam.Id);
                        User.selectedWebcamInd = i;
                        found = true;
                    }
                    User.WebcamsId[i] = webcam.Id;
                    i++;
                }
                User.numWebcams = webcams.Length;
                if (!found && webcams.Length > 0)
                {
                    Trace.Trace("RemoteVideoCodec: Saved webcam not found, use first");
                    User.selectedWebcamId = webcams[0].Id;
                    User.selectedWebcamInd = 0;
                }
            }
            else
            {
                Trace.Trace("RemoteVideoCodec: No webcam found");
                User.selectedWebcamId = null;
                User.selectedWebcamInd = 0;
                User.WebcamsId = null;
                User.numWebcams = 0;
            }
            return webcams;
        }

        /// <summary>
        /// Starts the preview only when no call is connected. During a call it opens the webcam
        /// configuration instead, and WebcamShown stays false.
        /// </summary>
        private void ShowWebcam()
        {
            if (Initialized)
            {
                if (!WebcamShown)
                {
                    if (!IsAnyCodecConnected)
                    {
                        Trace.Trace("RemoteVideoCodec: ShowWebcam");
                        WebcamShown = true;
                        // WebcamShown is set before the list refresh and before the preview
                        // starts.
                        Webcam[] webcams = UpdateWebcam();
                        WebcamWindow.UpdateWebcams(webcams, User.selectedWebcamId);
                        VideoDll.videoPreviewOn(WebcamHandle, true, User.selectedWebcamInd, User.WebcamsId, User.numWebcams);
                        WebcamWindow.Show();
                        Trace.Trace("RemoteVideoCodec: ShowWebcam complete");
                    }
                    else
                    {
                        Trace.Trace("RemoteVideoCodec: ShowWebcam configuration");
                        VideoDll.WebcamConfiguration();
                    }
                }
            }
        }

        /// <summary>
        /// WebcamShown is cleared even when a connected call blocks stopping the preview, so a
        /// later ShowWebcam will try again.
        /// </summary>
        private void HideWebcam()
        {
            if (Initialized)
            {
                if (WebcamShown)
                {
                    Trace.Trace("RemoteVideoCodec: HideWebcam");
                    if (!IsAnyCodecConnected)
                    {
                        VideoDll.videoPreviewOff();
                        WebcamWindow.Hide();
                        Trace.Trace("RemoteVideoCodec: HideWebcam complete");
                    }
                    else
                    {
                        Trace.Trace("RemoteVideoCodec: HideWebcam failed (Active video call)");
                    }
                    WebcamShown = false;
                }
            }
        }

        /// <summary>
        /// Selects a webcam by position in a fresh WebcamInfo list, defaulting to the first entry,
        /// and rebuilds the id list. Example: id 2 with three cameras selects the third. The
        /// preview is not restarted here.
        /// </summary>
        private void SetWebcamId(int id)
        {
            // WebcamInfo gives null without a camera, as in UpdateWebcam. A negative id is not
            // rejected by this check.
            Webcam[] webcams = VideoDll.WebcamInfo();
            if (webcams != null && id < webcams.Length)
            {
                User.WebcamsId = new string[webcams.Length];
                User.selectedWebcamInd = 0;
                User.selectedWebcamId = webcams[0].Id;
                for (int i = 0; i < webcams.Length; i++)
                {
                    if (i == id)
                    {
                        User.selectedWebcamId = webcams[i].Id;
                        User.selectedWebcamInd = i;
                    }
                    User.WebcamsId[i] = webcams[i].Id;
                }
                User.numWebcams = webcams.Length;
            }
            else
            {
                Trace.Trace("RemoteVideoCodec: wrong webcam Id " + id + " l=" + (webcams != null ? webcams.Length : 0));
            }
        }

        /// <summary>
        /// Stops the preview, refreshes the list and window, then starts it again with the new
        /// selection. It does nothing unless the preview is shown.
        /// </summary>
        private void RestartWebcam()
        {
            if (Initialized && WebcamShown)
            {
                Trace.Trace("RemoteVideoCodec: RestartWebcam");
                VideoDll.videoPreviewOff();
                Webcam[] webcams = UpdateWebcam();
                WebcamWindow.UpdateWebcams(webcams, User.selectedWebcamId);
                VideoDll.videoPreviewOn(WebcamHandle, true, User.selectedWebcamInd, User.WebcamsId, User.numWebcams);
                Trace.Trace("RemoteVideoCodec: RestartWebcam complete");
            }
        }

        /// <summary>
        /// Returns true when the id is unchanged or accepted. A refused id is not stored, so the
        /// next call with the same id asks VideoDll again. Example: current null, "A" accepted,
        /// stored; a later "A" returns true without any library call.
        /// </summary>
        private bool MonitorChanged(string id)
        {
            if (id != CurrentMonitorId)
            {
                Trace.Trace("RemoteVideoCodec: MonitorChanged {0}", id);
                if (VideoDll.MonitorChanged(id))
                {
                    CurrentMonitorId = id;
                    Trace.Trace("RemoteVideoCodec: MonitorChanged complete");
                    return true;
                }
                else
                {
                    Trace.Trace("RemoteVideoCodec: MonitorChanged not accepted by video codec, try again");
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Does not check Initialized, because it acts only on the window.
        /// </summary>
        void IVideo.UnminimizeVideo()
        {
            Trace.Trace("RemoteVideoCodec: UnminimizeVideo");
            VideoWindow.Unminimize();
            Trace.Trace("RemoteVideoCodec: UnminimizeVideo complete");
        }

        void IVideo.ShowWebcamWindow()
        {
            Trace.Trace("RemoteVideoCodec: ShowWebcamWindow");
            ShowWebcam();
            Trace.Trace("RemoteVideoCodec: ShowWebcamWindow complete");
        }

        void IVideo.HideWebcamWindow()
        {
            Trace.Trace("RemoteVideoCodec: HideWebcamWindow");
            HideWebcam();
            Trace.Trace("RemoteVideoCodec: HideWebcamWindow complete");
        }

        /// <summary>
        /// Delegates to the private overload that validates the index against the current camera
        /// list.
        /// </summary>
        void IVideo.SetWebcamId(int id)
        {
            Trace.Trace("RemoteVideoCodec: SetWebcamId");
            SetWebcamId(id);
            Trace.Trace("RemoteVideoCodec: SetWebcamId complete");
        }

        void IVideo.ShowVideoConfiguration()
        {
            Trace.Trace("RemoteVideoCodec: ShowVideoConfiguration");
            if (Initialized)
            {
                VideoDll.VideoConfiguration();
                Trace.Trace("RemoteVideoCodec: ShowVideoConfiguration complete");
            }
            else
            {
                Trace.Trace("RemoteVideoCodec: ShowVideoConfiguration failed (wrong state)");
            }
        }

        /// <summary>
        /// There is no call to turn test mode off. From now on each preview resize minimizes the
        /// video window.
        /// </summary>
        void IVideo.videoTestMode()
        {
            Trace.Trace("RemoteVideoCodec: videoTestMode");
            TestMode = true;
            Trace.Trace("RemoteVideoCodec: videoTestMode complete");
        }
    }

    /// <summary>
    /// Pairs a camera id with its display name. Id is compared with the saved selection and copied
    /// into User.WebcamsId. The whole array, names included, goes to the preview window through
    /// UpdateWebcams.
    /// </summary>
    public class Webcam
    {
        public string Id { get; set; }
        public string FriendlyName { get; set; }

        public Webcam(string id, string friendlyName)
        {
            Id = id;
            FriendlyName = friendlyName;
        }
    }
}
