using System;
using System.IO;
using Microsoft.Win32;

namespace myPBXwrap
{
    /// <summary>
    /// The program's settings under Software\pelvovo\myPBX: read from HKCU, else HKLM (where the
    /// installer puts an all-users setup), else the defaults; saved to HKCU. Value names are the
    /// installer's.
    /// </summary>
    public class Configuration
    {
        public const string RegistryPath = "Software\\pelvovo\\myPBX";
        const string RunPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        const string RunValue = "pelvovo myPBX";

        public string PrimaryUrl { get; set; }
        public string SecondaryUrl { get; set; }
        public int OfficePresenceEnabled { get; set; }
        public bool TraceEnabled { get; set; }
        public int OfficeTraceEnabled { get; set; }
        public bool OfficeTraceChanged { get; set; }
        public int AutoAppearOffline { get; set; }
        public string ExternalApplicationName { get; set; }
        public string ExternalApplicationPath { get; set; }
        public string ExternalApplicationParameters { get; set; }
        public bool ExternalApplicationAutostart { get; set; }
        public bool ShowInTaskbar { get; set; }
        public bool StartMinimized { get; set; }
        public DockingMode Docking { get; set; }
        public int HotKey { get; set; }
        public int HotKeyMod { get; set; }
        public HotkeyAction HotKeyAction { get; set; }
        public bool VideoEnabled { get; set; }
        public string VideoProxy { get; set; }
        public bool NotificationsEnabled { get; set; }
        public string Language { get; set; }
        public bool OutlookSearchEnabled { get; set; }
        public int ConfigHideMask { get; set; }
        public string SoftwarephonePath { get; set; }
        public string SoftwarephoneConfigurationPath { get; set; }
        public bool SoftwarephoneAutostart { get; set; }
        public string SoftwarephoneDevicePostfix { get; set; }
        public int VideoLocX { get; set; }
        public int VideoLocY { get; set; }
        public int VideoSizeX { get; set; }
        public int VideoSizeY { get; set; }
        public string DefaultIMProvider { get; set; }
        public bool Autostart { get; set; }
        public bool AutostartForced { get; private set; }

        /// <summary>
        /// Set by the settings dialog when a change needs a page reload or a program restart.
        /// </summary>
        public bool Reload { get; set; }
        public bool Restart { get; set; }

        /// <summary>
        /// Set by the program once the video codec initialized.
        /// </summary>
        public bool VideoSupported { get; set; }

