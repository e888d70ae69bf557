/*
 * Tests check the application's desktop side: launching the softphone after login and relaunching
 * it for a new user, docking the main form against the screen's working area, and the hotkey,
 * clipboard and user-activity paths into the page. What reached the page is read through PageGot,
 * which scans the browser's ExecutedScripts record. Private state is reached by reflection. Each
 * test resets its settings before StartApp builds and starts the application, and closes the
 * application at the end; the softphone test does so in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using myPBXwrap;
using Xunit;

namespace myPBX.Tests
{
    /// <summary>
    /// Softphone, hotkey, auto appear offline and the window options.
    /// </summary>
    public class DesktopTests
    {
        /// <summary>
        /// Unlike BridgeTests.StartApp, this does not reset settings; every caller here calls
        /// Settings.Reset first.
        /// </summary>
        static myPBXWrapperApplication StartApp()
        {
            return Ui.Run(() => { var a = new myPBXWrapperApplication(); a.Start(); return a; });
        }

        /// <summary>
        /// Internal so that BridgeTests can use it too. A recorded call matches on the method name
        /// and on the exact sequence of its arguments, e.g. ("pelvovo_user_active", false) matches
        /// only a call with the single argument false. The record is locked while it is enumerated.
        /// </summary>
        internal static bool PageGot(myPBXWrapperApplication app, string method, params object[] args)
        {
            lock (app.browser.ExecutedScripts)
                return app.browser.ExecutedScripts.Any(c => c.Key == method && c.Value.SequenceEqual(args));
        }

        [Fact]
        public void LoginStartsSoftphoneAndAChangedLoginRestartsIt()
        {
            // The softphone program appends its "pid: arguments" line to the file named by
            // SOFTPHONE_LOG, so this file shows each launch.
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("SOFTPHONE_LOG", log);
            // The two URLs supply the /gk-addr and /alt-gk hosts in the expected command line. The
            // postfix is appended to the user name to form the /h323 device name.
            Settings.Reset("URL", "http://localhost:9/PBX0/MY/client.htm", "secondaryURL", "http://127.0.0.1:9/PBX0/MY/client.htm",
                "SoftwarephonePath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "softphone.exe"),
                "SoftwarephoneAutostart", 1, "SoftwarephoneDevicePostfix", "-sp");
            var app = StartApp();
            try
            {
                // The session call supplies the /gk-id value, and the credentials supply the user
                // for the device name.
                Ui.Run(() => { app.SessionInfo("gk-domain"); app.Credentials("alice", "secret"); });
                Assert.True(Ui.WaitFor(() => File.ReadAllText(log).Contains("alice")));
                string first = File.ReadAllLines(log)[0];
                // The last argument cannot be predicted, so the expected line reuses the logged
                // value, and only its length of 64 characters is checked.
                Assert.EndsWith(": /hide /gk-addr localhost /alt-gk 127.0.0.1 /gk-id gk-domain /h323 alice-sp /gk-pwdx " + first.Split(' ').Last(), first);
                Assert.Equal(64, first.Split(' ').Last().Length);

                // Only the user name changes, which must launch a new softphone with the new
                // device name.
                Ui.Run(() => app.Credentials("bob", "secret"));
                Assert.True(Ui.WaitFor(() => File.ReadAllText(log).Contains("bob-sp")));
                // The first one ended: gone already, or ending.
                int pid = int.Parse(first.Split(':')[0]);
                // The first process either has already gone or exits within five seconds.
                Assert.True(Process.GetProcesses().All(p => p.Id != pid) || Process.GetProcessById(pid).WaitForExit(5000));
            }
            finally
            {
                Ui.Run(() => app.Close());
            }
        }

        [Fact]
        public void DockingPutsTheWindowAtTheEdgeOfTheWorkingArea()
        {
            // The assertions expect docking value 2 to put the form flush right at the working
            // area's full height. With startMinimized set, the test also shows that docking makes
            // the form visible.
            Settings.Reset("docking", 2, "startMinimized", 1);
            var app = StartApp();
            var area = Screen.PrimaryScreen.WorkingArea;
            Ui.Run(() =>
            {
                Assert.True(app.mainForm.Visible);
                Assert.Equal(area.Right, app.mainForm.Right);
                Assert.Equal(area.Top, app.mainForm.Top);
                Assert.Equal(area.Height, app.mainForm.Height);
                app.Close();
            });
        }

        [Fact]
        public void HotkeyShowsTheWindowAndPeekedTextAndUserActivityReachThePage()
        {
            Settings.Reset("startMinimized", 1, "HotKeyAction", 1);
            var app = StartApp();
            // Reads a non-public instance field by name; it throws if the field does not exist.
            T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
            Ui.Run(() =>
            {
                // The messages are built once and fed straight to app.WndProc, so no real key
                // press or clipboard listener is involved.
                var hotkey = Message.Create(app.mainForm.Handle, User32.WM_HOTKEY, (IntPtr)1, IntPtr.Zero);
                var clipboard = Message.Create(app.mainForm.Handle, User32.WM_CLIPBOARDUPDATE, IntPtr.Zero, IntPtr.Zero);
                app.WndProc(ref hotkey);
                Assert.True(app.mainForm.Visible);

                // The copy action takes the clipboard change that its own Ctrl+C brings, and not a
                // later one when that Ctrl+C copied nothing (the clipboard listener is Windows'; it is
                // taken as registered here).
                app.config.HotKeyAction = HotkeyAction.COPY;
                // Initialized has a non-public setter, so it is set through reflection. It is set
                // back to false after the sequence.
                MethodInfo listening = typeof(TextPeeker).GetProperty("Initialized").GetSetMethod(true);
                listening.Invoke(app.textPeeker, new object[] { true });
                // First press: the clipboard update that follows is expected to be taken and sent
                // to the page as the number.
                app.WndProc(ref hotkey);
                Clipboard.SetText("+49 7031 730090");
                app.WndProc(ref clipboard);
                // Second press: no update arrives during the sleep, so the later update must be
                // ignored. The final assertion checks that "+49 1" never reaches the page.
                app.WndProc(ref hotkey);
                System.Threading.Thread.Sleep(1500);
                Clipboard.SetText("+49 1");
                app.WndProc(ref clipboard);
                listening.Invoke(app.textPeeker, new object[] { false });

                // A delay set in the settings applies on the page's next setActive(true); none runs while it is "never".
                app.container.pelvovo_setActive(true);
                // With AutoAppearOffline left at its reset value, setActive(true) starts no timer.
                Assert.False(Field<bool>(app.activityMonitor, "running"));
                app.config.AutoAppearOffline = 5;
                app.container.pelvovo_setActive(true);
                Assert.True(Field<bool>(app.activityMonitor, "running"));
                // The value 5 becomes 300000 ms (5 × 60 × 1000), so the setting counts minutes.
                Assert.Equal(300000, Field<System.Timers.Timer>(app.activityMonitor, "timer").Interval);
                // The private elapsed handler is called directly with null sender and arguments
                // instead of waiting five minutes. It is expected to report the user as inactive
                // to the page.
                typeof(UserAcitivityMonitor).GetMethod("TimerElapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app.activityMonitor, new object[] { null, null });
            });
            Assert.True(Ui.WaitFor(() => PageGot(app, "pelvovo_paste_number", "+49 7031 730090") && PageGot(app, "pelvovo_user_active", false)));
            Assert.False(PageGot(app, "pelvovo_paste_number", "+49 1"));
            Ui.Run(() => app.Close());
        }
    }
}
