/*
 * Keeps one remote media link open for a configured device. It logs into the PBX through a
 * DeviceConnection, finds the device with the configured hardware id, picks the video or collab
 * service by session name, and then opens a RemoteMediaConnection to the phone on a worker thread.
 * SetConfiguration, the reconnect timer and the completion callbacks share a single-slot semaphore
 * as a token: whoever calls Connect must hold it, the worker carries it, and ConnectComplete or
 * ConnectFailed either releases it or passes it straight into the next Connect. A configuration
 * that arrives while a connect is running is parked in TargetConfig and applied when that attempt
 * ends, while lost links, and failed attempts with nothing queued, retry CurrentConfig after a
 * random 20 to 60 second delay. RemoteMediaSessionConfig gives the configurations value equality,
 * and VideoDll declares the native video library entry points.
 */
using pelvovo.Common;
using System;
using System.Collections;
using System.Net.Sockets;
using System.Timers;

namespace pelvovo.RemoteMedia
{
    /// <summary>
    /// Session state machine: Idle, then Connecting, then Connected, and back to Idle through
    /// Disconnecting. The connect work runs on a separate thread, and its callbacks drive the later
    /// state changes.
    /// </summary>
    internal class RemoteMediaSession: IRemoteMediaSession, IRemoteMediaConnectionUser
    {
        /// <summary>
        /// Bounds in milliseconds for the random reconnect delay, passed to Random.Next.
        /// </summary>
        private const int reconnectTimerMinDuration = 20000;
        private const int reconnectTimerMaxDuration = 60000;

        private ITrace Trace;

        /// <summary>
        /// Set by Close before it takes Lock, so a running worker thread sees it at its next abort
        /// check and gives up without waiting.
        /// </summary>
        private bool closing;

        private IDeviceConnection DeviceConnection { get; set; }
        private IRemoteMediaConnection RemoteMediaConnection { get; set; }
        private IRemoteMediaCodec Codec { get; set; }

        private string Name { get; set; }

        /// <summary>
        /// The configuration in use or last attempted; Disconnect resets it to all nulls, while
        /// ConnectFailed and ConnectionLost keep it so that the reconnect timer can retry it.
        /// </summary>
        public RemoteMediaSessionConfig CurrentConfig { get; set; }
        /// <summary>
        /// A configuration queued while a connect held the token; null means nothing is queued, and
        /// it is consumed by ConnectComplete or ConnectFailed.
        /// </summary>
        public RemoteMediaSessionConfig TargetConfig { get; set; }

        private RemoteMediaSessionState State { get; set; }

        private System.Threading.Thread connectThread;
        /// <summary>
        /// One token: only its holder may run Connect or Disconnect, so two connect attempts never
        /// overlap.
        /// </summary>
        private System.Threading.Semaphore connectSemaphore;
        private System.Timers.Timer reconnectTimer;

        private System.Random random;

        /// <summary>
        /// Lock serializes SetConfiguration, Close and ConnectionLost; ConfigLock is held only
        /// briefly around reads and writes of the two configurations, because the worker thread
        /// touches them too.
        /// </summary>
        private object Lock { get; set; }
        private object ConfigLock { get; set; }

        public RemoteMediaSession(string name, IRemoteMediaCodec codec, ITrace trace)
        {
            Name = name;
            Trace = trace;
            DeviceConnection = null;
            RemoteMediaConnection = null;
            Codec = codec;
            State = RemoteMediaSessionState.Idle;

            closing = false;

            CurrentConfig = new RemoteMediaSessionConfig(null, null, null, null, null);
            TargetConfig = null;

            connectThread = null;
            connectSemaphore = new System.Threading.Semaphore(1, 1);

            reconnectTimer = null;

            random = new Random();

            Lock = new object();
            ConfigLock = new object();
        }

