/*
 * Tests drive the application's desktop notification manager directly and check its pop-up
 * windows: the window type per kind, texts, visible buttons, callbacks to the page, updating,
 * removal, auto-hide, disabling and stacking. xUnit builds a new instance for each test, so every
 * test gets a fresh application with settings reset and pop-ups placed top left, and Dispose
 * closes it afterwards. Windows are found by the text of their "title" control. Page callbacks are
 * read from the browser's ExecutedScripts record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using pelvovo.Common;
using pelvovo.DesktopNotifications;
using Xunit;

namespace myPBX.Tests
{
    public class NotificationTests : IDisposable
    {
        readonly myPBXwrap.myPBXWrapperApplication app;
        readonly IDesktopNotificationManager manager;

        /// <summary>
        /// The callbacks that reached the page, as "id message".
        /// </summary>
        List<string> Calls
        {
            // Each entry joins the callback's first two arguments, e.g. "3 open" for notification
            // id 3 and message "open".
            get
            {
                Ui.Run(() => { });
                lock (app.browser.ExecutedScripts)
                    return app.browser.ExecutedScripts.Where(c => c.Key == "pelvovo_notification_callback").Select(c => c.Value[0] + " " + c.Value[1]).ToList();
            }
        }

        public NotificationTests()
        {
            Settings.Reset();
            app = Ui.Run(() => new myPBXwrap.myPBXWrapperApplication());
            manager = app.notifications;
            // With top-left placement, later pop-ups stack below earlier ones, which the slot test
            // relies on.
            Ui.Run(() => manager.SetPosition(DektopNotificationPosition.TopLeft));
        }

        public void Dispose()
        {
            Ui.Run(() => app.Close());
        }

        /// <summary>
        /// Only visible, undisposed windows count, so a closed window yields null.
        /// </summary>
        static Form Window(string title)
        {
            return Ui.Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => !f.IsDisposed && f.Visible && f.Controls["title"]?.Text == title));
        }

        static void Click(Form window, string control)
        {
            Ui.Run(() =>
            {
                // Controls other than buttons get their click by invoking the protected OnClick
                // through reflection.
                Control c = window.Controls[control];
                if (c is Button)
                    ((Button)c).PerformClick();
                else
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
            });
        }

        static int Top(string title)
        {
            return Ui.Run(() => Window(title).Top);
        }

        [Fact]
        public void TextAndCallWindowsAnswerTheirMessages()
        {
            int text = Ui.Run(() => manager.Add("Text", "line", false, "open", null, null, null));
            // The text is split at the newline; its second line is expected in the "text2"
            // control.
            int call = Ui.Run(() => manager.Add("Call", "caller\nnumber", false, "open call", "accept", "reject", null));
            Form textWindow = Window("Text");
            Form callWindow = Window("Call");
            Assert.IsType<DesktopNotificationWindowText>(textWindow);
            Assert.IsType<DesktopNotificationWindowCall>(callWindow);
            Assert.Equal("line", Ui.Run(() => textWindow.Controls["text"].Text));
            Assert.Equal("number", Ui.Run(() => callWindow.Controls["text2"].Text));

            Click(textWindow, "text");
            Click(callWindow, "acceptButton");
            Click(callWindow, "rejectButton");
            Click(callWindow, "title");
            // The text window's text and the call window's title both send the window's open
            // message. Accept and reject send their own messages, each prefixed with the id
            // returned by Add.
            Assert.Equal(new[] { text + " open", call + " accept", call + " reject", call + " open call" }, Calls);

            // Without reject message the call window hides that button.
            Ui.Run(() => manager.Add("Call2", "", false, null, "accept", null, null));
            // The call window hides its reject button when no reject message is given.
            Assert.False(Ui.Run(() => Window("Call2").Controls["rejectButton"].Visible));

            Click(textWindow, "closeButton");
            Assert.True(Ui.Run(() => textWindow.IsDisposed));
            // The close button disposes the window without adding a callback, so the count stays
            // at 4.
            Assert.Equal(4, Calls.Count);
        }

        [Fact]
        public void VisibilityWindowOffersItsLevels()
        {
            // Level 1: otf without note is not offered.
            int first = Ui.Run(() => manager.AddVisibility("Vis", "text", "visibility", "On", "Pres", null, "Otf", "Dlg", "Ids", "on desc", null, null, null, null, null));
            Form window = Window("Vis");
            Assert.IsType<DesktopNotificationWindowVisibility>(window);
            string[] shown = Ui.Run(() => window.Controls.OfType<Button>().Where(b => b.Visible).Select(b => b.Text).ToArray());
            // With no note, only these four buttons are visible; note and otf are not offered.
            Assert.Equal(new[] { "On", "Pres", "Dlg", "Ids" }, shown);
            Assert.Equal("on desc", Ui.Run(() => window.Controls["onlineDescription"].Text));
            Click(window, "presenceButton");

            int third = Ui.Run(() => manager.AddVisibility("Vis3", "text", "vis3", "On", "Pres", "Note", "Otf", "Dlg", "Ids", null, null, null, "otf desc", null, null));
            Form window3 = Window("Vis3");
            Assert.Equal("otf desc", Ui.Run(() => window3.Controls["otfDescription"].Text));
            Click(window3, "noteButton");
            Click(window3, "otfButton");
            Click(window3, "idsButton");
            // A visibility callback's message is the window's visibility value followed by the
            // chosen button, e.g. "vis3 note".
            Assert.Equal(new[] { first + " visibility presence", third + " vis3 note", third + " vis3 otf", third + " vis3 ids" }, Calls);

            Click(window3, "closeButton");
            Assert.True(Ui.Run(() => window3.IsDisposed));
            Assert.Equal(4, Calls.Count);
        }

        [Fact]
        public void UpdateRemoveAndDisable()
        {
            int a = Ui.Run(() => manager.Add("A", "a", false, null, null, null, null));
            int b = Ui.Run(() => manager.Add("B", "b", false, null, null, null, null));
            // Ids are unique per notification.
            Assert.NotEqual(a, b);
            // Update changes both title and text, so the window is then found under "A2".
            Ui.Run(() => manager.Update(a, "A2", "a2"));
            Form window = Window("A2");
            Assert.Equal("a2", Ui.Run(() => window.Controls["text"].Text));

            Ui.Run(() => manager.Remove(a));
            Assert.True(Ui.Run(() => window.IsDisposed));
            Assert.NotNull(Window("B"));
            // RemoveAll closes every remaining window.
            Ui.Run(() => manager.RemoveAll());
            Assert.Null(Window("B"));

            // Auto-hide removes the pop-up after its timeout.
            Ui.Run(() => manager.Add("Auto", "", true, null, null, null, null));
            Assert.NotNull(Window("Auto"));
            // The window is expected to disappear on its own after the auto-hide timeout.
            Assert.True(Ui.WaitFor(() => Window("Auto") == null));

            // Disabling closes what is open and shows nothing more.
            Ui.Run(() => manager.Add("C", "", false, null, null, null, null));
            Ui.Run(() => manager.SetEnabled(false));
            Assert.Null(Window("C"));
            // A disabled manager returns id 0 for a new notification and shows no window.
            Assert.Equal(0, Ui.Run(() => manager.Add("D", "", false, null, null, null, null)));
            Assert.Null(Window("D"));
        }

        [Fact]
        public void SlotsCloseUpAfterRemovalAndATallPopUpIsNotCovered()
        {
            int a = Ui.Run(() => manager.Add("S1", "", false, null, null, null, null));
            Ui.Run(() => manager.AddVisibility("S2", "", "v", "On", "Pres", "Note", "Otf", "Dlg", "Ids", null, null, null, null, null, null));
            Ui.Run(() => manager.Add("S3", "", false, null, null, null, null));
            int[] tops = { Top("S1"), Top("S2"), Top("S3") };
            // Windows stack downward in the order they were added, and the taller visibility
            // window must not overlap the one below it.
            Assert.True(tops[0] < tops[1] && tops[1] < tops[2]);
            Assert.False(Ui.Run(() => Window("S2").Bounds.IntersectsWith(Window("S3").Bounds)));

            Ui.Run(() => manager.Remove(a));
            // Removing the top pop-up moves the next one up into its slot.
            Assert.Equal(tops[0], Top("S2"));
            Assert.False(Ui.Run(() => Window("S2").Bounds.IntersectsWith(Window("S3").Bounds)));
            Click(Window("S2"), "closeButton");
            // Closing by button also closes the gap, so the last pop-up ends at the top slot.
            Assert.Equal(tops[0], Top("S3"));
        }
    }
}
