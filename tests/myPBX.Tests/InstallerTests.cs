/*
 * Tests run the installer's Commit and Uninstall against the current user's registry and check the
 * configuration, URL handlers and autostart that each leaves. The existing values under
 * Configuration.RegistryPath and the Run entry are saved first and written back in finally,
 * because uninstalling deletes them. Installer arguments are given as name=value strings, as an
 * InstallContext expects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using Microsoft.Win32;
using myPBXwrap;
using Xunit;

namespace myPBX.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Per-user Run key; its "pelvovo myPBX" value is saved before the test and restored after
        /// it.
        /// </summary>
        const string RunPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// The context is built from the name=value arguments, with no log file path.
        /// </summary>
        static myPBXwrap.Installer Installer(params string[] args)
        {
            // Values in lower case: Mono's InstallContext lowers them.
            return new myPBXwrap.Installer { Context = new InstallContext(null, args) };
        }

        [Fact]
        public void InstallWritesSettingsAndHandlersUninstallRemovesThem()
        {
            Registry.CurrentUser.CreateSubKey("Software\\Classes").Close(); // always there on Windows
            var saved = new Dictionary<string, object>();
            // The settings key may be absent, in which case no values are saved.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Configuration.RegistryPath))
                foreach (string name in key != null ? key.GetValueNames() : new string[0])
                    saved[name] = key.GetValue(name);
            object run = Registry.GetValue("HKEY_CURRENT_USER\\" + RunPath, "pelvovo myPBX", null);
            try
            {
                // No appname etc.: the values after them (lang) must still be written.
                Installer("targetdir=/opt/mypbx/", "url=https://pbx.example.com/pbx0/", "officepresence=false",
                    "autostart=true", "docking=right", "hotkeyaction=show", "lang=de").Commit(new Hashtable());
                var config = new Configuration();
                Assert.Equal("https://pbx.example.com/pbx0/", config.PrimaryUrl);
                // The string arguments are expected to map to stored types: "officepresence=false"
                // to 0, "docking=right" and "hotkeyaction=show" to their enum values.
                Assert.Equal(0, config.OfficePresenceEnabled);
                Assert.Equal(DockingMode.DOCK_RIGHT, config.Docking);
                Assert.Equal(HotkeyAction.SHOW, config.HotKeyAction);
                Assert.Equal("de", config.Language);
                Assert.True(config.Autostart);
                // The target directory's trailing slash is dropped and the executable name is
                // joined with a backslash, so "/opt/mypbx/" gives "/opt/mypbx\myPBXDial.exe",
                // quoted and followed by the quoted %1 argument.
                foreach (string handler in new[] { "tel", "callto", "sip" })
                    Assert.Equal("\"/opt/mypbx\\myPBXDial.exe\" \"%1\"", Registry.GetValue("HKEY_CURRENT_USER\\Software\\Classes\\" + handler + "\\shell\\open\\command", "", null));

                // Uninstall takes targetdir without a trailing slash. It must remove the whole
                // settings key and the handler keys, and turn autostart off.
                Installer("targetdir=/opt/mypbx").Uninstall(new Hashtable());
                Assert.Null(Registry.CurrentUser.OpenSubKey(Configuration.RegistryPath));
                Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\Classes\\sip"));
                Assert.False(new Configuration().Autostart);
            }
            finally
            {
                // Registry.SetValue recreates the settings key if uninstall removed it.
                foreach (var value in saved)
                    Registry.SetValue("HKEY_CURRENT_USER\\" + Configuration.RegistryPath, value.Key, value.Value);
                // The Run value is written back only if it existed before the test.
                if (run != null)
                    Registry.SetValue("HKEY_CURRENT_USER\\" + RunPath, "pelvovo myPBX", run);
            }
        }
    }
}
