/*
 * Connects a native collaboration library (CollaborationDll) to the app-sharing preview window,
 * the video and webcam windows and the owning user object. The constructor passes window handles
 * and callback delegates to the library's Init. From then on the library calls back into
 * ApplicationInfoChanged, ParticipantInfoChanged, NatMappingChanged and ShowCollaborationDel,
 * while the IRemoteMediaCodec methods create, connect, disconnect and delete media channels under
 * Lock. The set of connected codecs decides whether the sharing window stays up: it is shown when
 * the library asks for it, and it is hidden and reset once the last codec disconnects without
 * reconnect. When the library returns no application or participant list, a one-shot two-second
 * timer retries the update, and Close shuts the library down, unsubscribes from network changes
 * and ends any myHookController process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows.Interop;
using myPBXwrap;
using pelvovo.Common;

namespace pelvovo.RemoteMedia
{
    /// <summary>
    /// Implements three interfaces on one object: media channel control for the call layer,
    /// callbacks from the preview window, and show, hide and share commands. All three reach the
    /// same native library state, and Initialized guards most library calls; only Close sets it
    /// back to false.
    /// </summary>
    class RemoteCollaborationCodec : IRemoteMediaCodec, ICollaborationPreviewUser, ICollaboration
    {
        private const ushort DEFAULT_PAYLOAD_TYPE = 5000;
        /// <summary>
        /// Lower and upper bounds of the port range passed to CollaborationDll.RemoteMediaChannel
        /// with each channel request.
        /// </summary>
        private const ushort RTP_PORT_MIN = 60000;
        private const ushort RTP_PORT_MAX = 60100;

        /// <summary>
        /// Receives restart requests and holds the current application and participant selection;
        /// -1 in each of its six selection fields means nothing is selected.
        /// </summary>
        private ICollaborationUser User { get; set; }
        private ICollaborationPreview AppSharingWindow { get; set; }
        private IVideoDisplay VideoWindow { get; set; }
        private IWebcamPreview WebcamWindow { get; set; }
        private ITrace Trace { get; set; }
        private ITranslation Translator { get; set; }
        private bool Initialized { get; set; }
        private bool updatingApps { get; set; }
        private bool updatingParticipants { get; set; }
        private bool TestMode { get; set; }
        private bool CollaborationShown { get; set; }
        /// <summary>
        /// Codec numbers whose RemoteMediaConnect succeeded. Because it is a set, connecting the
        /// same codec twice counts once, and its size decides whether the sharing window is kept or
        /// hidden.
        /// </summary>
        private System.Collections.Generic.HashSet<uint> ConnectedCodecs = new System.Collections.Generic.HashSet<uint>();
        private int ConnectedCodecCount { get { return ConnectedCodecs.Count; } }
        private bool IsAnyCodecConnected { get { return ConnectedCodecCount > 0; } }
        private string LocalAddress { get; set; }
        private string[] LocalAddresses { get; set; }
        /// <summary>
        /// Serializes the IRemoteMediaCodec entry points; the library callbacks and the
        /// ICollaboration methods do not take it themselves.
        /// </summary>
        private object Lock { get; set; }
        private System.Net.NetworkInformation.NetworkAddressChangedEventHandler NetworkAddressChangedHandler { get; set; }
        /// <summary>
        /// Kept in fields so the delegate objects handed to the native Init stay referenced by this
        /// instance while the library can still call them, since a delegate referenced only from
        /// native code may be collected by the garbage collector.
        /// </summary>
        private CollaborationDll.TraceDelegate TraceDelegate;
        private CollaborationDll.ApplicationInfoChangedDelegate ApplicationInfoChangedDelegate;
        private CollaborationDll.translateStringDelegate translateStringDelegate;
        private CollaborationDll.ParticipantInfoChangedDelegate ParticipantInfoChangedDelegate;
        private CollaborationDll.NatMappingChangedDelegate NatMappingChangedDelegate;
        private CollaborationDll.ShowCollaborationDelegate ShowCollaborationDelegate;

        /// <summary>
        /// One-shot retry timers. Each elapsed handler stops and nulls its timer before re-running
        /// the update, and while a timer exists it also blocks a fresh update. Each timer has its
        /// own lock object.
        /// </summary>
        private System.Timers.Timer partTimer;
        private object partTimerLock = new object();
        private System.Timers.Timer appsTimer;
        private object appsTimerLock = new object();
        /// <summary>
        /// Last list returned by the library, which can be null after a fetch that returned
        /// nothing; ShareApplication treats non-null as ready, and deleteIcons uses it to find the
        /// icon files.
        /// </summary>
        private Application[] applications;
        /// <summary>
        /// Filled by GetHandles on the preview window before Init and passed to it. VideoHandles
        /// holds the video window at index 0 and the webcam window at index 1.
        /// </summary>
        private IntPtr iconHandle = IntPtr.Zero;
        private IntPtr thumbnailHandle = IntPtr.Zero;
        private IntPtr previewHandle = IntPtr.Zero;
        private IntPtr[] VideoHandles = { IntPtr.Zero, IntPtr.Zero };

        /// <summary>
        /// Resets the user's selection to -1, collects window handles, wraps the callbacks in
        /// delegates and initializes the native library; a null certificate or key is passed with
        /// length 0. On success it subscribes to network address changes and starts the hook
        /// process on a background worker, so the constructor does not wait for the process lookup
        /// and launch. On failure Initialized stays false, and RemoteMediaChannel and
        /// RemoteMediaDelete then report wrong state.
        /// </summary>
        public RemoteCollaborationCodec(ICollaborationUser user, ICollaborationPreview appSharingWindow, IVideoDisplay videoWindow, IWebcamPreview webcamWindow, ITrace trace, byte[] certificate, byte[] key, ITranslation translator)
        {
            User = user;
            Translator = translator;
            AppSharingWindow = appSharingWindow;
            VideoWindow = videoWindow;
            WebcamWindow = webcamWindow;
            Trace = trace;
            TestMode = false;
            User.ApplicationInd = -1;
            User.ApplicationId = -1;
            User.SelectedIndex = -1;
            User.ParticipantConf = -1;
            User.ParticipantId = -1;
            User.SelectedPartIndex = -1;
            // VideoHandles must be filled before Init because the whole array is handed to the
            // library along with the other handles.
            videoWindow.GetMainHandle(out VideoHandles[0]);
            webcamWindow.GetMainHandle(out VideoHandles[1]);
            CollaborationShown = false;
            updatingApps = false;
            updatingParticipants = false;
            ConnectedCodecs.Clear();
            Lock = new object();
            TraceDelegate = new CollaborationDll.TraceDelegate(CollaborationTrace);
            ApplicationInfoChangedDelegate = new CollaborationDll.ApplicationInfoChangedDelegate(ApplicationInfoChanged);
            ParticipantInfoChangedDelegate = new CollaborationDll.ParticipantInfoChangedDelegate(ParticipantInfoChanged);
            translateStringDelegate = new CollaborationDll.translateStringDelegate(translateString);
            NatMappingChangedDelegate = new CollaborationDll.NatMappingChangedDelegate(NatMappingChanged);
            ShowCollaborationDelegate = new CollaborationDll.ShowCollaborationDelegate(ShowCollaborationDel);
            Trace.Trace("RemoteCollaborationCodec: Initialize collaboration library");
            // GetHandles fills the three handle fields, which Init reads on the next line, so this
            // call must come first.
            AppSharingWindow.GetHandles(out previewHandle, out iconHandle, out thumbnailHandle);
            Initialized = CollaborationDll.Init(previewHandle, iconHandle, thumbnailHandle, VideoHandles, TraceDelegate,
                                                ApplicationInfoChangedDelegate,
                                                ParticipantInfoChangedDelegate,
                                                translateStringDelegate,
                                                certificate, certificate == null ? 0 : certificate.Length,
                                                key, key == null ? 0 : key.Length,
                                                NatMappingChangedDelegate,
                                                ShowCollaborationDelegate);
            if (Initialized)
            {
                // The handler instance is kept in a property so Close can remove exactly this
                // delegate from the static NetworkChange event.
                NetworkAddressChangedHandler = new NetworkAddressChangedEventHandler(NetworkAddressChanged);
                NetworkChange.NetworkAddressChanged += NetworkAddressChangedHandler;
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(initHookProcessThread);
                worker.RunWorkerAsync();
            }
            Trace.Trace("RemoteCollaborationCodec: Initialize collaboration library - {0}", Initialized ? "OK" : "FAILED");
        }

        /// <summary>
        /// Stops and drops the application retry timer under appsTimerLock. Monitor.Enter with
        /// lockTaken lets the finally block release the lock only if it was actually acquired. With
        /// no timer running it does nothing.
        /// </summary>
        private void stopAppsTimer()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(appsTimerLock, ref lockTaken);

                if (appsTimer != null)
                {
                    Trace.Trace("RemoteCollaborationCodec: Stop application timer");
                    appsTimer.Stop();
                    appsTimer = null;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(appsTimerLock);
                }
            }
        }

        /// <summary>
        /// Creates the retry timer only when none exists, so repeated failures within two seconds
        /// schedule one retry, not several. AutoReset keeps its default, and the handler's
        /// stopAppsTimer call is what makes the timer fire only once.
        /// </summary>
        private void startAppsTimer()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(appsTimerLock, ref lockTaken);

                if(appsTimer == null)
                {
                    Trace.Trace("RemoteCollaborationCodec: Start apps timer");
                    appsTimer = new System.Timers.Timer();
                    appsTimer.Elapsed += handleAppsTimer;
                    appsTimer.Interval = 2000;
                    appsTimer.Start();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(appsTimerLock);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It clears the timer before calling ApplicationInfoChanged
        /// because that method refuses to update while appsTimer is non-null. If the fetch fails
        /// again, a new timer is started, so retries repeat every two seconds until a list arrives
        /// or the window is no longer shown.
        /// </summary>
        private void handleAppsTimer(object source, ElapsedEventArgs e)
        {
            Trace.Trace("RemoteCollaborationCodec: Apps timer elapsed");
            stopAppsTimer();
            ApplicationInfoChanged();
        }

        /// <summary>
        /// Same pattern as stopAppsTimer, applied to the participant retry timer and without
        /// tracing.
        /// </summary>
        private void stopPartTimer()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(partTimerLock, ref lockTaken);

                if (partTimer != null)
                {
                    partTimer.Stop();
                    partTimer = null;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(partTimerLock);
                }
            }
        }

        /// <summary>
        /// Starts the participant retry timer once; a second call while it exists is ignored.
        /// </summary>
        private void startPartTimer()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(partTimerLock, ref lockTaken);
                if(partTimer == null) {
                    partTimer = new System.Timers.Timer();
                    partTimer.Elapsed += handlePartTimer;
                    partTimer.Interval = 2000;
                    partTimer.Start();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(partTimerLock);
                }
            }
        }

        /// <summary>
        /// Nulls partTimer first because ParticipantInfoChanged skips the list update while
        /// partTimer is set; the zero id and conference are not read on the list path.
        /// </summary>
        private void handlePartTimer(object source, ElapsedEventArgs e)
        {
            Trace.Trace("RemoteCollaborationCodec: Participant timer elapsed");
            stopPartTimer();
            ParticipantInfoChanged(0,0,true);
        }
   
        /// <summary>
        /// Only logs the exit; nothing restarts the process. It fires only for a process this class
        /// started, since EnableRaisingEvents is set on that Process object.
        /// </summary>
        private void hookProcess_Exited(object sender, EventArgs e)
        {
            Process proc = sender as Process;
            if (proc != null)
            {
                Trace.Trace("myHookController exited with code:{0} ", proc.ExitCode);
            }
            else
            {
                Trace.Trace("myHookController exited");
            }
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It starts myHookController.exe from the application
        /// base directory unless a process with that name is already running. A missing file or a
        /// failed start is traced and not reported any further.
        /// </summary>
        private void initHookProcessThread(object sender, DoWorkEventArgs e)
        {
            Trace.Trace("RemoteCollaborationCodec: starting hook process " + AppDomain.CurrentDomain.BaseDirectory);
            Process[] runningController = Process.GetProcessesByName("myHookController");
            // GetProcessesByName matches any running process with that name on the machine, not
            // only one started by this object.
            if (runningController.Count() == 0)
            {
                Process hookController = new Process();
                hookController.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "myHookController.exe";
                hookController.StartInfo.Arguments = "";
                hookController.StartInfo.UseShellExecute = true;
                hookController.EnableRaisingEvents = true;
                hookController.Exited += hookProcess_Exited;
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "myHookController.exe"))
                {
                    try
                    {
                        if (hookController.Start())
                        {
                            Trace.Trace("RemoteCollaborationCodec: HookController Started!");
                        }
                    }
                    catch(Exception ex)
                    {
                        Trace.Trace("RemoteCollaborationCodec: HookController failed to Start Ex= " + ex.Message);
                    }
                }
                else
                {
                    Trace.Trace("RemoteCollaborationCodec: HookController file does not exist! " + AppDomain.CurrentDomain.BaseDirectory);
                    return;
                }
            }
            else
                Trace.Trace("RemoteCollaborationCodec: HookController already running!");
        }

        /// <summary>
        /// Asks the library for a new media channel, passing every local address, the STUN/TURN
        /// settings, the fixed port range and the payload type; the channel number comes back in
        /// codec. It returns false with codec -1 when the library is not initialized, when no local
        /// addresses were set, or when the library refuses.
        /// </summary>
        bool IRemoteMediaCodec.RemoteMediaChannel(string displayname, string stunServer, string turnServer, string turnUsername, string turnPassword, out int codec, ref object result)
        {
            lock (Lock)
            {
                if (Initialized)
                {
                    // The TURN password is replaced by *** in the trace unless it is empty.
                    Trace.Trace("RemoteCollaborationCodec: RemoteMediaChannel displayname=\"{0}\" stunServer=\"{1}\" turnServer=\"{2}\" turnUsername=\"{3}\" turnPassword=\"{4}\"", displayname, stunServer, turnServer, turnUsername, string.IsNullOrEmpty(turnPassword) ? "" : "***");
                    // LocalAddresses is set from outside through the interface setter; null or
                    // empty means no address has been given yet.
                    if ((LocalAddresses != null) && (LocalAddresses.Length > 0))
                    {
                        ushort channel;
                        if (CollaborationDll.RemoteMediaChannel(displayname, stunServer, turnServer, turnUsername, turnPassword, LocalAddresses, LocalAddresses.Length, RTP_PORT_MIN, RTP_PORT_MAX, DEFAULT_PAYLOAD_TYPE, out channel, ref result))
                        {
                            // Only LocalAddress is traced, although all of LocalAddresses were
                            // passed to the library.
                            Trace.Trace("RemoteCollaborationCodec: RemoteMediaChannel ok codec={0} addr={1}", channel, LocalAddress);
                            codec = channel;
                            return true;
                        }
                        else
                        {
                            Trace.Trace("RemoteCollaborationCodec: RemoteMediaChannel failed (collab codec error)");
                            codec = -1;
                            return false;
                        }
                    }
                    else
                    {
                        Trace.Trace("RemoteCollaborationCodec: RemoteMediaChannel failed (invalid local address)");
                        codec = -1;
                        return false;
                    }
                }
                else
                {
                    Trace.Trace("RemoteCollaborationCodec: RemoteMediaChannel failed (wrong state)");
                    codec = -1;
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes one channel, narrowing codec to ushort for the library. The connected-codec set
        /// is changed only by connect, disconnect and the delete-all paths.
        /// </summary>
        bool IRemoteMediaCodec.RemoteMediaDelete(int codec)
        {
            lock (Lock)
            {
                if (Initialized)
                {
                    Trace.Trace("RemoteCollaborationCodec: RemoteMediaDelete {0}", codec);
                    CollaborationDll.RemoteMediaDelete(((ushort)codec));
                    Trace.Trace("RemoteCollaborationCodec: RemoteMediaDelete complete");
                    return true;
                }
            }
            Trace.Trace("RemoteCollaborationCodec: RemoteMediaDelete failed (wrong state)");
            return false;
        }

        /// <summary>
        /// Connects a channel under Lock. On success ConnectCollaboration records it as connected,
        /// which later keeps the sharing window up and lets participant updates run.
        /// </summary>
        bool IRemoteMediaCodec.RemoteMediaConnect(int codec, ref object channels, bool iceControlling)
        {
            lock (Lock)
            {
                bool send = false;
                Trace.Trace("RemoteCollaborationCodec: RemoteMediaConnect {0} {1}", codec, iceControlling ? "ice-controlling" : "ice-controlled");
                if (ConnectCollaboration((ushort)codec, ref channels, iceControlling, out send))
                {
                    Trace.Trace("RemoteCollaborationCodec: RemoteMediaConnect {0} connected", codec);
                    return true;
                }
                Trace.Trace("RemoteCollaborationCodec: RemoteMediaConnect {0} failed", codec);
            }
            return false;
        }

        /// <summary>
        /// Stops both retry timers before taking Lock, so a pending timer does not re-run an update
        /// after the channel is gone. It returns true whether or not the library disconnect
        /// succeeded.
        /// </summary>
        bool IRemoteMediaCodec.RemoteMediaDisconnect(int codec, bool reconnect, bool iceReuse)
        {
            stopAppsTimer();
            stopPartTimer();
            lock (Lock)
            {
                if (DisconnectCollaboration((uint)codec, reconnect, iceReuse))
                {
                    Trace.Trace("RemoteCollaborationCodec: RemoteMediaDisconnect {0} disconnected", codec);
                }
                else
                {
                    Trace.Trace("RemoteCollaborationCodec: RemoteMediaDisconnect {0} failed", codec);
                }
                // Runs in every case and restores the topmost setting that ShowCollaborationDel
                // removed from the video and webcam windows.
                VideoWindow.setTopMost(true);
                WebcamWindow.setTopMost(true);
                return true;
            }
        }

        /// <summary>
        /// Deletes all library channels and empties the set. With the set empty the check that
        /// follows always passes, so the sharing window is hidden whenever it was shown.
        /// </summary>
        void IRemoteMediaCodec.DeleteChannels()
        {
            lock (Lock)
            {
                Trace.Trace("RemoteCollaborationCodec: DeleteChannels");
                if (Initialized)
                {
                    CollaborationDll.RemoteMediaDeleteAll();
                }
                ConnectedCodecs.Clear();
                if (!IsAnyCodecConnected)
                {
                    HideCollaboration();
                }
                Trace.Trace("RemoteCollaborationCodec: DeleteChannels complete");
            }
        }

        /// <summary>
        /// Final teardown under Lock: deletes all channels, shuts the library down, detaches the
        /// network handler, kills every myHookController process it finds and marks the codec
        /// uninitialized. The steps inside the Initialized check run at most once, because
        /// Initialized is cleared at their end; the timers are disabled in every case.
        /// </summary>
        void IRemoteMediaCodec.Close()
        {
            lock (Lock)
            {
                Trace.Trace("RemoteCollaborationCodec: Close");
                if (Initialized)
                {
                    Trace.Trace("RemoteCollaborationCodec: Close - close open channels");
                    CollaborationDll.RemoteMediaDeleteAll();
                    ConnectedCodecs.Clear();
                    Trace.Trace("RemoteCollaborationCodec: Close - uninitialize collaboration library");
                    CollaborationDll.Close();
                    Trace.Trace("RemoteCollaborationCodec: Close - deregister event handlers");
                    if (NetworkAddressChangedHandler != null)
                    {
                        NetworkChange.NetworkAddressChanged -= NetworkAddressChangedHandler;
                        NetworkAddressChangedHandler = null;
                    }
                    Trace.Trace("RemoteCollaborationCodec: Close - stop hook controller");
                    // Kills every process with that name, including one that was already running
                    // before this instance existed. A failure on one process is traced and the
                    // loop goes on to the next.
                    Process[] runningController = Process.GetProcessesByName("myHookController");
                    if (runningController.Count() > 0)
                    {
                        foreach (Process p in runningController)
                        {
                            try
                            {
                                if (!p.HasExited)
                                {
                                    try
                                    {
                                        p.Kill();
                                        Trace.Trace("RemoteCollaborationCodec: myHookController Killed");
                                    }
                                    catch (Exception e) { Trace.Trace("RemoteCollaborationCodec: Could not kill myHookController, exception=" + e.ToString()); }
                                }
                                else
                                    Trace.Trace("RemoteCollaborationCodec: myHookController already terminated");
                            }
                            catch (Exception ex) { Trace.Trace("RemoteCollaborationCodec: Could not check myHookController state, exception=" + ex.ToString()); }
                        }
                    }
                    else
                        Trace.Trace("RemoteCollaborationCodec: myHookController process not found!");

                    // Cleared last, so a second Close skips the whole block and RemoteMediaChannel
                    // and RemoteMediaDelete report wrong state afterwards.
                    Initialized = false;
                }
                if (partTimer != null)
                {
                    partTimer.Enabled = false;
                }
                if (appsTimer != null)
                {
                    appsTimer.Enabled = false;
                }
                Trace.Trace("RemoteCollaborationCodec: Close complete");
            }
        }
        /// <summary>
        /// SetClosing has no effect for this codec.
        /// </summary>
        void IRemoteMediaCodec.SetClosing() { }

        /// <summary>
        /// Interface views of the state fields; they are read and written under Lock so the channel
        /// methods see a consistent value.
        /// </summary>
        bool IRemoteMediaCodec.Initialized { get { lock (Lock) { return Initialized; } } }

        string IRemoteMediaCodec.LocalAddress { set { lock (Lock) { LocalAddress = value; } } }
        string[] IRemoteMediaCodec.LocalAddresses { set { lock (Lock) { LocalAddresses = value; } } }

        /// <summary>
        /// Raised by the system on its own thread when any address changes. It looks for
        /// LocalAddress among the unicast addresses of all adapters and asks the user to restart if
        /// the address is absent or its adapter is down. Example: if LocalAddress is found on one
        /// adapter whose status is Down, NeedRestart is called once from the loop and not again at
        /// the end, because hasAddress is true. A null LocalAddress never matches, so it always
        /// ends in NeedRestart.
        /// </summary>
        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            Trace.Trace("RemoteCollaborationCodec: Network address changed " + LocalAddress);
            // Read once into a local, so the whole scan compares against a single value.
            string currentAddress = LocalAddress;
            bool hasAddress = false;
            NetworkInterface[] adapters;
            try
            {
                // If listing the adapters throws NetworkInformationException, the handler returns
                // without asking for a restart.
                adapters = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                /* Workaound for exception thrown when a network adapter is removed - who knows why */
                return;
            }
            if (adapters != null)
            {
                for (int i = 0; i < adapters.Length; i++)
                {
                    foreach (var ip in adapters[i].GetIPProperties().UnicastAddresses)
                    {
                        if ((currentAddress != null) && (currentAddress == ip.Address.ToString()))
                        {
                            hasAddress = true;
                            if (adapters[i].OperationalStatus == OperationalStatus.Down)
                            {
                                Trace.Trace("RemoteCollaborationCodec: Primary Address is now down!");
                                User.NeedRestart();
                            }
                        }
                    }
                }
            }
            if (!hasAddress)
            {
                Trace.Trace("RemoteCollaborationCodec: Primary Address not found. Restart!");
                User.NeedRestart();
            }
        }

        /// <summary>
        /// Forwards the library's trace lines into the application trace with a prefix.
        /// </summary>
        private void CollaborationTrace(string message)
        {
            Trace.Trace("Collaboration codec: " + message);
        }

        /// <summary>
        /// Library callback for a changed NAT mapping. The channels are not repaired here; the user
        /// object is asked to restart instead.
        /// </summary>
        private void NatMappingChanged()
        {
            Trace.Trace("RemoteCollaborationCodec: NatMappingChanged");
            User.NeedRestart();
        }

        /// <summary>
        /// Library callback asking for the sharing window. The video and webcam windows lose
        /// topmost before the window is shown, so they do not stay above it.
        /// </summary>
        private void ShowCollaborationDel()
        {
            Trace.Trace("RemoteCollaborationCodec: ShowCollaborationDel");
            VideoWindow.setTopMost(false);
            WebcamWindow.setTopMost(false);
            ShowCollaboration();
            Trace.Trace("RemoteCollaborationCodec: ShowCollaboration complete");
        }

        /// <summary>
        /// Library callback, also called by the participant retry timer and by
        /// DisconnectCollaboration. With list true it fetches the participant list and passes it,
        /// with the saved selection, to the window, or schedules a retry when the library returns
        /// null. With list false it only tells the window which participant has control. It returns
        /// false when the window is hidden, no codec is connected or another update is running, and
        /// on the list path also while a retry is pending.
        /// </summary>
        private bool ParticipantInfoChanged(int selectedId, int selectedConf, bool list)
        {
            if (!CollaborationShown || !IsAnyCodecConnected)
            {
                return false;
            }
            if (list)
            {
                if (!updatingParticipants && partTimer == null)
                {
                    // A call that arrives while this flag is set returns false instead of starting
                    // a second update.
                    updatingParticipants = true;
                    Trace.Trace("RemoteCollaborationCodec: ParticipantsInfoChanged");
                    Participant[] participants = null;
                    if (IsAnyCodecConnected)
                    {
                        participants = UpdateParticipants();

                        // A null list means the library had none ready. The timer retries in two
                        // seconds, and until then the partTimer check above blocks further list
                        // updates.
                        if (participants == null)
                        {
                            startPartTimer();
                        }
                        else
                        {
                            Trace.Trace("RemoteCollaborationCodec: ParticipantsInfoChanged update " + participants.Length);
                            AppSharingWindow.UpdateParticipants(participants, User.SelectedPartIndex, User.ParticipantId, User.ParticipantConf);
                        }
                    }

                    Trace.Trace("RemoteCollaborationCodec: ParticipantsInfoChanged complete");
                    updatingParticipants = false;
                    return true;
                }
            }
            else
            {
                if (!updatingParticipants)
                {
                    updatingParticipants = true;
                    Trace.Trace("RemoteCollaborationCodec: ParticipantControlChanged");
                    if (IsAnyCodecConnected)
                    {
                        // Passes the library's participant id and conference number straight to
                        // the window without changing the user's saved selection.
                        AppSharingWindow.setControlParticipant(selectedId, selectedConf);
                    }
                    Trace.Trace("RemoteCollaborationCodec: ParticipantControlChanged complete");
                    updatingParticipants = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adapter for the library's translation callback, which supplies a single parameter; the
        /// translator expects an array, so the parameter is wrapped in a one-element array.
        /// </summary>
        private string translateString(string identifier, string param1)
        {
            return Translator.translateString(identifier, new string[] { param1 });
        }

        /// <summary>
        /// Refreshes the shared-application list; it is called by the library, by the apps retry
        /// timer and by ShareApplication. It returns false only when another update is running or a
        /// retry is pending, and returns true even when it did nothing because the library is not
        /// initialized or the window is hidden. A null list starts the retry timer, an empty list
        /// is traced and leaves the window unchanged, and a non-empty list gets icon files written
        /// (except in test mode) and is shown with the saved selection.
        /// </summary>
        private bool ApplicationInfoChanged()
        {
            bool update;
            // Checked and set under the timer's lock, so the native callback, the retry timer and
            // ShareApplication never run an update at the same time.
            lock (appsTimerLock)
            {
                update = !updatingApps && appsTimer == null;
                if (update)
                    updatingApps = true;
            }
            if (update)
            {
                if (Initialized && CollaborationShown)
                {
                    Trace.Trace("RemoteCollaborationCodec: ApplicationInfoChanged");
                    applications = UpdateApplication(false);
                    if (applications == null)
                    {
                        // While this timer exists, further calls return false until it fires.
                        startAppsTimer();
                    }
                    else
                    {
                        if (applications.Length > 0)
                        {
                            if (!TestMode)
                            {
                                // The icon files are written before the window receives the list.
                                getIcons();
                            }
                            Trace.Trace("RemoteCollaborationCodec: ApplicationInfoChanged update");
                            AppSharingWindow.UpdateApplications(applications, User.SelectedIndex, User.ApplicationId, User.ApplicationInd);
                        }
                        else
                        {
                            Trace.Trace("RemoteCollaborationCodec: Application List is empty!");
                        }
                    }

                    Trace.Trace("RemoteCollaborationCodec: ApplicationInfoChanged complete");
                }
                // Reset outside the lock; once a caller sees it false, that caller can start the
                // next update.
                updatingApps = false;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Asks the library to connect the channel, passing the user's selected application id,
        /// which is -1 when nothing has been chosen; iceControlling sets the ICE role, and send is
        /// an out value filled by the library.
        /// </summary>
        private bool ConnectCollaboration(uint codec, ref object channels, bool iceControlling, out bool send)
        {
            bool res = false;
            send = false;
            if (CollaborationDll.RemoteMediaConnect((ushort)codec, User.ApplicationId, ref channels, iceControlling, out send))
            {
                res = true;
                // Records successful connects only, once per codec. DisconnectCollaboration
                // removes the codec again.
                ConnectedCodecs.Add(codec);
            }
            return res;
        }
        
        /// <summary>
        /// Removes the codec, disconnects it in the library, and then takes one of two paths. If no
        /// codec is left and no reconnect follows, it resets all sharing state; otherwise it
        /// refreshes the participant list for the remaining connections. Example: with codecs 3 and
        /// 7 connected, disconnecting 3 leaves one codec and triggers a participant refresh.
        /// Disconnecting 7 afterwards without reconnect hides the window, cleans it, deletes the
        /// icon files and sets the six selection fields to -1. It returns the library's result
        /// only.
        /// </summary>
        private bool DisconnectCollaboration(uint codec, bool reconnect, bool iceReuse)
        {
            Trace.Trace("RemoteCollaborationCodec: DisconnectCollaboration({0}{1}{2})", codec, reconnect ? ", reconnect" : "", iceReuse ? ", iceReuse" : "");
            bool res = false;

            // The count drops before the native call, whether or not the library disconnect
            // succeeds, but only for a codec that connected.
            ConnectedCodecs.Remove(codec);
            // Hides the window before the library call when this was the last codec and no
            // reconnect follows. The later HideCollaboration call then finds CollaborationShown
            // false and returns at once.
            if (!IsAnyCodecConnected && !reconnect)
            {
                HideCollaboration();
            }
            // Narrowed to ushort for the library, as in the other channel calls.
            res = CollaborationDll.RemoteMediaDisconnect((ushort)codec, reconnect, iceReuse);

            // With reconnect true and no codec left, the window state and the user's selection are
            // kept, so a later ConnectCollaboration passes the same application id.
            if (!IsAnyCodecConnected)
            {
                if (!reconnect)
                {
                    HideCollaboration();
                    AppSharingWindow.Clean();
                    deleteIcons();
                    User.ApplicationInd = -1;
                    User.ApplicationId = -1;
                    User.SelectedIndex = -1;
                    User.ParticipantConf = -1;
                    User.ParticipantId = -1;
                    User.SelectedPartIndex = -1;
                }
            }
            else
            {
                ParticipantInfoChanged(0, 0, true);
            }
            return res;
        }

        /// <summary>
        /// wait is passed straight to the library; ShowCollaboration passes true and
        /// ApplicationInfoChanged passes false.
        /// </summary>
        private Application[] UpdateApplication(bool wait)
        {
            return CollaborationDll.ApplicationInfo(wait);
        }

        /// <summary>
        /// Can return null; the caller treats null as not ready and starts the retry timer.
        /// </summary>
        private Participant[] UpdateParticipants()
        {
            return CollaborationDll.ParticipantInfo();
        }

        /// <summary>
        /// On the first show it fetches the application list with the waiting variant, shows the
        /// window with the connected flag, fills the window or starts the retry timer, marks it
        /// shown and activates it. Later calls while it is shown only refresh the window with the
        /// connected flag. updatingApps stays true throughout, so ApplicationInfoChanged calls that
        /// arrive meanwhile return false. Before Init succeeds or after Close, nothing happens
        /// beyond setting the flag and clearing it again.
        /// </summary>
        private void ShowCollaboration()
        {
            updatingApps = true;
            if (Initialized)
            {
                if (!CollaborationShown)
                {
                    Trace.Trace("RemoteCollaborationCodec: ShowCollaboration");
                    applications = UpdateApplication(true);
                    Trace.Trace("RemoteCollaborationCodec: UpdateApplication");
                    AppSharingWindow.Show(IsAnyCodecConnected);
                    if (applications == null)
                    {
                        startAppsTimer();
                    }
                    else
                    {
                        if (!TestMode)
                        {
                            getIcons();
                        }
                        AppSharingWindow.UpdateApplications(applications, User.SelectedIndex, User.ApplicationId, User.ApplicationInd);
                        Trace.Trace("RemoteCollaborationCodec: ShowCollaboration complete");
                        AppSharingWindow.RefreshBitmaps();
                    }
                    // ActivateCollabWindow acts only once this is true, and HideCollaboration
                    // needs it true to hide the window later.
                    CollaborationShown = true;
                    ActivateCollabWindow();
                }
                else
                {
                    AppSharingWindow.Update(IsAnyCodecConnected);
                }
            }
            updatingApps = false;
        }

        /// <summary>
        /// Writes a 20×20 PNG for each application to the temp folder, named after its window
        /// handle, so a window with handle 1234 gets 1234.png, and skips any handle that already
        /// has a file. Handle 0 gets the icon associated with imageres.dll. Other windows try
        /// WM_GETICON with three icon types, then the class icon and the small class icon, and fall
        /// back to the stock Windows logo if every attempt gives zero. Icons with zero width or
        /// height, and save errors, are skipped silently.
        /// </summary>
        private void getIcons()
        {
            string temppath;
            {
                foreach (Application ap in applications)
                {
                    temppath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "" + ap.Hwnd + ".png");
                    if (!System.IO.File.Exists(temppath))
                    {
                        if (ap.Hwnd == 0)
                        {
                            using (var appIcon = System.Drawing.Icon.ExtractAssociatedIcon("C:\\Windows\\System32\\imageres.dll"))
                            {
                                if (appIcon != null)
                                {
                                    if (appIcon.Height == 0 || appIcon.Width == 0)
                                        continue;
                                    using (var bitmap = appIcon.ToBitmap())
                                    {
                                        using (var scaled = new System.Drawing.Bitmap(bitmap, new System.Drawing.Size(20, 20)))
                                        {
                                            if (scaled != null)
                                            {
                                                try
                                                {
                                                    scaled.Save(temppath, System.Drawing.Imaging.ImageFormat.Png);
                                                }
                                                catch { }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            IntPtr icon = IntPtr.Zero;
                            // SMTO_ABORTIFHUNG with a 1000 ms timeout keeps a hung target window
                            // from blocking this loop for much more than a second per message.
                            User32.SendMessageTimeout((IntPtr)ap.Hwnd, User32.WM_GETICON, 1, 0, User32.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, ref icon);
                            if (icon == IntPtr.Zero)
                            {
                                User32.SendMessageTimeout((IntPtr)ap.Hwnd, User32.WM_GETICON, 0, 0, User32.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, ref icon);
                            }
                            if (icon == IntPtr.Zero)
                            {
                                User32.SendMessageTimeout((IntPtr)ap.Hwnd, User32.WM_GETICON, 2, 0, User32.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, ref icon);
                            }
                            if (icon == IntPtr.Zero)
                            {
                                icon = User32.GetClassLongPtr((IntPtr)ap.Hwnd, User32.GCL_HICON);
                            }
                            if (icon == IntPtr.Zero)
                            {
                                icon = User32.GetClassLongPtr((IntPtr)ap.Hwnd, User32.GCL_HICONSM);
                            }
                            if (icon != IntPtr.Zero)
                            {
                                using (var appIcon = System.Drawing.Icon.FromHandle(icon))
                                {
                                    if (appIcon != null)
                                    {
                                        if (appIcon.Height == 0 || appIcon.Width == 0)
                                            continue;
                                        using (var bitmap = appIcon.ToBitmap())
                                        {
                                            using (var scaled = new System.Drawing.Bitmap(bitmap, new System.Drawing.Size(20, 20)))
                                            {
                                                if (scaled != null)
                                                {
                                                    try
                                                    {
                                                        scaled.Save(temppath, System.Drawing.Imaging.ImageFormat.Png);
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                }
                                icon = IntPtr.Zero;
                            }
                            else
                            {
                                // LoadIcon with a null instance handle loads a shared system icon
                                // instead of one from a module.
                                icon = User32.LoadIcon(IntPtr.Zero, User32.IDI_WINLOGO);
                                if (icon != IntPtr.Zero)
                                {
                                    using (var appIcon = System.Drawing.Icon.FromHandle(icon))
                                    {
                                        if (appIcon != null)
                                        {
                                            if (appIcon.Height == 0 || appIcon.Width == 0)
                                                continue;
                                            using (var bitmap = appIcon.ToBitmap())
                                            {
                                                using (var scaled = new System.Drawing.Bitmap(bitmap, new System.Drawing.Size(20, 20)))
                                                {
                                                    if (scaled != null)
                                                    {
                                                        try
                                                        {
                                                            scaled.Save(temppath, System.Drawing.Imaging.ImageFormat.Png);
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the temp PNG written for each application in the current list; only files for
        /// windows in that list are removed. A failed delete is traced and the loop continues.
        /// </summary>
        private void deleteIcons()
        {
            string temppath;
            if (applications != null)
            {
                foreach (Application ap in applications)
                {
                    temppath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "" + ap.Hwnd + ".png");
                    if (System.IO.File.Exists(temppath))
                    {
                        try
                        {
                            System.IO.File.Delete(temppath);
                        }
                        catch (Exception e) { Trace.Trace("File could not be deleted: " + e); }
                    }
                }
            }
        }

        /// <summary>
        /// Brings the sharing window to the front, but only after ShowCollaboration has marked it
        /// shown.
        /// </summary>
        private void ActivateCollabWindow()
        {
            if (Initialized && CollaborationShown)
            {
                Trace.Trace("RemoteCollaborationCodec: ActivateCollabWindow {0},{1}", updatingApps, updatingParticipants);
                AppSharingWindow.Activate();
                Trace.Trace("RemoteCollaborationCodec: ActivateCollabWindow complete");
            }
        }

        /// <summary>
        /// Hides the window and clears CollaborationShown. That stops the application and
        /// participant callbacks from updating it and makes the next ShowCollaboration fetch the
        /// list again. It does nothing when the library is not initialized or the window is already
        /// hidden.
        /// </summary>
        private void HideCollaboration()
        {
            if (Initialized && CollaborationShown)
            {
                Trace.Trace("RemoteCollaborationCodec: HideCollaboration {0},{1}", updatingApps, updatingParticipants);
                AppSharingWindow.Hide();
                Trace.Trace("RemoteCollaborationCodec: HideCollaboration complete");
                CollaborationShown = false;
            }
        }

        /// <summary>
        /// Commands from the application. They run without Lock and go through the same show and
        /// hide paths as the library callbacks.
        /// </summary>
        void ICollaboration.ShowCollabWindow()
        {
            Trace.Trace("RemoteCollaborationCodec: ShowCollabWindow");
            ShowCollaboration();
            Trace.Trace("RemoteCollaborationCodec: ShowCollabWindow complete");
        }
        void ICollaboration.HideCollabWindow()
        {
            Trace.Trace("RemoteCollaborationCodec: HideCollabWindow");
            HideCollaboration();
            Trace.Trace("RemoteCollaborationCodec: HideCollabWindow complete");
        }
        /// <summary>
        /// Makes sure an application list exists, then calls the window's test share handler. If no
        /// list is present and the refresh is refused, the loop sleeps one second and tries again
        /// while another update is running; otherwise it gives up with a trace. Example: while
        /// ShowCollaboration holds updatingApps, ApplicationInfoChanged returns false, so the loop
        /// waits until ShowCollaboration finishes.
        /// </summary>
        void ICollaboration.ShareApplication()
        {
            while (true)
            {
                Trace.Trace("RemoteCollaborationCodec: ShareApplication");
                if (applications != null || ApplicationInfoChanged())
                {
                    AppSharingWindow.testShareButton_Click();
                    Trace.Trace("RemoteCollaborationCodec: ShareApplication complete");
                    break;
                }
                else
                {
                    if (updatingApps)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        Trace.Trace("RemoteCollaborationCodec: Failed to update Applications");
                        break;
                    }
                }
            }
        }

        void ICollaboration.UnshareApplication()
        {
            Trace.Trace("RemoteCollaborationCodec: UnshareApplication");
            AppSharingWindow.unshareButton_Click();
            Trace.Trace("RemoteCollaborationCodec: UnshareApplication complete");
        }

        /// <summary>
        /// Test mode only skips icon extraction in the two application update paths, and it stays
        /// on for the life of the object.
        /// </summary>
        void ICollaboration.collabTestMode()
        {
            Trace.Trace("RemoteCollaborationCodec: collabTestMode");
            TestMode = true;
            Trace.Trace("RemoteCollaborationCodec: collabTestMode complete");
        }

        /// <summary>
        /// Closing the preview goes through HideCollaboration, so the callbacks stop updating the
        /// window until it is shown again.
        /// </summary>
        void ICollaborationPreviewUser.CollaborationPreviewClose()
        {
            if (Initialized)
            {
                HideCollaboration();
            }
        }
        /// <summary>
        /// Sets the library's PNG quality flag first, then starts sharing the selected application.
        /// </summary>
        void ICollaborationPreviewUser.startSharingApplication(int selectedId, int d_ind, bool colors256)
        {
            CollaborationDll.setPngQuality(colors256);
            CollaborationDll.startSharingApplication(selectedId, d_ind);
        }

        void ICollaborationPreviewUser.changePngColors(bool colors256)
        {
            CollaborationDll.setPngQuality(colors256);
        }

        void ICollaborationPreviewUser.stopSharingApplication(int selectedId, int d_ind)
        {
            CollaborationDll.stopSharingApplication(selectedId, d_ind);
        }

        void ICollaborationPreviewUser.giveControlParticipant(int selectedId, int conference)
        {
            CollaborationDll.giveControlParticipant(selectedId,conference);
        }

        void ICollaborationPreviewUser.takeControlParticipant(int selectedId, int conference)
        {
            CollaborationDll.takeControlParticipant(selectedId,conference);
        }

        /// <summary>
        /// Saves the window's selection in the user object. Later application updates pass these
        /// values back to the window, and ConnectCollaboration sends ApplicationId to the library.
        /// </summary>
        void ICollaborationPreviewUser.updateApplicationId(int selectedIndex, int selectedId, int selectedInd)
        {
            User.ApplicationId = selectedId;
            User.ApplicationInd = selectedInd;
            User.SelectedIndex = selectedIndex;
        }
        /// <summary>
        /// The saved participant selection is passed back to the window with each refreshed
        /// participant list.
        /// </summary>
        void ICollaborationPreviewUser.updateParticipantId(int selectedIndex, int selectedId, int conference)
        {
            User.ParticipantId = selectedId;
            User.ParticipantConf = conference;
            User.SelectedPartIndex = selectedIndex;
        }
    }
}