        /// <summary>
        /// Applies new settings now when the token is free within 50 ms, and otherwise queues them
        /// for the running attempt to pick up when it ends.
        /// </summary>
        void IRemoteMediaSession.SetConfiguration(string url, string proxy, string user, string password, string deviceId)
        {
            lock (Lock)
            {
                Trace.Trace("RemoteMediaSession({0}): SetConfiguration({1},{2},{3},{4},{5})", Name, url, proxy, user, string.IsNullOrEmpty(password) ? "" : "*", deviceId);

                RemoteMediaSessionConfig config = new RemoteMediaSessionConfig(url, proxy, user, password, deviceId);
                bool apply;

                lock (ConfigLock)
                {
                    // Once a configuration is queued, later calls only overwrite it, even if they
                    // match CurrentConfig. For example, queuing B while A connects and then
                    // setting A again leaves A queued, so A is torn down and connected again.
                    if (TargetConfig != null)
                    {
                        // A SetConfiguration is already pending (and not yet applied) - update TargetConfig only
                        Trace.Trace("RemoteMediaSession({0}): SetConfiguration - update queued configuration TargetConfig={1}", Name, TargetConfig != null);
                        TargetConfig = config;
                        apply = false;
                    }
                    else if (config != CurrentConfig)
                    {
                        // Taking the token here makes this thread its owner; it then either hands
                        // the token to Connect or releases it below.
                        if (connectSemaphore.WaitOne(50))
                        {
                            // Configuration has changed (new configuration is not equal current configuration) - update CurrentConfig and apply configuration
                            CurrentConfig = config;
                            apply = true;
                        }
                        else
                        {
                            // A Connect or Disconnect is running - write new configuration to TargetConfig and handle it later
                            Trace.Trace("RemoteMediaSession({0}): SetConfiguration - queue configuration", Name);
                            TargetConfig = config;
                            apply = false;
                        }
                    }
                    else
                    {
                        // Configuration is already up to date - nothing more to do
                        Trace.Trace("RemoteMediaSession({0}): SetConfiguration - complete (unchanged)", Name);
                        apply = false;
                    }
                }

                if (apply)
                {
                    // Apply new configuration now
                    Trace.Trace("RemoteMediaSession({0}): SetConfiguration - apply new configuration", Name);

                    // The timer is stopped first so that a pending retry cannot start Connect with
                    // the old settings once the token is released.
                    StopReconnectTimer();
                    Disconnect();

                    // An invalid configuration leaves the session Idle with the all-null
                    // CurrentConfig that Disconnect left behind, so no reconnect timer will run.
                    if (config.IsValid)
                    {
                        Connect(config);
                    }
                    else
                    {
                        connectSemaphore.Release();
                    }

                    Trace.Trace("RemoteMediaSession({0}): SetConfiguration - complete", Name);
                }
            }
        }

        /// <summary>
        /// Tears down any link and waits for a running connect attempt to end before returning.
        /// </summary>
        void IRemoteMediaSession.Close()
        {
            closing = true;

            lock (Lock)
            {
                Trace.Trace("RemoteMediaSession({0}): Close", Name);

                if (State != RemoteMediaSessionState.Idle)
                {
                    // Marking Disconnecting before waiting makes the worker's abort checks stop
                    // the attempt early.
                    State = RemoteMediaSessionState.Disconnecting;
                    // Blocks with no timeout until the worker hands back the token through
                    // ConnectComplete or ConnectFailed.
                    connectSemaphore.WaitOne();
                    Disconnect();
                    connectSemaphore.Release();
                }

                Trace.Trace("RemoteMediaSession({0}): Closed", Name);
            }
        }

