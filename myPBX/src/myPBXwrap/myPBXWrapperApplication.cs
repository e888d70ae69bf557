using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using CefSharp;
using CefSharp.WinForms;
using myPBXwrap.lang;
using myPBXwrap.Properties;
using pelvovo.Common;
using pelvovo.DesktopNotifications;
using pelvovo.DomStorage;
using pelvovo.OfficeIntegration;
using pelvovo.RemoteMedia;
using Application = System.Windows.Forms.Application;

namespace myPBXwrap
{
    /// <summary>
    /// The program: owns the main window with the browser on the PBX page, the tray icon and the
    /// subsystems, and serves the page's calls that ctiWinFormContainer hands on.
    /// </summary>
    public class myPBXWrapperApplication : ctiApplication, IOfficeIntegrationApplication, IDesktopNotificationUser, ITextPeekerUser, ITranslation, IVideoUser, ICollaborationUser
    {
        const int HotKeyId = 1;
        const int LoadRetryDelay = 2000;

        public Configuration config;
        internal ITrace trace;
        internal Form mainForm;
        internal ChromiumWebBrowser browser;
        internal NotifyIcon trayIcon;
        internal Config configDialog;
        private MenuItem menuConfig;
        private MenuItem menuExit;
        private MenuItem menuSoftwarephone;
        private MenuItem menuVideo;
        private MenuItem menuWebCam;
        internal VideoForm videoForm;
        internal WebcamForm webcamForm;
        internal ICollaborationPreview sharingForm;
        internal IRemoteMediaCodec videoCodec;
        internal IRemoteMediaCodec collabCodec;
        internal IRemoteMediaSession videoSession;
        internal IRemoteMediaSession collabSession;
        private bool restarting;
        internal string currentUrl;
        internal IDomStorage storage;
        internal IDesktopNotificationManager notifications;
        internal ctiWinFormContainer container;
        internal FileTrace officeTrace;
        internal SoftwarephoneLauncher softwarephone;
        internal UserAcitivityMonitor activityMonitor;
        internal ITextPeeker textPeeker;
        internal string username;
        internal string password;
        internal string domain;
        internal string deviceId;
        private string searchNameAttr;
        private string searchNumberAttr;
        private string searchDetailAttr;

        public myPBXWrapperApplication()
        {
            config = new Configuration();
            trace = new FileTrace(config.TracePath, config.TraceEnabled);
            trace.Trace("myPBX: start, version {0}", Application.ProductVersion);
            SetCulture(config.Language);

            storage = new DomStorage(Configuration.RegistryPath + "\\DomStorage", trace);

            mainForm = new MainForm(this);
            mainForm.Text = "myPBX";
            mainForm.Icon = ResourcesIcons.IconDisconnected;
            mainForm.Size = new Size(420, 720);
            mainForm.ShowInTaskbar = config.ShowInTaskbar;
            mainForm.FormClosing += MainForm_FormClosing;
            // The handle must exist before the browser reports its first load from its own thread.
            IntPtr handle = mainForm.Handle;

            currentUrl = config.PrimaryUrl;
            browser = new ChromiumWebBrowser(currentUrl);
            browser.Dock = DockStyle.Fill;
            browser.LoadError += Browser_LoadError;
            mainForm.Controls.Add(browser);
            container = new ctiWinFormContainer(mainForm, this, storage, trace);
            browser.RegisterJsObject("external", container);

            notifications = new DesktopNotificationManager(this, trace);
            notifications.SetEnabled(config.NotificationsEnabled);

            trayIcon = new NotifyIcon();
            trayIcon.Icon = ResourcesIcons.IconDisconnected;
            trayIcon.Text = "myPBX";
            trayIcon.ContextMenu = new ContextMenu();
            menuConfig = trayIcon.ContextMenu.MenuItems.Add(Resources.menuConfig, (s, e) => ShowConfig());
            menuExit = trayIcon.ContextMenu.MenuItems.Add(Resources.menuExit, (s, e) => Exit());
            trayIcon.DoubleClick += (s, e) => Show();

            softwarephone = new SoftwarephoneLauncher(trace, config.SoftwarephonePath, config.SoftwarephoneConfigurationPath);
            if (softwarephone.CanStartConfiguration)
            {
                menuSoftwarephone = new MenuItem(Resources.menuSoftwarephone, (s, e) => softwarephone.StartConfiguration());
                trayIcon.ContextMenu.MenuItems.Add(0, menuSoftwarephone);
            }
            trayIcon.Visible = true;

            if (config.OfficePresenceEnabled != 0)
            {
                officeTrace = new FileTrace(config.OfficeTracePath, config.OfficeTraceEnabled != 0);
                try
                {
                    COMServer.Start(this, officeTrace);
                }
                catch (Exception ex)
                {
                    trace.Trace("myPBX: office integration not started: {0}", ex);
                }
            }

            StartMedia();

            activityMonitor = new UserAcitivityMonitor();
            activityMonitor.UserActivityChanged += (s, e) => InvokeScript("pelvovo_user_active", new object[] { e.IsActive }, false);

            textPeeker = new TextPeeker(this, trace);
            textPeeker.RegisterHandle(mainForm.Handle);
            RegisterHotKey();
        }