        public string TracePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "pelvovo", "myPBX"); }
        }

        public string OfficeTracePath
        {
            get { return Path.Combine(TracePath, "OfficeIntegration"); }
        }

        public string[] IMProviders
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\IM Providers"))
                    return key != null ? key.GetSubKeyNames() : new string[0];
            }
        }

        public Configuration()
        {
            PrimaryUrl = ReadString("URL", "");
            SecondaryUrl = ReadString("secondaryURL", "");
            OfficePresenceEnabled = ReadInt("officePresence", 1);
            TraceEnabled = ReadInt("traceEnabled", 0) != 0;
            OfficeTraceEnabled = ReadInt("officeTraceEnabled", 0);
            AutoAppearOffline = ReadInt("autoAppearOffline", 0);
            ExternalApplicationName = ReadString("ExternalApplicationName", "");
            ExternalApplicationPath = ReadString("ExternalApplicationPath", "");
            ExternalApplicationParameters = ReadString("ExternalApplicationParameters", "");
            ExternalApplicationAutostart = ReadInt("ExternalApplicationAutostart", 0) != 0;
            ShowInTaskbar = ReadInt("showInTaskbar", 1) != 0;
            StartMinimized = ReadInt("startMinimized", 0) != 0;
            Docking = (DockingMode)ReadInt("docking", 0);
            HotKey = ReadInt("HotKey", 0);
            HotKeyMod = ReadInt("HotKeyMod", 0);
            HotKeyAction = (HotkeyAction)ReadInt("HotKeyAction", 0);
            VideoEnabled = ReadInt("videoEnabled", 1) != 0;
            VideoProxy = ReadString("videoProxy", "");
            NotificationsEnabled = ReadInt("notificationsEnabled", 1) != 0;
            Language = ReadString("language", "en");
            OutlookSearchEnabled = ReadInt("OutlookSearchEnabled", 0) != 0;
            ConfigHideMask = ReadInt("ConfigHideMask", 0);
            SoftwarephonePath = ReadString("SoftwarephonePath", "");
            SoftwarephoneConfigurationPath = ReadString("SoftwarephoneConfigurationPath", "");
            SoftwarephoneAutostart = ReadInt("SoftwarephoneAutostart", 0) != 0;
            SoftwarephoneDevicePostfix = ReadString("SoftwarephoneDevicePostfix", "");
            VideoLocX = ReadInt("VideoLocX", 0);
            VideoLocY = ReadInt("VideoLocY", 0);
            VideoSizeX = ReadInt("VideoSizeX", 0);
            VideoSizeY = ReadInt("VideoSizeY", 0);
            DefaultIMProvider = registry.readValue(Registry.CurrentUser, new string[] { "Software", "IM Providers" }, "DefaultIMApp", null) as string;
            Autostart = ReadRun(Registry.CurrentUser) != null;
            AutostartForced = ReadRun(Registry.LocalMachine) != null;
        }

        public void Save()
        {
            Write("URL", PrimaryUrl);
            Write("secondaryURL", SecondaryUrl);
            Write("officePresence", OfficePresenceEnabled);
            Write("traceEnabled", TraceEnabled ? 1 : 0);
            Write("officeTraceEnabled", OfficeTraceEnabled);
            Write("autoAppearOffline", AutoAppearOffline);
            Write("ExternalApplicationName", ExternalApplicationName);
            Write("ExternalApplicationPath", ExternalApplicationPath);
            Write("ExternalApplicationParameters", ExternalApplicationParameters);
            Write("ExternalApplicationAutostart", ExternalApplicationAutostart ? 1 : 0);
            Write("showInTaskbar", ShowInTaskbar ? 1 : 0);
            Write("startMinimized", StartMinimized ? 1 : 0);
            Write("docking", (int)Docking);
            Write("HotKey", HotKey);
            Write("HotKeyMod", HotKeyMod);
            Write("HotKeyAction", (int)HotKeyAction);
            Write("videoEnabled", VideoEnabled ? 1 : 0);
            Write("videoProxy", VideoProxy);
            Write("language", Language);
            Write("OutlookSearchEnabled", OutlookSearchEnabled ? 1 : 0);
            Write("SoftwarephoneAutostart", SoftwarephoneAutostart ? 1 : 0);
            Write("SoftwarephoneDevicePostfix", SoftwarephoneDevicePostfix);
            Write("VideoLocX", VideoLocX);
            Write("VideoLocY", VideoLocY);
            Write("VideoSizeX", VideoSizeX);
            Write("VideoSizeY", VideoSizeY);
            if (DefaultIMProvider != null)
                registry.writeValue(Registry.CurrentUser, new string[] { "Software", "IM Providers" }, "DefaultIMApp", DefaultIMProvider);
            try
            {
                using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunPath))
                {
                    if (Autostart)
                        run.SetValue(RunValue, System.Windows.Forms.Application.ExecutablePath);
                    else
                        run.DeleteValue(RunValue, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the webcam preview's place and size, which the preview changes itself, where they
        /// differ from what is stored; no other setting, and no all-users value, is copied to HKCU.
        /// </summary>
        public void SaveVideoPosition()
        {
            string[] names = { "VideoLocX", "VideoLocY", "VideoSizeX", "VideoSizeY" };
            int[] values = { VideoLocX, VideoLocY, VideoSizeX, VideoSizeY };
            for (int i = 0; i < names.Length; i++)
                if (ReadInt(names[i], 0) != values[i])
                    Write(names[i], values[i]);
        }

        private static object Read(string name)
        {
            foreach (RegistryKey root in new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                try
                {
                    using (RegistryKey key = root.OpenSubKey(RegistryPath))
                    {
                        object value = key != null ? key.GetValue(name) : null;
                        if (value != null)
                            return value;
                    }
                }
                catch { }
            }
            return null;
        }

        private static string ReadString(string name, string defval)
        {
            return Read(name) as string ?? defval;
        }

        private static int ReadInt(string name, int defval)
        {
            object value = Read(name);
            int result;
            if (value is int)
                return (int)value;
            return value != null && int.TryParse(value.ToString(), out result) ? result : defval;
        }

        private static string ReadRun(RegistryKey root)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(RunPath))
                    return key != null ? key.GetValue(RunValue) as string : null;
            }
            catch
            {
                return null;
            }
        }

        private static void Write(string name, object value)
        {
            registry.writeValue(Registry.CurrentUser, new string[] { "Software", "pelvovo", "myPBX" }, name, value ?? "");
        }
    }
}