        /// <summary>
        /// Every caller in this class holds the token; it does nothing when already Idle.
        /// </summary>
        public void Disconnect()
        {
            if (State != RemoteMediaSessionState.Idle)
            {
                Trace.Trace("RemoteMediaSession({0}): Disconnect", Name);

                StopReconnectTimer();

                State = RemoteMediaSessionState.Disconnecting;

                Trace.Trace("RemoteMediaSession({0}): Disconnect - close connections", Name);
                // The phone link is closed before the PBX link, and the codec channels are deleted
                // after both.
                if (RemoteMediaConnection != null)
                {
                    // Close RemoteMediaConnection first so that remote browser gets a Bye and can free resources
                    RemoteMediaConnection.Close();
                    RemoteMediaConnection = null;
                }
                if (DeviceConnection != null)
                {
                    DeviceConnection.Close();
                    DeviceConnection = null;
                }

                Trace.Trace("RemoteMediaSession({0}): Disconnect - close channels", Name);
                Codec.DeleteChannels();

                lock (ConfigLock)
                {
                    // Resetting to empty means that a later SetConfiguration with the same values
                    // as before still counts as a change and reconnects.
                    CurrentConfig = new RemoteMediaSessionConfig(null, null, null, null, null);
                }

                State = RemoteMediaSessionState.Idle;

                Trace.Trace("RemoteMediaSession({0}): Disconnected", Name);
            }
        }
        /// <summary>
        /// The caller must hold the token. It passes to the new worker thread on success and is
        /// released before the throw when the session is not Idle.
        /// </summary>
        public void Connect(RemoteMediaSessionConfig config)
        {
            Trace.Trace("RemoteMediaSession({0}): Connect url={1} user={2} device={3}", Name, config.Url, config.User, config.DeviceId);

            lock (ConfigLock)
            {
                // A copy is stored so that later changes to the caller's object cannot alter the
                // active configuration.
                CurrentConfig = new RemoteMediaSessionConfig(config);
            }

            if (State == RemoteMediaSessionState.Idle)
            {
                State = RemoteMediaSessionState.Connecting;
                connectThread = new System.Threading.Thread(new System.Threading.ThreadStart(ConnectWorker));
                connectThread.Start();
            }
            else
            {
                connectSemaphore.Release();
                throw new InvalidOperationException("Wrong state: " + State);
            }
        }