        private void RegisterHotKey()
        {
            try
            {
                if (config.HotKey != 0 && !User32.RegisterHotKey(mainForm.Handle, HotKeyId, config.HotKeyMod, config.HotKey))
                    trace.Trace("myPBX: hotkey {0}/{1} not registered", config.HotKey, config.HotKeyMod);
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: hotkey registration failed: {0}", ex.Message);
            }
        }

        private void UnregisterHotKey()
        {
            try
            {
                User32.UnregisterHotKey(mainForm.Handle, HotKeyId);
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: hotkey release failed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Shows the main window unless the program starts minimized in the tray.
        /// </summary>
        public void Start()
        {
            if (config.Docking != DockingMode.DOCK_NONE)
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                mainForm.StartPosition = FormStartPosition.Manual;
                mainForm.Bounds = new Rectangle(config.Docking == DockingMode.DOCK_LEFT ? area.Left : area.Right - mainForm.Width, area.Top, mainForm.Width, area.Height);
            }
            // Docked windows do not start minimized.
            if (!config.StartMinimized || config.Docking != DockingMode.DOCK_NONE)
                mainForm.Show();
        }

        /// <summary>
        /// The main window's messages: the hotkey, then the activity monitor and the text peeker.
        /// </summary>
        internal void WndProc(ref Message m)
        {
            if (m.Msg == User32.WM_HOTKEY && (int)m.WParam == HotKeyId)
            {
                trace.Trace("myPBX: hotkey, action {0}", config.HotKeyAction);
                if (config.HotKeyAction == HotkeyAction.SHOW)
                    Show();
                else
                    textPeeker.StartGetText();
            }
            if (activityMonitor != null)
                activityMonitor.WndProc(ref m);
            if (textPeeker != null)
                textPeeker.WndProc(ref m);
        }

        public void GotText(string text)
        {
            InvokeScript("pelvovo_paste_number", new object[] { text }, true);
        }

        /// <summary>
        /// Calls a page function on the UI thread, showing the window first when asked.
        /// </summary>
        public void InvokeScript(string method, object[] args, bool show)
        {
            mainForm.BeginInvoke(new dInvokeScript(ExecuteScript), method, args, show);
        }

        private void ExecuteScript(string method, object[] args, bool show)
        {
            trace.Trace("myPBX: page {0}", method);
            if (show)
                Show();
            browser.ExecuteScriptAsync(method, args);
        }

        /// <summary>
        /// A failed load switches between the primary and the secondary URL, when the other one is
        /// set.
        /// </summary>
        private void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            trace.Trace("myPBX: load of {0} failed: {1}", e.FailedUrl, e.ErrorText);
            // A short pause, so two unreachable URLs are not retried in a tight loop.
            Task.Delay(LoadRetryDelay).ContinueWith(t => mainForm.BeginInvoke((MethodInvoker)delegate
            {
                string other = currentUrl == config.PrimaryUrl ? config.SecondaryUrl : config.PrimaryUrl;
                if (e.FailedUrl != currentUrl || string.IsNullOrWhiteSpace(other))
                    return;
                currentUrl = other;
                trace.Trace("myPBX: loading {0}", currentUrl);
                browser.Load(currentUrl);
            }));
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window keeps the program in the tray; the tray menu exits.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                mainForm.Hide();
            }
        }

