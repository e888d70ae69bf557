using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using myPBXwrap.lang;
using myPBXwrap.Properties;
using pelvovo.Common;

namespace myPBXwrap
{
    /// <summary>
    /// The program: owns the main window with the browser on the PBX page, the tray icon and the
    /// subsystems, and serves the page's calls that ctiWinFormContainer hands on.
    /// </summary>
    public class myPBXWrapperApplication : ITranslation
    {
        public Configuration config;
        internal ITrace trace;
        internal Form mainForm;
        internal ChromiumWebBrowser browser;
        internal NotifyIcon trayIcon;
        internal Config configDialog;
        private MenuItem menuConfig;
        private MenuItem menuExit;
        private string currentUrl;

        public myPBXWrapperApplication()
        {
            config = new Configuration();
            trace = new FileTrace(config.TracePath, config.TraceEnabled);
            trace.Trace("myPBX: start, version {0}", Application.ProductVersion);
            SetCulture(config.Language);

            mainForm = new Form();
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

            trayIcon = new NotifyIcon();
            trayIcon.Icon = ResourcesIcons.IconDisconnected;
            trayIcon.Text = "myPBX";
            trayIcon.ContextMenu = new ContextMenu();
            menuConfig = trayIcon.ContextMenu.MenuItems.Add(Resources.menuConfig, (s, e) => ShowConfig());
            menuExit = trayIcon.ContextMenu.MenuItems.Add(Resources.menuExit, (s, e) => Exit());
            trayIcon.DoubleClick += (s, e) => Show();
            trayIcon.Visible = true;
        }

        /// <summary>
        /// Shows the main window unless the program starts minimized in the tray.
        /// </summary>
        public void Start()
        {
            if (!config.StartMinimized)
                mainForm.Show();
        }

        /// <summary>
        /// A failed load switches between the primary and the secondary URL, when the other one is
        /// set.
        /// </summary>
        private void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            trace.Trace("myPBX: load of {0} failed: {1}", e.FailedUrl, e.ErrorText);
            mainForm.BeginInvoke((MethodInvoker)delegate
            {
                string other = currentUrl == config.PrimaryUrl ? config.SecondaryUrl : config.PrimaryUrl;
                if (e.FailedUrl != currentUrl || string.IsNullOrWhiteSpace(other))
                    return;
                currentUrl = other;
                trace.Trace("myPBX: loading {0}", currentUrl);
                browser.Load(currentUrl);
            });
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
            ((FileTrace)trace).Enabled = config.TraceEnabled;
            if (config.Restart)
            {
                trace.Trace("myPBX: restart");
                Close();
                Application.Restart();
            }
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
            if (configDialog != null && !configDialog.IsDisposed)
                configDialog.LoadLanguage();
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
            trayIcon.Visible = false;
            trayIcon.Dispose();
        }

        public void Exit()
        {
            Close();
            mainForm.Dispose();
            Application.Exit();
        }
    }
}
