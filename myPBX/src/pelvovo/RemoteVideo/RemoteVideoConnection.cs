/*
 * Shows a phone's video streams and a local webcam preview by linking a PBX device websocket, a
 * video signaling websocket to the phone and a native video library. Connect stores the settings
 * and starts a worker thread. The worker logs in to the PBX, finds the device by hardware id and
 * builds the phone's websocket URL from that device's address and ports. It then opens the video
 * websocket and closes the PBX connection. After that the phone drives the session through
 * delegate callbacks that create the media channel, connect or disconnect single codecs and answer
 * digest challenges; these share videoWebsocketLock with the worker and Disconnect.
 * connectSemaphore is held from Connect until the worker reports success or failure, failures and
 * lost connections arm a random reconnect timer, and the disconnecting flag turns entry points and
 * callbacks into no-ops while Disconnect runs.
 */
using System;
using System.Text;
using System.Threading;
using System.Timers;
using pelvovo.Common;

namespace pelvovo.RemoteVideo
{
    /// <summary>
    /// Implements IRemoteVideo for the application, and the display and webcam preview user
    /// interfaces so both windows can report monitor and webcam events back into this connection.
    /// </summary>
    class RemoteVideoConnection : IRemoteVideo, IVideoDisplayUser, IWebcamPreviewUser
    {
        /// <summary>
        /// Number of remote video streams; it sizes codecConnected and matches the four video panel
        /// handles and the four H264 ports requested from the native library.
        /// </summary>
        const uint CODEC_COUNT = 4;

        /// <summary>
        /// Reconnect delay bounds in milliseconds; Random.Next excludes its upper bound, so the
        /// delay is 20000 to 59999 ms.
        /// </summary>
        const int reconnectTimerMinDuration = 20000;
        const int reconnectTimerMaxDuration = 60000;
        /// <summary>
        /// Local port range handed to VideoDll.RemoteMediaChannel, which picks the four H264
        /// receive ports from it.
        /// </summary>
        const UInt16 portMin = 50000;
        const UInt16 portMax = 50100;
        /// <summary>
        /// Payload type written into every offered H264 channel description and passed to the
        /// native channel setup.
        /// </summary>
        const UInt16 defaultPayloadType = 102;