        /// <summary>
        /// Restores and activates the main window.
        /// </summary>
        public void Show()
        {
            mainForm.Show();
            if (mainForm.WindowState == FormWindowState.Minimized)
                mainForm.WindowState = FormWindowState.Normal;
            mainForm.Activate();
        }

        public void Focus(string title)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.Text == title)
                {
                    form.Activate();
                    return;
                }
            }
        }

        public void LoadStarted()
        {
            notifications.RemoveAll();
        }

        public void LoadComplete()
        {
            if (!config.StartMinimized)
                Show();
        }

        public void SetActive(bool active)
        {
            trayIcon.Icon = active ? ResourcesIcons.IconConnected : ResourcesIcons.IconDisconnected;
            try
            {
                // Restarted, so a delay changed in the settings applies; "never" (0) starts none.
                activityMonitor.Stop();
                if (active)
                    activityMonitor.Start(mainForm.Handle, config.AutoAppearOffline * 60000);
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: user activity monitor failed: {0}", ex.Message);
            }
        }

        public void NotificationCallback(int id, string message)
        {
            InvokeScript("pelvovo_notification_callback", new object[] { id, message }, true);
        }

        public void ShowNotification(string title, string msg, string severity)
        {
            notifications.Add(title, msg, true, null, null, null, null);
        }

        public int AddNotification(string title, string text, bool autoHide, string callbackMessage, string callbackMessageAccept, string callbackMessageReject, string callbackMessageExternalApplication)
        {
            return notifications.Add(title, text, autoHide, callbackMessage, callbackMessageAccept, callbackMessageReject, callbackMessageExternalApplication);
        }

        public int AddNotificationVisiblity(string title, string text, string callbackMessage, string textOnline, string textPresence, string textNote, string textOtf, string textDialog, string textIds, string textOnlineDescription, string textPresenceDescription, string textNoteDescription, string textOtfDescription, string textDialogDescription, string textIdsDescription)
        {
            return notifications.AddVisibility(title, text, callbackMessage, textOnline, textPresence, textNote, textOtf, textDialog, textIds, textOnlineDescription, textPresenceDescription, textNoteDescription, textOtfDescription, textDialogDescription, textIdsDescription);
        }

        public void UpdateNotification(int id, string title, string text)
        {
            notifications.Update(id, title, text);
        }

        public void RemoveNotification(int id)
        {
            notifications.Remove(id);
        }

        public void Credentials(string username, string password)
        {
            this.username = username;
            this.password = password;
            storage.Save("DefaultUsername", username);
            storage.Save("DefaultPassword", password);
            ConfigureMedia();
            ConfigureSoftwarephone();
        }

        public string DefaultUsername()
        {
            return storage.Load("DefaultUsername");
        }

        public string DefaultPassword()
        {
            return storage.Load("DefaultPassword");
        }

        public void SessionInfo(string domain)
        {
            this.domain = domain;
            ConfigureSoftwarephone();
        }

        public void SetDevice(string id, string name, bool noRemoteVideo)
        {
            deviceId = noRemoteVideo ? null : id;
            ConfigureMedia();
        }

        /// <summary>
        /// The video window, the webcam preview and the sharing window with their codecs, and a
        /// session for each codec. Where the video library or WPF is missing, that part stays off.
        /// </summary>
        private void StartMedia()
        {
            try
            {
                StartVideo();
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: video not available: {0}", ex);
            }
            try
            {
                StartSharing();
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: application sharing not available: {0}", ex.Message);
            }
            if (config.VideoSupported)
            {
                menuVideo = new MenuItem(Resources.menuVideo, (s, e) => ((IVideo)videoCodec).UnminimizeVideo());
                menuWebCam = new MenuItem(Resources.menuWebCam, (s, e) => ((IVideo)videoCodec).ShowWebcamWindow());
                trayIcon.ContextMenu.MenuItems.Add(0, menuWebCam);
                trayIcon.ContextMenu.MenuItems.Add(0, menuVideo);
            }
        }

        private void StartVideo()
        {
            videoForm = new VideoForm();
            webcamForm = new WebcamForm(mainForm, config);
            videoCodec = new RemoteVideoCodec(this, videoForm, webcamForm, trace, this, null, null);
            ((IVideoDisplay)videoForm).SetUser((IVideoDisplayUser)videoCodec);
            ((IWebcamPreview)webcamForm).SetUser((IWebcamPreviewUser)videoCodec);
            config.VideoSupported = videoCodec.Initialized;
            videoSession = new RemoteMediaSession("video", videoCodec, trace);
        }

        /// <summary>
        /// The sharing window is WPF inside; its class loads only where WPF exists.
        /// </summary>
        private void StartSharing()
        {
            sharingForm = new ApplicationSharingForm(config, this, trace);
            collabCodec = new RemoteCollaborationCodec(this, sharingForm, videoForm, webcamForm, trace, null, null, this);
            sharingForm.SetUser((ICollaborationPreviewUser)collabCodec);
            collabSession = new RemoteMediaSession("collab", collabCodec, trace);
        }

        /// <summary>
        /// Both sessions follow the page's login and device; none while video is off or the device
        /// has no remote video.
        /// </summary>
        private void ConfigureMedia()
        {
            bool on = config.VideoEnabled && deviceId != null;
            foreach (IRemoteMediaSession session in new IRemoteMediaSession[] { videoSession, collabSession })
            {
                if (session != null)
                    session.SetConfiguration(on ? DevicesUrl(currentUrl) : null, config.VideoProxy, username, password, on ? deviceId : null);
            }
        }

        /// <summary>
        /// The devices websocket of the page's PBX: ws://host/PBX0/DEVICES/websocket for http://host/PBX0/...
        /// </summary>
        internal static string DevicesUrl(string pageUrl)
        {
            Uri uri;
            if (!Uri.TryCreate(pageUrl, UriKind.Absolute, out uri) || uri.Segments.Length < 2)
                return null;
            return (uri.Scheme == Uri.UriSchemeHttps ? "wss" : "ws") + "://" + uri.Authority + "/" + uri.Segments[1].TrimEnd('/') + "/DEVICES/websocket";
        }

        public string selectedWebcamId { get; set; }
        public int selectedWebcamInd { get; set; }
        public string[] WebcamsId { get; set; }
        public int numWebcams { get; set; }
        public int SelectedIndex { get; set; }
        public int ApplicationId { get; set; }
        public int ApplicationInd { get; set; }
        public int SelectedPartIndex { get; set; }
        public int ParticipantId { get; set; }
        public int ParticipantConf { get; set; }

        /// <summary>
        /// The media codecs ask for a restart when the network changed under them.
        /// </summary>
        public void NeedRestart()
        {
            mainForm.BeginInvoke((MethodInvoker)Restart);
        }

        private void Restart()
        {
            if (restarting)
                return;
            restarting = true;
            trace.Trace("myPBX: restart");
            Close();
            Application.Restart();
        }

        private void ConfigureSoftwarephone()
        {
            if (config.SoftwarephoneAutostart)
                softwarephone.SetConfiguration(domain, Host(config.PrimaryUrl), Host(config.SecondaryUrl), username + config.SoftwarephoneDevicePostfix, password);
        }

        private static string Host(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : null;
        }

        public bool SupportsExternalApplication()
        {
            return !string.IsNullOrWhiteSpace(config.ExternalApplicationPath);
        }

        public string GetExternalApplicationName()
        {
            return config.ExternalApplicationName;
        }

        public void OpenExternalApplication(string number, string uri, string display, string conf, string international, string national)
        {
            if (!SupportsExternalApplication())
                return;
            string parameters = (config.ExternalApplicationParameters ?? "").Replace("{number}", number).Replace("{uri}", uri)
                .Replace("{display}", display).Replace("{conf}", conf).Replace("{international}", international).Replace("{national}", national);
            try
            {
                trace.Trace("myPBX: start {0} {1}", config.ExternalApplicationPath, parameters);
                Process.Start(config.ExternalApplicationPath, parameters);
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: external application failed: {0}", ex.Message);
            }
        }

        public void TriggerExternalApplication(string number, string uri, string display, string conf, string international, string national)
        {
            if (config.ExternalApplicationAutostart)
                OpenExternalApplication(number, uri, display, conf, international, national);
        }

        public void SetSearchConfig(string name_attr, string number_attr, string detail_attr)
        {
            searchNameAttr = name_attr;
            searchNumberAttr = number_attr;
            searchDetailAttr = detail_attr;
        }

        /// <summary>
        /// Searches the Outlook contacts whose full name contains the text.
        /// </summary>
        public void SearchContacts(string search_string)
        {
            if (!config.OutlookSearchEnabled)
                return;
            try
            {
                var result = new XElement("result");
                dynamic outlook = Microsoft.VisualBasic.Interaction.CreateObject("Outlook.Application");
                // 10: the default contacts folder.
                foreach (dynamic contact in outlook.GetNamespace("MAPI").GetDefaultFolder(10).Items)
                {
                    string fullName = contact.FullName;
                    if (fullName == null || fullName.IndexOf(search_string, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    string number = contact.BusinessTelephoneNumber;
                    if (string.IsNullOrEmpty(number))
                        number = contact.MobileTelephoneNumber;
                    if (string.IsNullOrEmpty(number))
                        number = contact.HomeTelephoneNumber;
                    result.Add(new XElement("contact", new XAttribute(searchNameAttr, fullName),
                        new XAttribute(searchNumberAttr, number ?? ""), new XAttribute(searchDetailAttr, (string)contact.CompanyName ?? "")));
                }
                SearchComplete(result.ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: contact search failed: {0}", ex.Message);
            }
        }

        public void SearchComplete(string result)
        {
            InvokeScript("pelvovo_search_complete", new object[] { result }, false);
        }

        public void PresenceRequest(string name, string number)
        {
            InvokeScript("pelvovo_presence_request", new object[] { name, number }, false);
        }

        public void NormalizeNumber(string context, string number)
        {
            InvokeScript("pelvovo_normalize_number", new object[] { context, number }, false);
        }

        public void StartIMSession(string contact)
        {
            InvokeScript("pelvovo_start_im", new object[] { contact }, true);
        }

        public void StartPhoneSession(string contact)
        {
            InvokeScript("pelvovo_start_phone", new object[] { contact }, true);
        }

        public Form GetSynchronisingObject()
        {
            return mainForm;
        }

        public void CleanupCOMServer()
        {
            mainForm.BeginInvoke((dCleanupCOMServer)COMServer.Cleanup);
        }

        public void EpRequestComplete(string name)
        {
            trace.Trace("myPBX: presence request for {0} complete", name);
        }

        public void ShowConfig()
        {
            if (configDialog != null)
            {
                configDialog.Activate();
                return;
            }
            try
            {
                configDialog = new Config(this);
                if (configDialog.ShowDialog(mainForm) == DialogResult.OK)
                    ApplyConfig();
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: settings dialog failed: {0}", ex);
            }
            configDialog = null;
        }

        /// <summary>
        /// Writes what the settings dialog stored, then reloads the page or restarts as it asked.
        /// </summary>
        internal void ApplyConfig()
        {
            config.Save();
            UnregisterHotKey();
            RegisterHotKey();
            ((FileTrace)trace).Enabled = config.TraceEnabled;
            if (config.OfficeTraceChanged && officeTrace != null)
                officeTrace.Enabled = config.OfficeTraceEnabled != 0;
            config.OfficeTraceChanged = false;
            if (config.Restart)
                Restart();
            else if (config.Reload)
            {
                currentUrl = config.PrimaryUrl;
                trace.Trace("myPBX: reload {0}", currentUrl);
                browser.Load(currentUrl);
            }
            config.Reload = false;
            config.Restart = false;
        }

        public void LoadLanguage()
        {
            LoadLanguage(config.Language);
        }

        /// <summary>
        /// Sets the resources' culture and relabels what is open.
        /// </summary>
        public void LoadLanguage(string language)
        {
            SetCulture(language);
            menuConfig.Text = Resources.menuConfig;
            menuExit.Text = Resources.menuExit;
            if (menuSoftwarephone != null)
                menuSoftwarephone.Text = Resources.menuSoftwarephone;
            if (configDialog != null && !configDialog.IsDisposed)
                configDialog.LoadLanguage();
            if (menuVideo != null)
            {
                menuVideo.Text = Resources.menuVideo;
                menuWebCam.Text = Resources.menuWebCam;
            }
            if (videoForm != null)
                ((IVideoDisplay)videoForm).LoadLanguage();
            if (webcamForm != null)
                ((IWebcamPreview)webcamForm).LoadLanguage();
            if (sharingForm != null)
                sharingForm.LoadLanguage();
        }

        private void SetCulture(string language)
        {
            try
            {
                CultureInfo culture = string.IsNullOrEmpty(language) ? CultureInfo.InvariantCulture : new CultureInfo(language);
                Resources.Culture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (Exception ex)
            {
                trace.Trace("myPBX: language {0} not available: {1}", language, ex.Message);
            }
        }

        public string translateString(string identifier, params string[] parameters)
        {
            string text = Resources.ResourceManager.GetString(identifier, Resources.Culture) ?? identifier;
            return parameters != null && parameters.Length > 0 ? string.Format(text, parameters) : text;
        }

        /// <summary>
        /// Stops what the program started; the window and tray icon go away.
        /// </summary>
        public void Close()
        {
            trace.Trace("myPBX: close");
            COMServer.Stop();
            COMServer.Close();
            UnregisterHotKey();
            SetActive(false);
            notifications.RemoveAll();
            CloseMedia();
            config.SaveVideoPosition();
            textPeeker.Close();
            softwarephone.Close();
            trayIcon.Visible = false;
            trayIcon.Dispose();
            mainForm.Dispose();
        }

        /// <summary>
        /// The sessions and codecs close off the UI thread, which their windows still need while
        /// they close; the call waits for them.
        /// </summary>
        private void CloseMedia()
        {
            var closing = Task.Run(() =>
            {
                if (videoCodec != null)
                    videoCodec.SetClosing();
                foreach (IRemoteMediaSession session in new IRemoteMediaSession[] { videoSession, collabSession })
                    if (session != null)
                        session.Close();
                foreach (IRemoteMediaCodec codec in new IRemoteMediaCodec[] { videoCodec, collabCodec })
                    if (codec != null)
                        codec.Close();
            });
            while (!closing.IsCompleted)
                Application.DoEvents();
            if (closing.IsFaulted)
                trace.Trace("myPBX: closing media failed: {0}", closing.Exception.InnerException.Message);
        }

        public void Exit()
        {
            Close();
            Application.Exit();
        }
    }

    /// <summary>
    /// The main window; hands its messages to the program.
    /// </summary>
    class MainForm : Form
    {
        private readonly myPBXWrapperApplication app;

        public MainForm(myPBXWrapperApplication app)
        {
            this.app = app;
        }

        protected override void WndProc(ref Message m)
        {
            app.WndProc(ref m);
            base.WndProc(ref m);
        }
    }
}
