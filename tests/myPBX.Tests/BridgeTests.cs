/*
 * Tests call the object that the application registers under "external" in its browser, invoking
 * its page-facing methods directly. They check the effect of those calls on the main form, the
 * notification windows, the stored values, the external program and the contact search. Each test
 * passes name/value settings to StartApp, gets the bridge object with Page, and closes the
 * application through Ui.Run at its end. The contact test fills the static
 * OutlookApplication.Contacts list before StartApp, because the application searches that list.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using myPBXwrap;
using Xunit;

namespace myPBX.Tests
{
    /// <summary>
    /// Plays the page on the object the program registered with the browser.
    /// </summary>
    public class BridgeTests
    {
        /// <summary>
        /// Settings come as alternating name and value arguments, e.g. ("startMinimized", 1). They
        /// are reset before the application is created and started, so no values from an earlier
        /// test remain.
        /// </summary>
        static myPBXWrapperApplication StartApp(params object[] settings)
        {
            Settings.Reset(settings);
            return Ui.Run(() => { var a = new myPBXWrapperApplication(); a.Start(); return a; });
        }

        /// <summary>
        /// The cast throws if the object registered as "external" is not a ctiWinFormContainer.
        /// </summary>
        static ctiWinFormContainer Page(myPBXWrapperApplication app)
        {
            return (ctiWinFormContainer)app.browser.RegisteredObjects["external"];
        }

        [Fact]
        public void WindowCallsShowAndSetTitle()
        {
            var app = StartApp("startMinimized", 1);
            var page = Page(app);
            // With startMinimized set, the form begins hidden, so its visibility afterwards shows
            // the effect of popUp. setTitle is expected to become the form's caption.
            page.pelvovo_popUp();
            page.pelvovo_setTitle("myPBX - Alice");
            Ui.Run(() =>
            {
                Assert.True(app.mainForm.Visible);
                Assert.Equal("myPBX - Alice", app.mainForm.Text);
            });
            Ui.Run(() => app.Close());
        }

        [Fact]
        public void NotificationsThroughTheBridge()
        {
            var app = StartApp();
            var page = Page(app);
            // The returned id is what update and remove take later. The window is then found among
            // the open forms by the text of its "title" control.
            int id = page.pelvovo_add_notification("Call", "Bob", false, "open", "accept", "reject", null);
            page.pelvovo_update_notification(id, "Call", "Bob Builder");
            Form window = Ui.Run(() => Application.OpenForms.Cast<Form>().Single(f => f.Controls["title"]?.Text == "Call"));
            Assert.Equal("Bob Builder", Ui.Run(() => window.Controls["text"].Text));
            page.pelvovo_remove_notification(id);
            // Removing the notification disposes its window, not merely hides it.
            Assert.True(Ui.Run(() => window.IsDisposed));

            page.pelvovo_notify("Note", "text", "info");
            page.pelvovo_add_notification_visibility3("Vis", "", "v", "On", "Pres", "Note", "Otf", "Dlg", "Ids", null, null, null, null, null, null);
            // The removed call window no longer counts, so the two forms with a "title" control
            // are the plain notification and the visibility one. Reloading is expected to close
            // both.
            Assert.Equal(2, Ui.Run(() => Application.OpenForms.Cast<Form>().Count(f => f.Controls["title"] != null)));
            page.pelvovo_reloading();
            Assert.Equal(0, Ui.Run(() => Application.OpenForms.Cast<Form>().Count(f => f.Controls["title"] != null)));
            Ui.Run(() => app.Close());
        }

        [Fact]
        public void StorageAndCredentialsSurviveARestart()
        {
            var app = StartApp();
            var page = Page(app);
            // The second key is saved and then deleted, so the reload below can show that a
            // deletion persists. Everything is set before Close, so a new instance must read the
            // values back.
            page.pelvovo_save_storage("draft", "call Bob");
            page.pelvovo_save_storage("other", "x");
            page.pelvovo_delete_storage("other");
            page.pelvovo_credentials("alice", "secret");
            Ui.Run(() => app.Close());

            // The second instance is only constructed, without Start, yet its storage and default
            // credentials must already hold the values saved by the first.
            app = Ui.Run(() => new myPBXWrapperApplication());
            page = Page(app);
            Assert.Equal("call Bob", page.pelvovo_load_storage("draft"));
            // A deleted key loads as null.
            Assert.Null(page.pelvovo_load_storage("other"));
            Assert.Equal("alice", page.pelvovo_default_username);
            Assert.Equal("secret", page.pelvovo_default_password);
            Ui.Run(() => app.Close());
        }

        [Fact]
        public void ExternalApplicationStartsWithPlaceholdersReplaced()
        {
            // The temp file is deleted right away, so the file's later existence shows that the
            // external program ran.
            string output = Path.GetTempFileName();
            File.Delete(output);
            // The shell command echoes all six placeholders into the output file. The expected
            // line below fixes their order: number, uri, display, conf, international, national.
            var app = StartApp("ExternalApplicationName", "CRM", "ExternalApplicationPath", "/bin/sh",
                "ExternalApplicationParameters", "-c \"echo {number} {uri} {display} {conf} {international} {national} > " + output + "\"");
            var page = Page(app);
            Assert.True(page.pelvovo_browser_externalApplication);
            Assert.Equal("CRM", page.pelvovo_get_external_application_name());

            // Without autostart a trigger starts nothing.
            page.pelvovo_trigger_external_application2("201", "sip:bob@pbx", "Bob", "c1", "+4930201", "030201");
            // The fixed wait gives a wrongly started process time to write before the file's
            // absence is asserted.
            System.Threading.Thread.Sleep(1000);
            Assert.False(File.Exists(output));

            // Open starts the program even though autostart is not set, unlike the trigger above.
            page.pelvovo_open_external_application2("201", "sip:bob@pbx", "Bob", "c1", "+4930201", "030201");
            Assert.True(Ui.WaitFor(() => File.Exists(output) && File.ReadAllText(output).Length > 0));
            Assert.Equal("201 sip:bob@pbx Bob c1 +4930201 030201", File.ReadAllText(output).Trim());
            Ui.Run(() => app.Close());

            // A path of a single space counts as no external application.
            app = StartApp("ExternalApplicationPath", " ");
            Assert.False(Page(app).pelvovo_browser_externalApplication);
            Ui.Run(() => app.Close());
        }

        [Fact]
        public void ContactSearchIsAnsweredFromOutlook()
        {
            // The list is static and shared, so contacts left by other tests are cleared first.
            Outlook.OutlookApplication.Contacts.Clear();
            Outlook.OutlookApplication.Contacts.Add(new Outlook.ContactItem { FullName = "Anna Smith", CompanyName = "ACME", MobileTelephoneNumber = "0170", HomeTelephoneNumber = "030" });
            Outlook.OutlookApplication.Contacts.Add(new Outlook.ContactItem { FullName = "Bob Jones", BusinessTelephoneNumber = "201" });
            var app = StartApp("OutlookSearchEnabled", 1);
            var page = Page(app);
            // The three names become the attribute names of each contact element in the result
            // XML: name, number, then the third attribute.
            page.pelvovo_set_search_config("n", "num", "d");
            // The upper-case query still matches the first contact's full name. That result
            // carries the mobile number rather than the home one, and the company as its third
            // attribute. The second contact does not match and is left out.
            page.pelvovo_search_contacts("SMITH");
            Assert.True(Ui.WaitFor(() => DesktopTests.PageGot(app, "pelvovo_search_complete",
                "<result><contact n=\"Anna Smith\" num=\"0170\" d=\"ACME\" /></result>")));
            Ui.Run(() => app.Close());
        }
    }
}