        ITrace trace;
        /// <summary>
        /// Stays Uninitialized until VideoDll.Init succeeds and after Close; Idle, Connecting,
        /// Connected and Disconnecting follow the websocket life cycle, and ConnectVideo also sets
        /// Connected when the first codec starts.
        /// </summary>
        RemoteVideoState State { get; set; }
        /// <summary>
        /// Idle until RemoteVideoChannel creates the native media channel, Created until
        /// CloseVideoChannel deletes it; codec connect and disconnect callbacks are refused unless
        /// it is Created.
        /// </summary>
        VideoChannelState ChannelState { get; set; }
        IRemoteVideoUser application;
        IVideoDisplay videoWindow;
        /// <summary>
        /// Filled by videoWindow.GetHandles in the constructor and passed in index order to
        /// VideoDll.Init.
        /// </summary>
        IntPtr[] videoHandles = { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
        IntPtr previewHandle = IntPtr.Zero;
        IWebcamPreview webcamWindow;
        /// <summary>
        /// Native handle of the webcam preview window, used as the target when the preview is
        /// switched on there.
        /// </summary>
        IntPtr webcamHandle;
        /// <summary>
        /// One flag per codec, set only after VideoDll.RemoteMediaConnect succeeds; any flag set
        /// means remote video is showing, which changes how the webcam methods behave.
        /// </summary>
        bool[] codecConnected;
        /// <summary>
        /// True while the webcam preview window is meant to be open; ShowWebcam, HideWebcam,
        /// RestartWebcam and RefreshWebcamList all check it.
        /// </summary>
        bool webcamShown;

        public string Url { get; set; }
        public string Proxy { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// Chosen by ConnectWorker from the PBX device list; its ports decide the phone URL and its
        /// RegistrationId is used to answer digest challenges.
        /// </summary>
        Device CurrentDevice { get; set; }

        /// <summary>
        /// Handle returned by VideoWebsocketDll.Connect, or -1 after a failed connect; it is passed
        /// back to VideoWebsocketDll.Close.
        /// </summary>
        int videoWebsocketId;
        /// <summary>
        /// Local address of the PBX websocket connection, or null when it couldn't be read;
        /// RemoteVideoChannel offers it to the phone as the media address.
        /// </summary>
        string LocalAddress { get; set; }
        /// <summary>
        /// Last monitor id the native library accepted; a rejected id isn't stored, so the same id
        /// is retried on the next report.
        /// </summary>
        string currentMonitorId;

        /// <summary>
        /// True only while Disconnect runs; the worker, callbacks and interface methods check it to
        /// abort or ignore work.
        /// </summary>
        bool disconnecting;
        Thread connectThread;
        /// <summary>
        /// Count 1, max 1: Connect and Disconnect take it, and it is released by ConnectComplete or
        /// ConnectFailed for a connect or at the end of Disconnect, so a Disconnect waits for a
        /// running connect attempt to finish.
        /// </summary>
        Semaphore connectSemaphore;

        /// <summary>
        /// Serializes opening and closing the video websocket and the channel and codec callbacks
        /// across the worker, Disconnect and websocket threads.
        /// </summary>
        object videoWebsocketLock;
        /// <summary>
        /// Created anew by each StartReconnectTimer and set to null when stopped, so null means no
        /// reconnect is pending.
        /// </summary>
        System.Timers.Timer reconnectTimer;
        Random random;

        /// <summary>
        /// Registers itself with both windows and collects their native handles before initializing
        /// the native video library. The delegates are created first because VideoDll.Init receives
        /// them. State becomes Idle only if Init returns true; otherwise it stays Uninitialized and
        /// Close, the configuration entry points and the webcam methods do nothing.
        /// </summary>
        public RemoteVideoConnection(IRemoteVideoUser application,
                                     ITrace trace,
                                     IVideoDisplay videoWindow,
                                     IWebcamPreview webcamWindow)
        {
            this.application = application;
            this.trace = trace;
            this.videoWindow = videoWindow;
            this.videoWindow.SetUser(this);
            // Fills the preview handle and all four slots of videoHandles through out parameters.
            this.videoWindow.GetHandles(out previewHandle, out videoHandles[0], out videoHandles[1], out videoHandles[2], out videoHandles[3]);
            this.webcamWindow = webcamWindow;
            this.webcamWindow.SetUser(this);
            this.webcamWindow.GetHandle(out webcamHandle);
            webcamShown = false;

            videoWebsocketId = 0;

            State = RemoteVideoState.Uninitialized;
            ChannelState = VideoChannelState.Idle;

            codecConnected = new bool[CODEC_COUNT];
            // New bool arrays already start false; the loop sets every codec to not connected
            // explicitly.
            for (int i = 0; i < CODEC_COUNT; i++) { codecConnected[i] = false; }

            Url = null;
            Proxy = null;
            User = null;
            Password = null;
            DeviceId = null;
            CurrentDevice = null;
            LocalAddress = null;
            currentMonitorId = null;

            disconnecting = false;
            connectThread = null;
            // Starts free, so the first Connect or Disconnect can take it without waiting.
            connectSemaphore = new Semaphore(1, 1);

            videoWebsocketLock = new object();
            reconnectTimer = null;
            random = new Random();

            // Must run before VideoDll.Init, which is passed several of these delegates; they sit
            // in fields so they stay referenced for the object's lifetime while native code may
            // call them.
            InitializeDelegates();

            trace.Trace("RemoteVideoConnection: Initialize video library");
            if (VideoDll.Init(videoHandles[0], 
                              videoHandles[1], 
                              videoHandles[2], 
                              videoHandles[3],
                              videoTraceDelegate, 
                              videoSizeChangedDelegate, 
                              previewSizeChangedDelegate, 
                              activatePanelDelegate,
                              deactivatePanelDelegate, 
                              webcamInfoChangedDelegate))
            {
                State = RemoteVideoState.Idle;
                trace.Trace("RemoteVideoConnection: Initialize video library - complete");
            }
            else
            {
                trace.Trace("RemoteVideoConnection: Initialize video library - failed");
            }
        }

        /// <summary>
        /// Does nothing when already uninitialized. Disconnect runs first so the websocket and
        /// media channel are gone before VideoDll.Close, and setting Uninitialized last makes
        /// repeated Close calls no-ops.
        /// </summary>
        public void Close()
        {
            if (State != RemoteVideoState.Uninitialized)
            {
                trace.Trace("RemoteVideoConnection: Close");

                Disconnect();

                trace.Trace("RemoteVideoConnection: Close - hide webcam window");
                // Disconnect has already hidden the webcam, so this call normally finds
                // webcamShown false and does nothing.
                HideWebcam();

                trace.Trace("RemoteVideoConnection: Close - uninitialize video library");
                VideoDll.Close();

                trace.Trace("RemoteVideoConnection: Closed");
                State = RemoteVideoState.Uninitialized;
            }
        }

        bool IRemoteVideo.Initialized
        {
            get { return State != RemoteVideoState.Uninitialized; }
        }

        /// <summary>
        /// True from the moment Connect leaves Idle until the connection returns to Idle, so a
        /// pending connect counts as running.
        /// </summary>
        bool IRemoteVideo.Running
        {
            get { return State != RemoteVideoState.Uninitialized && State != RemoteVideoState.Idle; }
        }

        /// <summary>
        /// Compares with the stored settings using string equality; since Disconnect clears them to
        /// null, any non-null value reports a change after a disconnect.
        /// </summary>
        bool IRemoteVideo.ConfigChanged(string url, string proxy, string user, string password, string deviceId)
        {
            return url != Url || proxy != Proxy || user != User || password != Password || deviceId != DeviceId;
        }

        void IRemoteVideo.Close()
        {
            Close();
        }

        /// <summary>
        /// Ignored while a Disconnect is in progress; otherwise Connect throws
        /// InvalidOperationException unless State is Idle.
        /// </summary>
        void IRemoteVideo.Connect(string url, string proxy, string user, string password, string deviceId)
        {
            if (!disconnecting)
            {
                Connect(url, proxy, user, password, deviceId);
            }
        }

        void IRemoteVideo.Disconnect()
        {
            if (!disconnecting)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Plain window call that is skipped only while disconnecting.
        /// </summary>
        void IRemoteVideo.UnminimizeVideo()
        {
            if (!disconnecting)
            {
                videoWindow.Unminimize();
            }
        }

        void IRemoteVideo.ShowWebcamWindow()
        {
            if (!disconnecting)
            {
                ShowWebcam();
            }
        }

        /// <summary>
        /// Opens the native video configuration only when the library is initialized and no
        /// disconnect is running; each refusal is traced with its reason.
        /// </summary>
        void IRemoteVideo.ShowVideoConfiguration()
        {
            trace.Trace("RemoteVideoConnection: ShowVideoConfiguration");
            if (disconnecting)
            {
                trace.Trace("RemoteVideoConnection: ShowVideoConfiguration failed (disconnecting)");
            }
            else if (State == RemoteVideoState.Uninitialized)
            {
                trace.Trace("RemoteVideoConnection: ShowVideoConfiguration failed (wrong state)");
            }
            else
            {
                VideoDll.VideoConfiguration();

                trace.Trace("RemoteVideoConnection: ShowVideoConfiguration complete");
            }
        }

        /// <summary>
        /// Both windows report monitor moves through the same MonitorChanged, so the cached monitor
        /// id is shared between them.
        /// </summary>
        void IVideoDisplayUser.CheckMonitorChanged(string id)
        {
            if (!disconnecting)
            {
                MonitorChanged(id);
            }
        }

        void IWebcamPreviewUser.CheckMonitorChanged(string id)
        {
            if (!disconnecting)
            {
                MonitorChanged(id);
            }
        }

        void IWebcamPreviewUser.WebcamPreviewClose()
        {
            if (!disconnecting)
            {
                HideWebcam();
            }
        }

        /// <summary>
        /// Same checks as ShowVideoConfiguration, but opens the native webcam configuration
        /// instead.
        /// </summary>
        void IWebcamPreviewUser.WebcamPreviewConfig()
        {
            trace.Trace("RemoteVideoConnection: WebcamPreviewConfig");
            if (disconnecting)
            {
                trace.Trace("RemoteVideoConnection: WebcamPreviewConfig failed (disconnecting)");
            }
            else if (State == RemoteVideoState.Uninitialized)
            {
                trace.Trace("RemoteVideoConnection: WebcamPreviewConfig failed (wrong state)");
            }
            else
            {
                VideoDll.WebcamConfiguration();

                trace.Trace("RemoteVideoConnection: WebcamPreviewConfig complete");
            }
        }

        /// <summary>
        /// Saves the chosen webcam in the application first, because RestartWebcam and UpdateWebcam
        /// read the selection from there.
        /// </summary>
        void IWebcamPreviewUser.WebcamChanged(string id)
        {
            trace.Trace("RemoteVideoConnection: WebcamChanged({0})", id);
            if (!disconnecting)
            {
                application.WebcamId = id;
                RestartWebcam();

                trace.Trace("RemoteVideoConnection: WebcamChanged complete");
            }
            else
            {
                trace.Trace("RemoteVideoConnection: WebcamChanged failed (disconnecting)");
            }
        }

        /// <summary>
        /// Stops a pending reconnect and then raises disconnecting before waiting on the semaphore,
        /// so a worker that is still running sees the flag at its next check and fails with
        /// "aborted". ConnectFailed then skips the reconnect timer and releases the semaphore.
        /// After that the media channel and websocket are closed under the lock, the stored
        /// settings are cleared and the flag is lowered only after the semaphore is released.
        /// </summary>
        public void Disconnect()
        {
            trace.Trace("RemoteVideoConnection: Disconnect");

            StopReconnectTimer();

            disconnecting = true;

            connectSemaphore.WaitOne();

            // Reports the session down to the application before teardown, even if no connection
            // was ever made.
            application.RemoteVideoState(false);

            trace.Trace("RemoteVideoConnection: Disconnect - wait");
            lock (videoWebsocketLock)
            {
                trace.Trace("RemoteVideoConnection: Disconnect - close video channels");
                // Closes codecs and the native channel first, before the websocket that carried
                // their signaling.
                CloseVideoChannel();

                if (State == RemoteVideoState.Connecting)
                {
                    trace.Trace("RemoteVideoConnection: Disconnect - connection aborted");
                    State = RemoteVideoState.Idle;
                }
                else if (State == RemoteVideoState.Connected)
                {
                    trace.Trace("RemoteVideoConnection: Disconnect - disconnect websocket connection");
                    // Setting Disconnecting before the close means a closed callback caused by
                    // this close doesn't pass the Connected check in RemoteVideoWebsocketClosed,
                    // so it doesn't start a reconnect.
                    State = RemoteVideoState.Disconnecting;

                    // close video signaling websocket
                    VideoWebsocketDll.Close(videoWebsocketId);

                    State = RemoteVideoState.Idle;
                }
            }

            // Cleared settings make a later ConfigChanged report true for any real configuration.
            Url = null;
            Proxy = null;
            User = null;
            Password = null;
            DeviceId = null;

            trace.Trace("RemoteVideoConnection: Close - hide video window");
            videoWindow.DeactivateAllPanels();

            trace.Trace("RemoteVideoConnection: Close - hide webcam window");
            HideWebcam();

            // Set again here because a state other than Connecting or Connected skips both
            // branches above.
            State = RemoteVideoState.Idle;
            trace.Trace("RemoteVideoConnection: Disconnected");

            connectSemaphore.Release();

            disconnecting = false;
        }

        /// <summary>
        /// Blocks until no other connect or disconnect holds the semaphore. From Idle it stores the
        /// settings, resets the device and local address and starts ConnectWorker, which owns the
        /// semaphore from then on. In any other state it releases the semaphore and throws.
        /// </summary>
        public void Connect(string url, string proxy, string user, string password, string deviceId)
        {
            trace.Trace("RemoteVideoConnection: Connect url={0} user={1} device={2}", url, user, deviceId);

            StopReconnectTimer();

            connectSemaphore.WaitOne();

            if (State == RemoteVideoState.Idle)
            {
                State = RemoteVideoState.Connecting;
                Url = url;
                Proxy = proxy;
                User = user;
                Password = password;
                DeviceId = deviceId;
                CurrentDevice = null;
                LocalAddress = null;

                // create connect thread
                connectThread = new Thread(ConnectWorker);
                connectThread.Start();
            }
            else
            {
                // Released before throwing so a refused connect leaves the semaphore free for
                // later calls.
                connectSemaphore.Release();
                throw new InvalidOperationException("Wrong state: " + this.State);
            }
        }

        /// <summary>
        /// Called by the worker while it still holds videoWebsocketLock; the semaphore is released
        /// last so a waiting Disconnect sees the final state.
        /// </summary>
        public void ConnectComplete()
        {
            trace.Trace("RemoteVideoConnection: ConnectComplete");
            State = RemoteVideoState.Connected;
            application.RemoteVideoState(true);
            connectSemaphore.Release();
        }

        /// <summary>
        /// Every worker failure path ends here; it returns to Idle and arms a reconnect unless a
        /// Disconnect is running, then hands the semaphore back.
        /// </summary>
        public void ConnectFailed(string message)
        {
            trace.Trace("RemoteVideoConnection: ConnectFailed ({0})", message);
            State = RemoteVideoState.Idle;
            StartReconnectTimer();
            connectSemaphore.Release();
        }

        // called from ws thread
        public void ConnectionLost()
        {
            trace.Trace("RemoteVideoConnection: ConnectionLost");

            VideoWebsocketDll.Close(videoWebsocketId);
            CloseVideoChannel();

            application.RemoteVideoState(false);

            State = RemoteVideoState.Idle;
            StartReconnectTimer();
        }

        /// <summary>
        /// Runs on connectThread with the semaphore held and must end in exactly one ConnectFailed
        /// or ConnectComplete on every path. disconnecting is checked again after each blocking
        /// step, and each abort closes the PBX connection before failing.
        /// </summary>
        public void ConnectWorker()
        {
            string pbxUrl;
            string deviceUrl;
            Device[] pbxDeviceList;
            Service videoService;
            uint port;
            uint defaultPort;
            string protocol;
            string portstr;
            string moduleName;
            bool secure;

            int id;

            if (disconnecting)
            {
                DevicesWebsocketDll.Close();

                this.ConnectFailed("aborted");
            }
            else
            {
                State = RemoteVideoState.Connecting;

                trace.Trace("RemoteVideoConnection: Connect to PBX url={0}", Url);
                pbxUrl = Url;

                // The native result is an int that is cast to WebsocketResult; any value other
                // than Ok fails the attempt.
                WebsocketResult res = (WebsocketResult)DevicesWebsocketDll.Connect(pbxUrl, User, Password, Proxy, null);

                if (res != WebsocketResult.Ok)
                {
                    this.ConnectFailed("pbx websocket error " + res);
                }
                else if (disconnecting)
                {
                    DevicesWebsocketDll.Close();
                    this.ConnectFailed("aborted");
                }
                else
                {
                    // 128-character buffer for the address text; if the call fails, LocalAddress
                    // stays null and RemoteVideoChannel will later refuse to create a channel.
                    StringBuilder localPBXAddress = new StringBuilder(128);

                    if (DevicesWebsocketDll.GetLocalAddress(localPBXAddress, localPBXAddress.Capacity))
                    {
                        LocalAddress = localPBXAddress.ToString();
                        trace.Trace("RemoteVideoConnection: local address " + LocalAddress);
                    }
                    else
                    {
                        LocalAddress = null;
                        trace.Trace("RemoteVideoConnection: no local address");
                    }

                    trace.Trace("RemoteVideoConnection: Get device info");
                    pbxDeviceList = DevicesWebsocketDll.DeviceInfo();

                    trace.Trace("RemoteVideoConnection: Get device info finished");

                    // Joins one line per device for a single trace entry; a null list gives an
                    // empty suffix.
                    String devicesText = "";
                    if (pbxDeviceList != null)
                        foreach (Device device in pbxDeviceList)
                            devicesText += "\n" + device.ToString();
                    trace.Trace("RemoteVideoConnection: Devices" + devicesText);

                    if (disconnecting)
                    {
                        trace.Trace("RemoteVideoConnection: abort");
                        DevicesWebsocketDll.Close();
                        this.ConnectFailed("aborted");
                    }
                    else
                    {
                        // select device
                        videoService = null;
                        // Takes the first device whose HardwareId equals DeviceId; CurrentDevice
                        // stays null if none matches, because Connect reset it.
                        if (pbxDeviceList != null)
                        {
                            for (int i = 0; i < pbxDeviceList.Length; i++)
                            {
                                if (pbxDeviceList[i].HardwareId == DeviceId)
                                {
                                    CurrentDevice = pbxDeviceList[i];
                                    videoService = CurrentDevice.RemoteVideoService;
                                    break;
                                }
                            }
                        }

                        if (disconnecting)
                        {
                            trace.Trace("RemoteVideoConnection: abort");
                            DevicesWebsocketDll.Close();
                            this.ConnectFailed("aborted");
                        }
                        else if (CurrentDevice == null)
                        {
                            trace.Trace("RemoteVideoConnection: abort, device not found");
                            DevicesWebsocketDll.Close();
                            this.ConnectFailed("device " + DeviceId + " not found");
                        }
                        else if (videoService == null)
                        {
                            trace.Trace("RemoteVideoConnection: abort, no remote video client");
                            DevicesWebsocketDll.Close();
                            this.ConnectFailed("no remote video client registered at " + DeviceId);
                        }
                        else
                        {
                            // Secure needs a nonzero HttpsPort and either a wss PBX URL or no
                            // plain HTTP port. Example: a wss URL with HttpsPort 443 gives wss on
                            // 443 with no port suffix; a ws URL with HttpPort 0 and HttpsPort 8443
                            // gives wss with ":8443"; a HttpsPort of 0 forces ws even when the PBX
                            // URL is wss.
                            secure = (Url.StartsWith("wss://") || CurrentDevice.HttpPort == 0) && CurrentDevice.HttpsPort != 0;
                            defaultPort = (uint)(secure ? 443 : 80);
                            port = secure ? CurrentDevice.HttpsPort : CurrentDevice.HttpPort;
                            protocol = secure ? "wss" : "ws";
                            moduleName = videoService.ModuleName;
                            // The port suffix is left out only when the port equals the scheme's
                            // default, 443 for wss or 80 for ws.
                            portstr = port != defaultPort ? ":" + port : "";

                            // stream to phone
                            deviceUrl = String.Format("{0}://{1}{2}/{3}/websocket", protocol, !string.IsNullOrWhiteSpace(CurrentDevice.RegistrationAddress) && CurrentDevice.RegistrationAddress != "127.0.0.1" ? CurrentDevice.RegistrationAddress : CurrentDevice.Address, portstr, moduleName);

                            trace.Trace("RemoteVideoConnection: try enter lock");
                            // Held from opening the video websocket until ConnectComplete or
                            // ConnectFailed, so channel, codec and delete callbacks running on
                            // other threads, as well as Disconnect, wait until videoWebsocketId
                            // and State are settled.
                            lock (videoWebsocketLock)
                            {
                                trace.Trace("RemoteVideoConnection: entered lock");
                                trace.Trace("RemoteVideoConnection: Connect to phone url={0}", deviceUrl);

                                // connect to phone
                                id = VideoWebsocketDll.Connect(deviceUrl,
                                                               null,
                                                               null,
                                                               Proxy,
                                                               videoWebsocketCloseDelegate,
                                                               videoWebsocketAuthDelegate,
                                                               videoWebsocketChannelDelegate,
                                                               videoWebsocketDeleteDelegate,
                                                               videoWebsocketConnectDelegate,
                                                               videoWebsocketDisconnectDelegate);
                                // A negative id carries the error as a negated WebsocketResult, so
                                // -3 becomes result value 3.
                                if (id >= 0)
                                {
                                    trace.Trace("RemoteVideoConnection: Connected to phone");
                                    res = WebsocketResult.Ok;
                                    videoWebsocketId = id;
                                }
                                else
                                {
                                    trace.Trace("RemoteVideoConnection: Websocket error");
                                    res = (WebsocketResult)(-id);
                                    videoWebsocketId = -1;
                                }

                                // close pbx connection
                                trace.Trace("RemoteVideoConnection: Close device connection");
                                // The PBX connection is closed only after
                                // VideoWebsocketDll.Connect returns, so it is still open if the
                                // auth callback calls DevicesWebsocketDll.DeviceAuth during that
                                // call; it is closed in every outcome here.
                                DevicesWebsocketDll.Close();
                                trace.Trace("RemoteVideoConnection: Closed device connection");

                                if (res != WebsocketResult.Ok)
                                {
                                    this.ConnectFailed("video websocket error " + res);
                                }
                                else if (disconnecting)
                                {
                                    // A Disconnect raised while the phone connect was running
                                    // closes the new video websocket right away instead of
                                    // completing.
                                    trace.Trace("RemoteVideoConnection: Close video connection");
                                    VideoWebsocketDll.Close(videoWebsocketId);
                                    this.ConnectFailed("aborted");
                                }
                                else
                                {
                                    trace.Trace("RemoteVideoConnection: Connect complete");
                                    this.ConnectComplete();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer and drops the reference; a null field means no reconnect is scheduled.
        /// </summary>
        void StopReconnectTimer()
        {
            trace.Trace("RemoteVideoConnection: StopReconnectTimer");
            if (reconnectTimer != null)
            {
                reconnectTimer.Stop();
                reconnectTimer = null;
            }
        }

        /// <summary>
        /// Replaces any armed timer, so at most one reconnect is pending. While disconnecting no
        /// timer is armed, which keeps ConnectFailed from scheduling a reconnect during teardown.
        /// </summary>
        void StartReconnectTimer()
        {
            if (reconnectTimer != null)
            {
                reconnectTimer.Stop();
                reconnectTimer = null;
            }
            if (!disconnecting)
            {
                // A random delay between 20 and 60 seconds is drawn each time the timer is armed.
                int duration = random.Next(reconnectTimerMinDuration, reconnectTimerMaxDuration);
                trace.Trace("RemoteVideoConnection: StartReconnectTimer {0}ms", duration);
                reconnectTimer = new System.Timers.Timer();
                reconnectTimer.Elapsed += new ElapsedEventHandler(reconnectTimer_Elapsed);
                reconnectTimer.Interval = duration;
                reconnectTimer.Start();
            }
            else
            {
                trace.Trace("RemoteVideoConnection: StartReconnectTimer failed (disconnecting)");
            }
        }

        /// <summary>
        /// Runs on a timer thread; stopping first makes the timer fire once. It reconnects with the
        /// settings stored by the last Connect, which Disconnect clears after stopping the timer.
        /// </summary>
        void reconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            trace.Trace("RemoteVideoConnection: reconnectTimer_Elapsed");
            StopReconnectTimer();
            if (!disconnecting)
            {
                Connect(Url, Proxy, User, Password, DeviceId);
            }
        }

        // delegates
        private DevicesWebsocketDll.CloseDelegate devicesWebsocketCloseDelegate;
        private VideoWebsocketDll.CloseDelegate videoWebsocketCloseDelegate;
        private VideoWebsocketDll.AuthDelegate videoWebsocketAuthDelegate;
        private VideoWebsocketDll.RemoteMediaChannelDelegate videoWebsocketChannelDelegate;
        private VideoWebsocketDll.RemoteMediaDeleteDelegate videoWebsocketDeleteDelegate;
        private VideoWebsocketDll.RemoteMediaConnectDelegate videoWebsocketConnectDelegate;
        private VideoWebsocketDll.RemoteMediaDisconnectDelegate videoWebsocketDisconnectDelegate;
        private VideoDll.TraceDelegate videoTraceDelegate;
        private VideoDll.SizeChangedDelegate videoSizeChangedDelegate;
        private VideoDll.SizeChangedDelegate previewSizeChangedDelegate;
        private VideoDll.ActivatePanelDelegate activatePanelDelegate;
        private VideoDll.DeactivatePanelDelegate deactivatePanelDelegate;
        private VideoDll.WebcamInfoChangedDelegate webcamInfoChangedDelegate;

        /// <summary>
        /// Binds each native callback to its handler; must run before VideoDll.Init and before any
        /// video websocket is opened.
        /// </summary>
        private void InitializeDelegates()
        {
            devicesWebsocketCloseDelegate = new DevicesWebsocketDll.CloseDelegate(DevicesWebsocketClosed);
            videoWebsocketCloseDelegate = new VideoWebsocketDll.CloseDelegate(RemoteVideoWebsocketClosed);
            videoWebsocketAuthDelegate = new VideoWebsocketDll.AuthDelegate(RemoteVideoWebsocketAuth);
            videoWebsocketChannelDelegate = new VideoWebsocketDll.RemoteMediaChannelDelegate(RemoteVideoChannel);
            videoWebsocketDeleteDelegate = new VideoWebsocketDll.RemoteMediaDeleteDelegate(RemoteVideoDelete);
            videoWebsocketConnectDelegate = new VideoWebsocketDll.RemoteMediaConnectDelegate(RemoteVideoConnect);
            videoWebsocketDisconnectDelegate = new VideoWebsocketDll.RemoteMediaDisconnectDelegate(RemoteVideoDisconnect);
            videoTraceDelegate = new VideoDll.TraceDelegate(VideoTrace);
            videoSizeChangedDelegate = new VideoDll.SizeChangedDelegate(VideoSizeChanged);
            previewSizeChangedDelegate = new VideoDll.SizeChangedDelegate(PreviewSizeChanged);
            activatePanelDelegate = new VideoDll.ActivatePanelDelegate(ActivatePanel);
            deactivatePanelDelegate = new VideoDll.DeactivatePanelDelegate(DeactivatePanel);
            webcamInfoChangedDelegate = new VideoDll.WebcamInfoChangedDelegate(WebcamInfoChanged);
        }

        /// <summary>
        /// Only traces the event; it changes no state.
        /// </summary>
        private void DevicesWebsocketClosed()
        {
            trace.Trace("RemoteVideoConnection: DevicesWebsocketClosed");
        }

        /// <summary>
        /// Answers the phone's digest challenge through the PBX library, using DeviceId and the
        /// RegistrationId of CurrentDevice, which ConnectWorker set before opening the video
        /// websocket. username, cnonce and digest are filled by reference, and the challenge is
        /// refused while disconnecting.
        /// </summary>
        private bool RemoteVideoWebsocketAuth(string realm, string nonce, string path, ref string username, ref string cnonce, ref string digest)
        {
            if (!disconnecting)
            {
                bool success = DevicesWebsocketDll.DeviceAuth(DeviceId, CurrentDevice.RegistrationId, realm, nonce, path, ref username, ref cnonce, ref digest);
                if (success)
                {
                    trace.Trace("RemoteVideoConnection: RemoteVideoWebsocketAuth ok realm={0} nonce={1} path={2} username={3} cnonce={4}", realm, nonce, path, username, cnonce);
                    return true;
                }
                else
                {
                    trace.Trace("RemoteVideoConnection: RemoteVideoWebsocketAuth failed realm={0} nonce={1} path={2}", realm, nonce, path);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only a close seen while Connected counts as a lost connection; closes during Connecting
        /// or Disconnecting are left to the worker or to Disconnect.
        /// </summary>
        private void RemoteVideoWebsocketClosed()
        {
            trace.Trace("RemoteVideoConnection: RemoteVideoWebsocketClosed");
            if (State == RemoteVideoState.Connected)
            {
                ConnectionLost();
            }
        }

        /// <summary>
        /// default_active is assigned before any check because the out parameter must be set on
        /// every return. A channel is created only when ChannelState is Idle and a usable local
        /// address exists. The native library then picks four ports in portMin..portMax, and result
        /// becomes four one-element arrays, each holding one H264 channel description.
        /// </summary>
        private bool RemoteVideoChannel(string role, int id, out bool default_active, ref object result)
        {
            default_active = application.VideoDefaultActive;

            if (!disconnecting)
            {
                lock (videoWebsocketLock)
                {
                    bool ret;
                    ushort localH264Port000 = 0;
                    ushort localH264Port001 = 0;
                    ushort localH264Port002 = 0;
                    ushort localH264Port003 = 0;

                    trace.Trace("RemoteVideoConnection: RemoteVideoChannel");
                    if (ChannelState == VideoChannelState.Idle)
                    {
                        // The local address goes into every channel description returned to the
                        // websocket library, so a missing or loopback address stops channel
                        // creation.
                        if (!string.IsNullOrEmpty(LocalAddress) && LocalAddress != "127.0.0.1")
                        {
                            ret = VideoDll.RemoteMediaChannel(LocalAddress,
                                                              portMin,
                                                              portMax,
                                                              // H264
                                                              ref localH264Port000,
                                                              ref localH264Port001,
                                                              ref localH264Port002,
                                                              ref localH264Port003,
                                                              defaultPayloadType); // payload type
                            if (ret)
                            {
                                trace.Trace("RemoteVideoConnection: RemoteVideoChannel ok defaultActive={6}, {0} {1}:{2}, {0} {1}:{3}, {0} {1}:{4}, {0} {1}:{5}", "H264", LocalAddress, localH264Port000, localH264Port001, localH264Port002, localH264Port003, application.VideoDefaultActive);
                                result = new object[] { new object[] { CreateH264Channel(localH264Port000) },
                                                        new object[] { CreateH264Channel(localH264Port001) },
                                                        new object[] { CreateH264Channel(localH264Port002) },
                                                        new object[] { CreateH264Channel(localH264Port003) } };
                                // Marking the channel Created unlocks RemoteVideoConnect and
                                // RemoteVideoDisconnect and makes a second RemoteVideoChannel call
                                // fail until CloseVideoChannel resets it.
                                ChannelState = VideoChannelState.Created;
                                return true;
                            }
                            else
                            {
                                trace.Trace("RemoteVideoConnection: RemoteVideoChannel failed (video codec error)");
                                return false;
                            }
                        }
                        else
                        {
                            trace.Trace("RemoteVideoConnection: RemoteVideoChannel failed (invalid local address)");
                            return false;
                        }
                    }
                    else
                    {
                        trace.Trace("RemoteVideoConnection: RemoteVideoChannel failed");
                        return false;
                    }
                }
            }
            else
            {
                trace.Trace("RemoteVideoConnection: RemoteVideoChannel failed (disconnecting)");
                return false;
            }
        }

        /// <summary>
        /// Builds an 11-slot description: slot 0 codec name, 5 address, 7 port and 10 payload type,
        /// the same slots RemoteVideoConnect reads from the phone's channels; the remaining slots
        /// stay null.
        /// </summary>
        object[] CreateH264Channel(ushort port)
        {
            object[] channel = new object[11];
            channel[0] = "H264";
            channel[5] = string.Copy(LocalAddress);
            channel[7] = (uint)port;
            channel[10] = (uint)defaultPayloadType;
            return channel;
        }

        /// <summary>
        /// Deletes the channel under the lock on the phone's request and always reports success
        /// unless a disconnect is running.
        /// </summary>
        private bool RemoteVideoDelete()
        {
            if (!disconnecting)
            {
                lock (videoWebsocketLock)
                {
                    trace.Trace("RemoteVideoConnection: RemoteVideoDelete");

                    CloseVideoChannel();

                    trace.Trace("RemoteVideoConnection: RemoteVideoDelete complete");
                    return true;
                }
            }
            else
            {
                trace.Trace("RemoteVideoConnection: RemoteVideoDelete failed (disconnecting)");
                return false;
            }
        }

        /// <summary>
        /// Connects one codec index 0 to 3 once the channel exists and the codec isn't already
        /// connected. It scans the offered channels, and the last H264 entry with more than 10
        /// slots supplies address, port, payload type and the access flags in slot 9. It returns
        /// true even when no video was found or ConnectVideo failed; false only for wrong state,
        /// bad index, an already connected codec or disconnecting.
        /// </summary>
        private bool RemoteVideoConnect(int codec, ref object channels)
        {
            string vcAddress;
            ushort vcPort;
            ushort recvPayloadType;
            bool recvPayloadTypeChanged;

            if (!disconnecting)
            {
                lock (videoWebsocketLock)
                {
                    trace.Trace("RemoteVideoConnection: RemoteVideoConnect {0}", codec);

                    if (ChannelState == VideoChannelState.Created)
                    {
                        // The range check keeps the index valid for codecConnected; a negative
                        // codec fails here.
                        if (codec >= 0 && codec < CODEC_COUNT)
                        {
                            if (!codecConnected[codec])
                            {
                                vcAddress = null;
                                vcPort = 0;
                                recvPayloadType = 0;
                                recvPayloadTypeChanged = false;
                                if (channels != null && channels is object[])
                                {
                                    object[] array = (object[])channels;
                                    for (int i = 0; i < array.Length; i++)
                                    {
                                        if (array[i] is object[])
                                        {
                                            object[] vc = (object[])array[i];
                                            if (vc.Length > 10)
                                            {
                                                trace.Trace("RemoteVideoConnection:   [{0}] {1}({2}) {3}:{4}", i, vc[0], vc[10], vc[5], vc[7]);
                                                if ((string)vc[0] == "H264")
                                                {
                                                    vcAddress = (string)vc[5];
                                                    // Slots must hold boxed uint values; unboxing a
                                                    // boxed value of any other type throws
                                                    // InvalidCastException.
                                                    vcPort = (ushort)(uint)vc[7];
                                                    uint access = (uint)vc[9];
                                                    recvPayloadType = (ushort)(uint)vc[10];
                                                    // Bit 0x8 of the access flags is passed to the
                                                    // native connect as the payload-type-changed flag.
                                                    recvPayloadTypeChanged = (access & 0x00000008) != 0;
                                                }
                                            }
                                            else
                                            {
                                                trace.Trace("RemoteVideoConnection:   [{0}] -", i);
                                            }
                                        }
                                        else
                                        {
                                            trace.Trace("RemoteVideoConnection:   [{0}] -", i);
                                        }
                                    }
                                }
                                // A port of 0 or a missing address means no usable H264 entry, so
                                // nothing is connected, though the call still returns true.
                                if (vcAddress != null && vcPort != 0)
                                {
                                    if (ConnectVideo((ushort)codec, vcAddress, vcPort, recvPayloadType, recvPayloadTypeChanged))
                                    {
                                        trace.Trace("RemoteVideoConnection: RemoteVideoConnect {0} connected", codec);
                                    }
                                    else
                                    {
                                        trace.Trace("RemoteVideoConnection: RemoteVideoConnect {0} failed", codec);
                                    }
                                }
                                else
                                {
                                    trace.Trace("RemoteVideoConnection: RemoteVideoConnect no video");
                                }
                                return true;
                            }
                            else
                            {
                                trace.Trace("RemoteVideoConnection: RemoteVideoConnect codec {0} already connected", codec);
                                return false;
                            }
                        }
                        else
                        {
                            trace.Trace("RemoteVideoConnection: RemoteVideoConnect wrong codec id {0}", codec);
                            return false;
                        }
                    }
                    else
                    {
                        trace.Trace("RemoteVideoConnection: RemoteVideoConnect wrong state");
                        return false;
                    }
                }
            }
            else
            {
                trace.Trace("RemoteVideoConnection: RemoteVideoConnect failed (disconnecting)");
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever no disconnect is running, even if the channel isn't Created or the
        /// native disconnect failed; DisconnectVideo itself ignores indexes that are out of range
        /// or not connected.
        /// </summary>
        private bool RemoteVideoDisconnect(int codec)
        {
            if (!disconnecting)
            {
                lock (videoWebsocketLock)
                {
                    if (ChannelState == VideoChannelState.Created)
                    {
                        trace.Trace("RemoteVideoConnection: RemoteVideoDisconnect {0}", codec);
                        if (DisconnectVideo((uint)codec))
                        {
                            trace.Trace("RemoteVideoConnection: RemoteVideoDisconnect {0} disconnected", codec);
                        }
                        else
                        {
                            trace.Trace("RemoteVideoConnection: RemoteVideoDisconnect {0} failed", codec);
                        }
                    }
                    else
                    {
                        trace.Trace("RemoteVideoConnection: RemoteVideoDisconnect wrong state");
                    }
                    return true;
                }
            }
            else
            {
                trace.Trace("RemoteVideoConnection: RemoteVideoDisconnect failed (disconnecting)");
                return false;
            }
        }

        bool IsAnyCodecConnected()
        {
            for (int i = 0; i < codecConnected.Length; i++)
            {
                if (codecConnected[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Acts only while the channel is Created. It disconnects every codec, skipping ones
        /// DisconnectVideo finds unconnected, then deletes the native channel and returns to Idle
        /// so a new RemoteVideoChannel can succeed. Disconnect and RemoteVideoDelete call it under
        /// videoWebsocketLock, and ConnectionLost calls it without the lock.
        /// </summary>
        void CloseVideoChannel()
        {
            trace.Trace("RemoteVideoConnection: CloseVideoChannel");

            if (ChannelState == VideoChannelState.Created)
            {
                // stop video stream
                trace.Trace("RemoteVideoConnection: CloseVideoChannel (RemoteMediaDisconnect)");
                DisconnectVideo(0);
                DisconnectVideo(1);
                DisconnectVideo(2);
                DisconnectVideo(3);

                trace.Trace("RemoteVideoConnection: CloseVideoChannel (RemoteMediaDelete)");
                VideoDll.RemoteMediaDelete();

                ChannelState = VideoChannelState.Idle;
            }

            trace.Trace("RemoteVideoConnection: CloseVideoChannel complete");
        }

        /// <summary>
        /// For the first codec it hides the webcam preview window and refreshes the webcam choice
        /// before any codec flag is set, because HideWebcam refuses to hide while video is shown.
        /// It also sets State to Connected. The video window's own preview starts only after the
        /// first native connect succeeds, and the codec flag is set only on success.
        /// </summary>
        bool ConnectVideo(UInt32 codec, string address, UInt16 port, UInt16 sendPayloadType, bool recvPayloadTypeChanged)
        {
            bool result = false;

            trace.Trace("RemoteVideoConnection: ConnectVideo({0})", codec);
            if (codec >= 0 && codec < codecConnected.Length && !codecConnected[codec])
            {
                bool wasAnyCodecConnected = IsAnyCodecConnected();
                if (!wasAnyCodecConnected)
                {
                    HideWebcam();
                    UpdateWebcam();
                    // Set before the native call, so the state stays Connected even if
                    // RemoteMediaConnect fails.
                    State = RemoteVideoState.Connected;
                }

                if (VideoDll.RemoteMediaConnect(address, port, sendPayloadType, recvPayloadTypeChanged, (ushort)codec, application.WebcamId))
                {
                    result = true;
                    if (!wasAnyCodecConnected)
                    {
                        VideoDll.videoPreviewOn(previewHandle, false, application.WebcamId);
                    }
                    codecConnected[codec] = true;
                }
            }
            trace.Trace("RemoteVideoConnection: ConnectVideo {0}", result ? "complete" : "failed");
            return result;
        }

        /// <summary>
        /// The codec flag is cleared whatever the native result is, so a failed native disconnect
        /// still counts the codec as stopped. The preview in the video window is turned off when
        /// the last codec goes.
        /// </summary>
        bool DisconnectVideo(UInt32 codec)
        {
            bool result = false;

            trace.Trace("RemoteVideoConnection: DisconnectVideo({0})", codec);
            if (codec >= 0 && codec < codecConnected.Length && codecConnected[codec])
            {
                result = VideoDll.RemoteMediaDisconnect((ushort)codec);
                codecConnected[codec] = false;
                if (!IsAnyCodecConnected())
                {
                    VideoDll.videoPreviewOff();
                }
            }
            trace.Trace("RemoteVideoConnection: DisconnectVideo {0}", result ? "complete" : "failed");
            return result;
        }

        /// <summary>
        /// Remote video counts as shown exactly when at least one codec is connected.
        /// </summary>
        bool VideoShown()
        {
            return IsAnyCodecConnected();
        }

        /// <summary>
        /// Keeps the saved webcam id if it is still listed; otherwise it switches to the first
        /// listed webcam. A null list clears the id, and an empty list keeps the old id. Example:
        /// saved "B" with webcams "A","C" becomes "A". Returns the list so callers can refresh the
        /// window with it.
        /// </summary>
        Webcam[] UpdateWebcam()
        {
            Webcam[] webcams = VideoDll.WebcamInfo();
            string oldWebcamId = application.WebcamId;
            bool oldWebcamFound = false;
            if (webcams != null)
            {
                foreach (Webcam webcam in webcams)
                {
                    if (webcam.Id == oldWebcamId)
                    {
                        trace.Trace("RemoteVideoConnection: Use saved webcam");
                        oldWebcamFound = true;
                        break;
                    }
                }
                if (!oldWebcamFound && webcams.Length > 0)
                {
                    trace.Trace("RemoteVideoConnection: Saved webcam not found, use first");
                    application.WebcamId = webcams[0].Id;
                }
            }
            else
            {
                trace.Trace("RemoteVideoConnection: No webcam found");
                application.WebcamId = null;
            }
            return webcams;
        }

        /// <summary>
        /// Opens the preview window only once and only while no remote video is shown; during a
        /// video call it opens the native webcam configuration instead and leaves webcamShown
        /// unchanged.
        /// </summary>
        void ShowWebcam()
        {
            if (State != RemoteVideoState.Uninitialized && !webcamShown)
            {
                if (!VideoShown())
                {
                    trace.Trace("RemoteVideoConnection: ShowWebcam");
                    webcamShown = true;
                    Webcam[] webcams = UpdateWebcam();
                    webcamWindow.UpdateWebcams(webcams, application.WebcamId);
                    // The true flag here differs from ConnectVideo, which calls videoPreviewOn
                    // with false for the video window's preview handle.
                    VideoDll.videoPreviewOn(webcamHandle, true, application.WebcamId);
                    webcamWindow.Show();
                    trace.Trace("RemoteVideoConnection: ShowWebcam complete");
                }
                else
                {
                    trace.Trace("RemoteVideoConnection: ShowWebcam configuration");
                    VideoDll.WebcamConfiguration();
                }
            }
        }

        /// <summary>
        /// While remote video is shown the native preview and window are left alone, since the
        /// preview then belongs to the call; webcamShown is cleared in both cases.
        /// </summary>
        void HideWebcam()
        {
            if (State != RemoteVideoState.Uninitialized && webcamShown)
            {
                trace.Trace("RemoteVideoConnection: HideWebcam");
                if (!VideoShown())
                {
                    VideoDll.videoPreviewOff();
                    webcamWindow.Hide();
                    trace.Trace("RemoteVideoConnection: HideWebcam complete");
                }
                else
                {
                    trace.Trace("RemoteVideoConnection: HideWebcam failed (Active video call)");
                }
                webcamShown = false;
            }
        }

        /// <summary>
        /// Switches the preview to the currently selected webcam by stopping it, re-checking the
        /// webcam list and starting it again in the webcam window; it does nothing unless the
        /// preview window is open.
        /// </summary>
        void RestartWebcam()
        {
            if (State != RemoteVideoState.Uninitialized && webcamShown)
            {
                trace.Trace("RemoteVideoConnection: RestartWebcam");
                VideoDll.videoPreviewOff();
                Webcam[] webcams = UpdateWebcam();
                webcamWindow.UpdateWebcams(webcams, application.WebcamId);
                VideoDll.videoPreviewOn(webcamHandle, true, application.WebcamId);
                trace.Trace("RemoteVideoConnection: RestartWebcam complete");
            }
        }

        /// <summary>
        /// Runs when the native library reports changed webcams; the preview restarts only if
        /// UpdateWebcam had to change the selection, otherwise the list in the window is just
        /// refreshed.
        /// </summary>
        void RefreshWebcamList()
        {
            if (State != RemoteVideoState.Uninitialized && webcamShown)
            {
                trace.Trace("RemoteVideoConnection: RefreshWebcamList");
                string oldWebcamId = application.WebcamId;
                Webcam[] webcams = UpdateWebcam();
                if (oldWebcamId != application.WebcamId)
                {
                    trace.Trace("RemoteVideoConnection: RefreshWebcamList - webcam changed");
                    VideoDll.videoPreviewOff();
                    webcamWindow.UpdateWebcams(webcams, application.WebcamId);
                    VideoDll.videoPreviewOn(webcamHandle, true, application.WebcamId);
                }
                else
                {
                    trace.Trace("RemoteVideoConnection: RefreshWebcamList - keep webcam");
                    webcamWindow.UpdateWebcams(webcams, application.WebcamId);
                }
                trace.Trace("RemoteVideoConnection: RefreshWebcamList complete");
            }
        }

        /// <summary>
        /// Sends the native library's own messages to the common trace with a prefix.
        /// </summary>
        void VideoTrace(String message)
        {
            trace.Trace("Video codec: " + message);
        }

        // called on video thread
        void VideoSizeChanged(UInt16 width, UInt16 height, IntPtr panel)
        {
            trace.Trace("RemoteVideoConnection: VideoSizeChanged {0}x{1}", width, height);
            if (!disconnecting)
            {
                videoWindow.SetPanelSize(panel, width, height);
                trace.Trace("RemoteVideoConnection: VideoSizeChanged complete");
            }
            else
            {
                trace.Trace("RemoteVideoConnection: VideoSizeChanged failed (disconnecting)");
            }
        }

        /// <summary>
        /// The panel handle is ignored because the window has a single preview area.
        /// </summary>
        void PreviewSizeChanged(UInt16 width, UInt16 height, IntPtr panel)
        {
            trace.Trace("RemoteVideoConnection: PreviewSizeChanged {0}x{1}", width, height);
            if (!disconnecting)
            {
                videoWindow.SetPreviewSize(width, height);
                trace.Trace("RemoteVideoConnection: PreviewSizeChanged complete");
            }
            else
            {
                trace.Trace("RemoteVideoConnection: PreviewSizeChanged failed (disconnecting)");
            }
        }

        /// <summary>
        /// Native request to show a panel; forwarded to the window unless disconnecting.
        /// </summary>
        void ActivatePanel(IntPtr panel)
        {
            trace.Trace("RemoteVideoConnection: ActivatePanel");
            if (!disconnecting)
            {
                videoWindow.ActivatePanel(panel);
                trace.Trace("RemoteVideoConnection: ActivatePanel complete");
            }
            else
            {
                trace.Trace("RemoteVideoConnection: ActivatePanel failed (disconnecting)");
            }
        }

        void DeactivatePanel(IntPtr panel)
        {
            trace.Trace("RemoteVideoConnection: DeactivatePanel");
            if (!disconnecting)
            {
                videoWindow.DeactivatePanel(panel);
                trace.Trace("RemoteVideoConnection: DeactivatePanel complete");
            }
            else
            {
                trace.Trace("RemoteVideoConnection: DeactivatePanel failed (disconnecting)");
            }
        }

        /// <summary>
        /// Native notice that the webcam set changed; RefreshWebcamList acts only while the preview
        /// window is open.
        /// </summary>
        void WebcamInfoChanged()
        {
            trace.Trace("RemoteVideoConnection: WebcamInfoChanged");
            if (!disconnecting)
            {
                RefreshWebcamList();
                trace.Trace("RemoteVideoConnection: WebcamInfoChanged complete");
            }
            else
            {
                trace.Trace("RemoteVideoConnection: DeactivatePanel failed (disconnecting)");
            }
        }

        /// <summary>
        /// Passes a new monitor id to the native library and caches it only when accepted. An
        /// unchanged id returns true without a native call, and a refusal returns false so the next
        /// report of the same id tries again.
        /// </summary>
        bool MonitorChanged(string id)
        {
            if (id != currentMonitorId)
            {
                trace.Trace("RemoteVideoConnection: MonitorChanged {0}", id);
                if (VideoDll.MonitorChanged(id))
                {
                    currentMonitorId = id;
                    trace.Trace("RemoteVideoConnection: MonitorChanged complete");
                    return true;
                }
                else
                {
                    trace.Trace("RemoteVideoConnection: MonitorChanged not accepted by video codec, try again");
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
    }
}
