/*
 * Tests starting the application and its settings against the per-user settings key that
 * Settings.Reset empties and fills. One test shows the window and falls back to the secondary URL,
 * and one keeps it hidden. Another drives the settings dialog and reads the saved values back
 * through a new Configuration. The last checks how the installer's value names map to
 * Configuration properties, and that a value stored for all users is read when the user has none.
 */
using System.Linq;
using System.Windows.Forms;
using myPBXwrap;
using Xunit;

namespace myPBX.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsPrimaryPageAndSwitchesToSecondaryAfterLoadError()
        {
            // Writes a temp page titled "Secondary" and returns its file URI, so a successful load
            // can be seen in the browser title.
            string secondary = Settings.Page("Secondary");
            // The primary URL names a file that does not exist, so loading it fails and the
            // secondary URL is used.
            Settings.Reset("URL", "file:///nonexistent/client.htm", "secondaryURL", secondary);
            var app = Ui.Run(() => { var a = new myPBXWrapperApplication(); a.Start(); return a; });
            try
            {
                Assert.True(Ui.Run(() => app.mainForm.Visible));
                // Switching happens after the load error, so the test polls; the title shows that
                // the secondary page loaded.
                Assert.True(Ui.WaitFor(() => app.browser.Address == secondary && app.browser.Title == "Secondary"));
            }
            finally
            {
                // Closes the application even when an assertion fails, so the next test gets a
                // clean UI thread.
                Ui.Run(() => app.Close());
            }
        }

        [Fact]
        public void StartMinimizedKeepsTheWindowHidden()
        {
            Settings.Reset("URL", Settings.Page("Primary"), "startMinimized", 1);
            var app = Ui.Run(() => { var a = new myPBXWrapperApplication(); a.Start(); return a; });
            Assert.Equal(Settings.Page("Primary"), app.browser.Address);
            Assert.False(Ui.Run(() => app.mainForm.Visible));
            Ui.Run(() => app.Close());
        }

        [Fact]
        public void SettingsDialogSaveIsWrittenAndReadBack()
        {
            Settings.Reset("URL", Settings.Page("Primary"), "officePresence", 0);
            var app = Ui.Run(() => new myPBXWrapperApplication());
            // Posted with BeginInvoke so that Ui.Run returns even if ShowConfig only returns when
            // the dialog closes.
            Ui.Run(() => app.mainForm.BeginInvoke((MethodInvoker)app.ShowConfig));
            Assert.True(Ui.WaitFor(() => app.configDialog != null && app.configDialog.Visible));
            Ui.Run(() =>
            {
                var d = app.configDialog;
                // All tabs but video (not supported here) and softphone (no path set).
                Assert.Equal(4, Find<TabControl>(d, "tabControl1").TabPages.Count);
                // With Office presence off, the Office tab shows the contact search alone, on its first row.
                Find<TabControl>(d, "tabControl1").SelectedTab = Find<TabPage>(d, "tabPageOffice");
                Label searchLabel = Find<Label>(d, "labelOutlookContactSearch");
                CheckBox searchCheck = Find<CheckBox>(d, "OutlookContactSearchCheck");
                Assert.False(Find<Label>(d, "labelOfficePresenceLogging").Visible);
                Assert.True(searchLabel.Visible && searchCheck.Visible && searchCheck.Left > searchLabel.Right);
                // Both controls sit on the first row, at 9 pixels from the top.
                Assert.Equal(new[] { 9, 9 }, new[] { searchLabel.Top, searchCheck.Top });
                Find<TextBox>(d, "secondaryUrl").Text = "10.0.0.1";
                // Index 2 in the presence list is stored as 5 in AutoAppearOffline.
                Find<ComboBox>(d, "AutoPresenceCombo").SelectedIndex = 2;
                // Index 2 gives the key F1 with modifier 1, which the dialog later shows as "Alt +
                // F1".
                Find<ComboBox>(d, "HotkeyCombo").SelectedIndex = 2;
                Find<ComboBox>(d, "HotkeyActionCombo").SelectedIndex = 1;
                Find<CheckBox>(d, "StartMinimizedCheck").Checked = true;
                Find<CheckBox>(d, "AutostartCheck").Checked = true;
                Find<Button>(d, "SaveBtn").PerformClick();
            });
            // The dialog field goes back to null once the dialog has closed after saving.
            Assert.True(Ui.WaitFor(() => app.configDialog == null));
            // A new Configuration reads the values again from the registry, not from the open
            // application.
            var read = new Configuration();
            Assert.Equal("http://10.0.0.1/PBX0/MY/client.htm", read.SecondaryUrl);
            Assert.Equal(5, read.AutoAppearOffline);
            Assert.Equal(Keys.F1, (Keys)read.HotKey);
            Assert.Equal(1, read.HotKeyMod);
            Assert.Equal(HotkeyAction.SHOW, read.HotKeyAction);
            Assert.True(read.StartMinimized);
            Assert.True(read.Autostart);

            // The next open shows what was stored; autostart off removes the Run value.
            Ui.Run(() => app.mainForm.BeginInvoke((MethodInvoker)app.ShowConfig));
            Assert.True(Ui.WaitFor(() => app.configDialog != null && app.configDialog.Visible));
            Ui.Run(() =>
            {
                Assert.Equal("Alt + F1", Find<ComboBox>(app.configDialog, "HotkeyCombo").Text);
                Assert.Equal(2, Find<ComboBox>(app.configDialog, "AutoPresenceCombo").SelectedIndex);
                Assert.True(Find<CheckBox>(app.configDialog, "AutostartCheck").Checked);
                Find<CheckBox>(app.configDialog, "AutostartCheck").Checked = false;
                Find<Button>(app.configDialog, "SaveBtn").PerformClick();
            });
            Assert.True(Ui.WaitFor(() => app.configDialog == null));
            Assert.False(new Configuration().Autostart);
            Ui.Run(() => app.Close());
        }

        [Fact]
        public void InstallerValueNamesAreReadWithMachineFallback()
        {
            Settings.Reset("URL", "http://pbx/PBX0/MY/client.htm", "secondaryURL", "http://pbx2", "officePresence", 0,
                "traceEnabled", 1, "officeTraceEnabled", 1, "autoAppearOffline", 10, "ExternalApplicationName", "App",
                "ExternalApplicationPath", "/bin/echo", "ExternalApplicationParameters", "{number}", "ExternalApplicationAutostart", 1,
                "showInTaskbar", 0, "startMinimized", 1, "docking", 2, "HotKey", 113, "HotKeyMod", 4, "HotKeyAction", 1,
                "videoEnabled", 0, "videoProxy", "p", "language", "de");
            var c = new Configuration();
            // Assert.Equal compares each element together with its type. officePresence and
            // officeTraceEnabled stay ints; traceEnabled, showInTaskbar and videoEnabled become
            // bools; docking 2 gives DOCK_RIGHT; HotKeyAction 1 gives SHOW.
            Assert.Equal(new object[] { "http://pbx/PBX0/MY/client.htm", "http://pbx2", 0, true, 1, 10, "App", "/bin/echo", "{number}", true,
                false, true, DockingMode.DOCK_RIGHT, 113, 4, HotkeyAction.SHOW, false, "p", "de" },
                new object[] { c.PrimaryUrl, c.SecondaryUrl, c.OfficePresenceEnabled, c.TraceEnabled, c.OfficeTraceEnabled, c.AutoAppearOffline,
                c.ExternalApplicationName, c.ExternalApplicationPath, c.ExternalApplicationParameters, c.ExternalApplicationAutostart,
                c.ShowInTaskbar, c.StartMinimized, c.Docking, c.HotKey, c.HotKeyMod, c.HotKeyAction, c.VideoEnabled, c.VideoProxy, c.Language });

            // Without a user value, the all-users value of the installer counts.
            Settings.Reset();
            // After Reset with no pairs, the user key is empty, so the value written under the
            // local machine key is the only one. Writing it needs rights to change that key.
            using (var machine = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Settings.Key))
                machine.SetValue("URL", "http://machine");
            try
            {
                Assert.Equal("http://machine", new Configuration().PrimaryUrl);
            }
            finally
            {
                // Removes the local machine key even if the assertion fails, so other tests do not
                // read it.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Settings.Key, false);
            }
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; Single throws when no control or more than one control
            // has the name, so the test fails instead of using the wrong control.
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
