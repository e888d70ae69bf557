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
        static myPBXWrapperApplication StartApp()
        {
            return Ui.Run(() => { var a = new myPBXWrapperApplication(); a.Start(); return a; });
        }

        internal static bool PageGot(myPBXWrapperApplication app, string method, params object[] args)
        {
            lock (app.browser.ExecutedScripts)
                return app.browser.ExecutedScripts.Any(c => c.Key == method && c.Value.SequenceEqual(args));
        }

        [Fact]
        public void LoginStartsSoftphoneAndAChangedLoginRestartsIt()
        {
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("SOFTPHONE_LOG", log);
            Settings.Reset("URL", "http://localhost:9/PBX0/MY/client.htm", "secondaryURL", "http://127.0.0.1:9/PBX0/MY/client.htm",
                "SoftwarephonePath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "softphone.exe"),
                "SoftwarephoneAutostart", 1, "SoftwarephoneDevicePostfix", "-sp");
            var app = StartApp();
            try
            {
                Ui.Run(() => { app.SessionInfo("gk-domain"); app.Credentials("alice", "secret"); });
                Assert.True(Ui.WaitFor(() => File.ReadAllText(log).Contains("alice")));
                string first = File.ReadAllLines(log)[0];
                Assert.EndsWith(": /hide /gk-addr localhost /alt-gk 127.0.0.1 /gk-id gk-domain /h323 alice-sp /gk-pwdx " + first.Split(' ').Last(), first);
                Assert.Equal(64, first.Split(' ').Last().Length);

                Ui.Run(() => app.Credentials("bob", "secret"));
                Assert.True(Ui.WaitFor(() => File.ReadAllText(log).Contains("bob-sp")));
                Assert.True(Process.GetProcessById(int.Parse(first.Split(':')[0])).WaitForExit(5000));
            }
            finally
            {
                Ui.Run(() => app.Close());
            }
        }

        [Fact]
        public void DockingPutsTheWindowAtTheEdgeOfTheWorkingArea()
        {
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
            Settings.Reset("startMinimized", 1, "HotKeyAction", 1, "autoAppearOffline", 5);
            var app = StartApp();
            Ui.Run(() =>
            {
                var m = Message.Create(app.mainForm.Handle, User32.WM_HOTKEY, (IntPtr)1, IntPtr.Zero);
                app.WndProc(ref m);
                Assert.True(app.mainForm.Visible);
                app.GotText("+49 7031 730090");
                typeof(UserAcitivityMonitor).GetMethod("TimerElapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app.activityMonitor, new object[] { null, null });
            });
            Assert.True(Ui.WaitFor(() => PageGot(app, "pelvovo_paste_number", "+49 7031 730090") && PageGot(app, "pelvovo_user_active", false)));
            Ui.Run(() => app.Close());
        }
    }
}