        /// <summary>
        /// Runs on the worker thread at the end of a successful attempt, while the token is still
        /// held.
        /// </summary>
        public void ConnectComplete()
        {
            Trace.Trace("RemoteMediaSession({0}): ConnectComplete", Name);

            State = RemoteMediaSessionState.Connected;

            RemoteMediaSessionConfig config = null;
            lock (ConfigLock)
            {
                if (TargetConfig != null)
                {
                    config = TargetConfig;
                    TargetConfig = null;
                }
            }

            // If the session is closing, any queued configuration is dropped and only the token is
            // released.
            if (config != null && !closing)
            {
                Trace.Trace("RemoteMediaSession({0}): ConnectComplete - apply queued config now {1}", Name, config);
                // The link that was just opened is torn down so that the queued settings replace
                // it; Connect keeps the token.
                Disconnect();
                if (config.IsValid)
                {
                    Connect(config);
                }
                else
                {
                    connectSemaphore.Release();
                }
            }
            else
            {
                connectSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs on the worker thread when an attempt fails or aborts; the worker has already closed
        /// any RemoteMediaConnection before it calls this.
        /// </summary>
        public void ConnectFailed(string message)
        {
            Trace.Trace("RemoteMediaSession({0}): ConnectFailed ({1})", Name, message);

            if (DeviceConnection != null)
            {
                DeviceConnection.Close();
                DeviceConnection = null;
            }

            State = RemoteMediaSessionState.Idle;

            RemoteMediaSessionConfig config = null;
            lock (ConfigLock)
            {
                if (TargetConfig != null)
                {
                    config = TargetConfig;
                    TargetConfig = null;
                }
            }

            // A queued configuration is applied at once without Disconnect, because the state is
            // already Idle; in that path no reconnect timer is started.
            if (config != null && !closing)
            {
                Trace.Trace("RemoteMediaSession({0}): ConnectFailed - apply queued config now {1}", Name, config);
                if (config.IsValid)
                {
                    Connect(config);
                }
                else
                {
                    connectSemaphore.Release();
                }
            }
            else
            {
                // With nothing queued, the same CurrentConfig is retried later unless the session
                // is closing.
                if (!closing) {
                    StartReconnectTimer();
                }
                connectSemaphore.Release();
            }
        }

        /// <summary>
        /// Called when the media link drops while Connected. No token is taken because no connect
        /// attempt owns the session at that point; Lock keeps it apart from SetConfiguration and
        /// Close, and a link they already closed is left to them.
        /// </summary>
        public void ConnectionLost()
        {
            lock (Lock)
            {
                Trace.Trace("RemoteMediaSession({0}): ConnectionLost", Name);

                // The Connected state may have changed between the Closed callback and taking
                // Lock, for example by a Disconnect from SetConfiguration; in that case the
                // teardown is left to that code.
                if (State != RemoteMediaSessionState.Connected)
                {
                    return;
                }

                if (RemoteMediaConnection != null)
                {
                    // Close RemoteMediaConnection first so that remote browser gets a Bye and can free its resources
                    RemoteMediaConnection.Close();
                    RemoteMediaConnection = null;
                }

                if (DeviceConnection != null)
                {
                    DeviceConnection.Close();
                    DeviceConnection = null;
                }

                Codec.DeleteChannels();

                State = RemoteMediaSessionState.Idle;

                // CurrentConfig is kept, so the timer reconnects with the same settings.
                if (!closing)
                {
                    StartReconnectTimer();
                }
            }
        }

        /// <summary>
        /// Thread body started by Connect that holds the token. Every exit path ends in
        /// ConnectFailed or ConnectComplete, which settle the token. Between the slow steps it
        /// checks for Disconnecting or closing and aborts.
        /// </summary>
        public void ConnectWorker()
        {
            if (State == RemoteMediaSessionState.Disconnecting || closing)
            {
                ConnectFailed("aborted");
                return;
            }

            State = RemoteMediaSessionState.Connecting;

            // Connect to PBX
            Trace.Trace("RemoteMediaSession({0}): Connect to PBX url={1}", Name, CurrentConfig.Url);
            DeviceConnection = new DeviceConnection(Trace);
            // On failure, ConnectFailed closes this DeviceConnection.
            if (!DeviceConnection.Connect(CurrentConfig.Url, CurrentConfig.User, CurrentConfig.Password, CurrentConfig.Proxy))
            {
                ConnectFailed("connection to PBX failed");
                return;
            }

            if (State == RemoteMediaSessionState.Disconnecting || closing)
            {
                ConnectFailed("aborted");
                return;
            }

            Trace.Trace("RemoteMediaSession({0}): get local addresses", Name);

            string localAddress = DeviceConnection.LocalAddress;
            ArrayList localAddresses = new ArrayList();
            if (!string.IsNullOrWhiteSpace(localAddress))
            {
                localAddresses.Add(localAddress);
            }
            System.Net.NetworkInformation.NetworkInterface[] interfaces;
            try {
                interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            } catch (System.Net.NetworkInformation.NetworkInformationException) {
                ConnectFailed("NetworkInformationException");
                return;
            }
            if (interfaces != null) {
                for (int i = 0; i < interfaces.Length; i++) {
                    if (interfaces[i].OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        System.Net.NetworkInformation.IPInterfaceProperties ipProps = interfaces[i].GetIPProperties();
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addr in ipProps.UnicastAddresses)
                        {
                            if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                string address = addr.Address.ToString();
                                if (!string.IsNullOrWhiteSpace(address)
                                    && address != "127.0.0.1" && address != "0.0.0.0"
                                    && !localAddresses.Contains(address))
                                {
                                    localAddresses.Add(address);
                                }
                            }
                        }
                    }
                }
            }
            string[] addresses = (string[])localAddresses.ToArray(typeof(string));

            string log = "";
            foreach (string address in addresses)
            {
                log += string.Format("{0}{1}{2}{3}", string.IsNullOrWhiteSpace(log) ? "" : ", ", address != localAddress ? "(" : "", address, address != localAddress ? ")" : "");
            }
            Trace.Trace("RemoteMediaSession({0}): local addresses: {1}", Name, log);

            // The codec receives both the PBX-facing address and the full candidate list.
            Codec.LocalAddress = localAddress;
            Codec.LocalAddresses = addresses;

            if (State == RemoteMediaSessionState.Disconnecting || closing)
            {
                ConnectFailed("aborted");
                return;
            }

            Trace.Trace("RemoteMediaSession({0}): get devices", Name);
            Device[] devices = DeviceConnection.Devices;

            if (State == RemoteMediaSessionState.Disconnecting || closing)
            {
                ConnectFailed("aborted");
                return;
            }

            if (devices == null)
            {
                ConnectFailed("no devices found");
                return;
            }

            Device device = null;
            Service service = null;
            // The first device whose HardwareId matches is used. Any session name other than
            // "video" or "collab" leaves the service null, so the check further down fails.
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i].HardwareId == CurrentConfig.DeviceId)
                {
                    device = devices[i];
                    if (Name == "video")
                    {
                        service = device.RemoteVideoService;
                        break;
                    }
                    else if (Name == "collab")
                    {
                        service = device.RemoteCollabService;
                        break;
                    }
                    break;
                }
            }
            if (device == null)
            {
                ConnectFailed("device " + CurrentConfig.DeviceId + " not found");
                return;
            }

            // Check if device has a registration at iPBX
            if (string.IsNullOrWhiteSpace(device.Address))
            {
                ConnectFailed("No registration at device " + CurrentConfig.DeviceId);
                return;
            }

            // Check if service is supported (available and licensed)
            if (service == null)
            {
                ConnectFailed(string.Format("Not supported or unlicensed on device {0} (addr={1} product={2} version={3})", CurrentConfig.DeviceId, device.Address, device.Product, device.Version));
                return;
            }

            // Connect to phone
            Trace.Trace("RemoteMediaSession({0}): Connect to phone", Name);
            bool https = ((CurrentConfig.Url.StartsWith("wss://") || device.HttpPort == 0) && device.HttpsPort != 0);
            RemoteMediaConnection = new RemoteMediaConnection(Name, this, Codec, Trace);
            // Auth answers only while the state is Connecting and DeviceConnection is set, so the
            // PBX link stays open until this Connect returns.
            bool success = RemoteMediaConnection.Connect(device, service, https, null, null, CurrentConfig.Proxy);
            // The PBX link is no longer needed after the phone connect, whether it succeeded or
            // not.
            if (DeviceConnection != null)
            {
                DeviceConnection.Close();
                DeviceConnection = null;
            }

            if (!success)
            {
                Trace.Trace("RemoteMediaSession({0}): websocket error. Close RemoteMediaConnection", Name);
                RemoteMediaConnection.Close();
                RemoteMediaConnection = null;
                ConnectFailed("websocket error");
                return;
            }

            // An abort that arrives after a successful connect still closes the new link, so Close
            // or a queued change does not inherit an open link.
            if (State == RemoteMediaSessionState.Disconnecting || closing)
            {
                Trace.Trace("RemoteMediaSession({0}): aborted. Close RemoteMediaConnection", Name);
                RemoteMediaConnection.Close();
                RemoteMediaConnection = null;
                ConnectFailed("aborted");
                return;
            }

            ConnectComplete();
        }

        /// <summary>
        /// Stops and drops any pending retry; callable when no timer exists.
        /// </summary>
        private void StopReconnectTimer()
        {
            Trace.Trace("RemoteMediaSession({0}): StopReconnectTimer", Name);
            if (reconnectTimer != null)
            {
                reconnectTimer.Stop();
                reconnectTimer = null;
            }
        }

        /// <summary>
        /// Replaces any existing timer, so only one retry is ever pending.
        /// </summary>
        private void StartReconnectTimer()
        {
            if (reconnectTimer != null)
            {
                reconnectTimer.Stop();
                reconnectTimer = null;
            }

            if (State != RemoteMediaSessionState.Disconnecting)
            {
                // The upper bound is exclusive, so the delay ranges from 20000 to 59999 ms; the
                // randomness spreads out retries.
                int duration = random.Next(reconnectTimerMinDuration, reconnectTimerMaxDuration);
                Trace.Trace("RemoteMediaSession({0}): StartReconnectTimer {1}ms", Name, duration);
                reconnectTimer = new System.Timers.Timer();
                reconnectTimer.Elapsed += new System.Timers.ElapsedEventHandler(reconnectTimer_Elapsed);
                reconnectTimer.Interval = duration;
                reconnectTimer.Start();
            }
            else
            {
                Trace.Trace("RemoteMediaSession({0}): StartReconnectTimer failed (disconnecting)", Name);
            }
        }

        /// <summary>
        /// Raised on a thread pool thread; the timer is dropped first so that it does not fire
        /// again.
        /// </summary>
        private void reconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Trace.Trace("RemoteMediaSession({0}): reconnectTimer_Elapsed", Name);

            StopReconnectTimer();

            if (State != RemoteMediaSessionState.Disconnecting && !closing)
            {
                // Blocks until the token is free, then hands it to Connect, which retries
                // CurrentConfig.
                connectSemaphore.WaitOne();
                Connect(CurrentConfig);
            }
        }

        /// <summary>
        /// Callback from RemoteMediaConnection when its link closes; only a drop while Connected
        /// counts as a lost connection.
        /// </summary>
        void IRemoteMediaConnectionUser.Closed()
        {
            Trace.Trace("IRemoteMediaConnectionUser({0}): Closed", State);

            if (State == RemoteMediaSessionState.Connected)
            {
                ConnectionLost();
            }
        }

        /// <summary>
        /// Forwards an authentication challenge from the phone link to the PBX connection, and
        /// refuses it outside a connect attempt.
        /// </summary>
        bool IRemoteMediaConnectionUser.Auth(string hw, string reg, string realm, string nonce, string path, ref string username, ref string cnonce, ref string digest)
        {
            if (State != RemoteMediaSessionState.Connecting)
            {
                return false;
            }

            if (DeviceConnection != null)
            {
                return DeviceConnection.Auth(hw, reg, realm, nonce, path, ref username, ref cnonce, ref digest);
            }

            Trace.Trace("DeviceConnection is null");
            return false;
        }
    }
    /// <summary>
    /// Value holder for the five connection settings, compared field by field.
    /// </summary>
    internal class RemoteMediaSessionConfig
    {
        public RemoteMediaSessionConfig(string url, string proxy, string user, string password, string deviceId)
        {
            Url = url;
            Proxy = proxy;
            User = user;
            Password = password;
            DeviceId = deviceId;
        }

        public RemoteMediaSessionConfig(RemoteMediaSessionConfig other)
            : this(other.Url, other.Proxy, other.User, other.Password, other.DeviceId)
        {
        }

        /// <summary>
        /// All five strings, the password included, must match; a non-config object or null gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj != null && obj is RemoteMediaSessionConfig)
            {
                RemoteMediaSessionConfig other = (RemoteMediaSessionConfig)obj;
                result = Url == other.Url && Proxy == other.Proxy && User == other.User && Password == other.Password && DeviceId == other.DeviceId;
            }

            return result;
        }

        public override int GetHashCode()
        {
            return Url.GetHashCode() + Proxy.GetHashCode() + User.GetHashCode() + Password.GetHashCode() + DeviceId.GetHashCode();
        }

        /// <summary>
        /// Two nulls or the same reference are equal, and exactly one null is unequal; otherwise
        /// the comparison falls back to Equals.
        /// </summary>
        public static bool operator ==(RemoteMediaSessionConfig a, RemoteMediaSessionConfig b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(RemoteMediaSessionConfig a, RemoteMediaSessionConfig b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The password shows only as "*" or as empty, so it never reaches the trace.
        /// </summary>
        public override string ToString()
        {
            return string.Format("({0},{1},{2},{3},{4})", Url, Proxy, User, string.IsNullOrEmpty(Password) ? "" : "*", DeviceId);
        }

        public string Url { get; set; }
        public string Proxy { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }

        /// <summary>
        /// The proxy is optional; the URL, user, password and device id must each be non-blank.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Url) && !string.IsNullOrWhiteSpace(User) && !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(DeviceId);
            }
        }
    }
    /// <summary>
    /// Type and module name pair, as held by a device's remote video and collab services.
    /// </summary>
    public class Service
    {

        public Service(string type, string moduleName)
        {
            Type = type;
            ModuleName = moduleName;
        }

        public Service() : this(null, null)
        {
        }

        public string Type { get; set; }
        public string ModuleName { get; set; }

        public override string ToString()
        {
            return string.Format("Service(Type={0}, ModuleName={1})", Type, ModuleName);
        }
    }
    /// <summary>
    /// P/Invoke declarations for the native Video.dll using the cdecl convention; boolean results
    /// are marshaled as one byte.
    /// </summary>
    class VideoDll
    {
        /// <summary>
        /// The trace text is marshaled as an ANSI string, while most string parameters below use
        /// UTF-16.
        /// </summary>
        public delegate void TraceDelegate([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] String message);

        public delegate void SizeChangedDelegate(UInt16 width, UInt16 height, IntPtr pannel);
        public delegate void ActivatePanelDelegate(IntPtr panel);
        public delegate void DeactivatePanelDelegate(IntPtr panel);

        public delegate void WebcamInfoChangedDelegate();

        public delegate void NatMappingChangedDelegate();

        /// <summary>
        /// Takes the preview panel, four panel handles, the callback delegates, and the certificate
        /// and key bytes with their lengths.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool Init(IntPtr preview_panel, IntPtr panel0, IntPtr panel1, IntPtr panel2, IntPtr panel3, TraceDelegate trace, SizeChangedDelegate size_changed, SizeChangedDelegate preview_size_changed, ActivatePanelDelegate activate_panel, DeactivatePanelDelegate deactivate_panel, WebcamInfoChangedDelegate webcam_info_changed, NatMappingChangedDelegate nat_mapping_changed, byte[] cert, int clen, byte[] key, int klen);

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void Close();

        /// <summary>
        /// Returns the new channel id through channel; the addresses array is passed with its
        /// count.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool RemoteMediaChannel([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string stun_server, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string turn_server, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string turn_username, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string turn_password, string[] addresses, int address_count, UInt16 min_port, UInt16 max_port, UInt16 recvH264PayloadType, UInt16 recvVp8PayloadType, out UInt16 channel, ref object result);

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool RemoteMediaDelete(UInt16 channel);

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool RemoteMediaDeleteAll();

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool RemoteMediaConnect(UInt16 channel, int webcamInd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.LPWStr)]  string[] webcamsId, int webcam_count, ref object channels, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool iceControlling);

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool RemoteMediaDisconnect(UInt16 channel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool reconnect, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool iceResuse);

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void WebcamConfiguration();

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void VideoConfiguration();

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool MonitorChanged([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string id);

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void videoPreviewOn(IntPtr hwnd, bool config, int webcamInd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.LPWStr)]  string[] webcamsId, int webcam_count);

        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void videoPreviewOff();

        /// <summary>
        /// Native form of WebcamInfo, which returns its result as a variant object; the public
        /// overload below unpacks it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Video.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        static extern void WebcamInfo([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] out object result);
        /// <summary>
        /// Turns each inner array of at least two strings into a Webcam and skips any other
        /// entries. Returns null rather than an empty array when the native call gives no result.
        /// </summary>
        public static Webcam[] WebcamInfo()
        {
            ArrayList webcam = new ArrayList();
            object result;
            WebcamInfo(out result);
            if (result != null)
            {
                object[] array = (object[])result;
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] is System.Array)
                    {
                        Object[] info = (Object[])array[i];
                        if (info.Length >= 2)
                        {
                            webcam.Add(new Webcam((String)info[0], (String)info[1]));
                        }
                    }
                }
                return (Webcam[])webcam.ToArray(typeof(Webcam));
            }
            return null;
        }
    }
}
