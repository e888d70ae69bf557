/*
 * Tests the COM presence server by acting as Office on one side and the web page on the other, all
 * on the shared UI thread from Ui. The constructor builds the application, gets the server object
 * from its class factory as COM would, and signs in as "me" at example.com. Tests then feed page
 * XML through Page, read Office's view through the IMessengerAdvanced interfaces, and check what
 * the server asked of the page through Calls. Dispose closes the application and removes the IM
 * provider registry key, so every test starts from a fresh server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using myPBXwrap;
using pelvovo.OfficeIntegration;
using Xunit;

namespace myPBX.Tests
{
    /// <summary>
    /// Plays Office (through the class factory, as COM would) and the page (its XML through
    /// MyPBXOfficeIntegration) around the COM server.
    /// </summary>
    public class OfficeTests : IDisposable
    {
        /// <summary>
        /// Maps the script functions the server calls on the page to the short words used in Calls;
        /// scripts with any other name are left out of Calls.
        /// </summary>
        static readonly Dictionary<string, string> PageFunctions = new Dictionary<string, string> {
            { "pelvovo_presence_request", "presence" }, { "pelvovo_normalize_number", "normalize" },
            { "pelvovo_start_im", "im" }, { "pelvovo_start_phone", "phone" } };

        myPBXWrapperApplication app;
        UCOfficeIntegration uc;
        IMessengerAdvanced office;

        /// <summary>
        /// What the server asked of the page, as "presence name", "normalize context number", "im contact".
        /// </summary>
        List<string> Calls
        {
            get
            {
                // An empty Invoke lets the UI thread first run work already posted to it, so calls
                // queued just before this read are counted.
                Ui.Run(() => { });
                lock (app.browser.ExecutedScripts)
                    return app.browser.ExecutedScripts.Where(c => PageFunctions.ContainsKey(c.Key))
                        .Select(c => PageFunctions[c.Key] + " " + c.Value[0] + (c.Key == "pelvovo_normalize_number" ? " " + c.Value[1] : "")).ToList();
            }
        }

        public OfficeTests()
        {
            // Turns on the Office trace so a trace file is written; SetActiveSignsInAndOut reads
            // the first file in the trace folder.
            Settings.Reset("officeTraceEnabled", 1);
            Ui.Run(() =>
            {
                app = new myPBXWrapperApplication();
                var factory = (IClassFactory)new UCOfficeIntegrationClassFactory(app, app.officeTrace, COMServer.com);
                Guid iid = typeof(IUCOfficeIntegration).GUID;
                // The factory returns 0 (S_OK) and an interface pointer, as CoCreateInstance would
                // receive it.
                Assert.Equal(0, factory.CreateInstance(IntPtr.Zero, ref iid, out IntPtr ptr));
                // Turns the pointer back into the managed object, so tests can reach its events
                // and its contacts field.
                uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                office = (IMessengerAdvanced)((IUCOfficeIntegration)uc).GetInterface("16.0", OIInterface.oiInterfaceIAutomation);
                app.container.pelvovo_sessionInfo("example.com", "me", "100", "", "Me Myself");
                // The server must be active before Office calls can find contacts;
                // SetActiveSignsInAndOut switches this off and on again.
                app.container.pelvovo_setActive(true);
            });
        }

        public void Dispose()
        {
            Ui.Run(() => app.Close());
            // Passing false means a missing key does not throw, so a test that never wrote the key
            // still cleans up.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\IM Providers\myPBX", false);
        }

        IMessengerContactAdvanced Contact(string signin)
        {
            // Returns null for an address the server does not know yet; for an unknown address,
            // the lookup also starts a presence request to the page.
            return (IMessengerContactAdvanced)Ui.Run(() => office.GetContact(signin, office.MyServiceId));
        }

        void Page(string xml)
        {
            // The page's fragments are wrapped in one update root element, so several elements can
            // be sent in one call.
            Ui.Run(() => app.container.pelvovo_updateXml("<update>" + xml + "</update>"));
        }

        [Fact]
        public void PageContactsReachOffice()
        {
            var statuses = new List<MISTATUS>();
            uc.OnContactStatusChange += (c, s) => statuses.Add(s);
            Page("<add-contact id='7' name='Bob' number='201'/>" +
                 "<update-contact id='7' name='bob' displayname='Bob Builder' number='201'/>" +
                 "<update-presence id='7' phone-status='open' im-status='open' activity='away' note='lunch break'/>");
            var bob = Contact("Bob@example.com");
            Assert.Equal("Bob Builder", bob.FriendlyName);
            Assert.Equal(MISTATUS.AWAY, bob.Status);
            var properties = (object[])bob.PresenceProperties;
            Assert.Equal((int)AVAILABILITY.AWAY, properties[(int)PRESENCE_PROPERTY.AVAILABILITY]);
            Assert.Equal("lunch break", properties[(int)PRESENCE_PROPERTY.PRESENCE_NOTE]);
            // the page's number shows until the page has normalized it
            Assert.Contains("normalize bob@example.com 201", Calls);
            Assert.Equal("201", bob.PhoneNumber(MPHONE_TYPE.WORK));
            Ui.Run(() => app.container.pelvovo_normalize_number_result("bob@example.com", "+4930201"));
            Assert.Equal("+4930201", bob.PhoneNumber(MPHONE_TYPE.WORK));
            Page("<update-contact id='7' name='bob' displayname='Bob Builder' number='201'/>");
            // Sending the same raw number again keeps the normalized number and does not fall back
            // to 201.
            Assert.Equal("+4930201", bob.PhoneNumber(MPHONE_TYPE.WORK));

            Page("<add-call contact='7'/>");
            Assert.Equal(MISTATUS.ON_THE_PHONE, bob.Status);
            Page("<remove-call contact='7'/>");
            // The event shows each change once: away, on the phone during the call, then away
            // again.
            Assert.Equal(new[] { MISTATUS.AWAY, MISTATUS.ON_THE_PHONE, MISTATUS.AWAY }, statuses.ToArray());

            Page("<update-presence id='7' phone-status='closed' im-status='closed'/>");
            Assert.Equal(MISTATUS.OFFLINE, bob.Status);

            // the user's own contact
            Page("<update-presence id='0' phone-status='open' activity='dnd'/>");
            Assert.True(Contact("me@example.com").IsSelf);
            Assert.Equal(MISTATUS.DO_NOT_DISTURB, office.MyStatus);
            Assert.Equal("Me Myself", office.MyFriendlyName);

            Page("<remove-contact id='7'/>");
            Assert.Null(Contact("bob@example.com"));
            // The one contact left is the user's own, id 0.
            Assert.Equal(1, ((IMessengerContacts)office.MyContacts).Count);
        }

        [Fact]
        public void PresenceRequestBringsVolatileContact()
        {
            string resolved = null;
            uc.OnContactResolved += (hr, type, address, im) => resolved = im;
            Assert.Null(Contact("Alice@other.org"));
            // Waits, because the presence request reaches the page after the lookup has returned;
            // the address in it is lowercased.
            Assert.True(Ui.WaitFor(() => Calls.Contains("presence alice@other.org")));

            // The presence names the person by h323, as the display did, not by the email.
            Page("<ep-display h323='alice' email='alice@other.org' displayname='Alice Smith' number='0301'/>" +
                 "<ep-presence name='alice' phone-status='open' im-status='open' activity='busy' has-calls='false'/>" +
                 "<ep-complete name='alice@other.org'/>");
            Assert.Contains("normalize alice@other.org 0301", Calls);
            // The contact stays hidden until the page has answered the normalize request for its
            // number.
            Assert.Null(Contact("alice@other.org"));

            Ui.Run(() => app.container.pelvovo_normalize_number_result("alice@other.org", "+49301"));
            var alice = Contact("alice@other.org");
            Assert.Equal("Alice Smith", alice.FriendlyName);
            Assert.Equal(MISTATUS.BUSY, alice.Status);
            Assert.Equal("+49301", alice.PhoneNumber(MPHONE_TYPE.WORK));
            Assert.Equal("alice@other.org", resolved);
            // Asked with the cached-only option, the resolution gets the now known address.
            Assert.Equal("alice@other.org", Ui.Run(() => ((IMessengerContactResolution)office).ResolveContact(ADDRESS_TYPE.SMTP, CONTACT_RESOLUTION_TYPE.CACHED_ONLY, "alice@other.org")));

            // the page adopts the person as a contact: updates by id reach it
            Page("<add-contact id='9' name='alice@other.org'/><update-presence id='9' phone-status='open' im-status='open'/>");
            // The same object gets the update sent by id 9, so Office's reference stays valid
            // after the page adopts the person.
            Assert.Equal(MISTATUS.ONLINE, alice.Status);
        }

        [Fact]
        public void OfficeStartsImAndCalls()
        {
            Page("<add-contact id='7' name='bob'/>");
            object bob = Ui.Run(() => office.GetContact("bob@example.com", office.MyServiceId));
            Ui.Run(() =>
            {
                office.InstantMessage(bob);
                office.Phone("bob@example.com", MPHONE_TYPE.WORK, "");
                office.Phone(bob, MPHONE_TYPE.WORK, "+4930201");
                office.StartConversation(CONVERSATION_TYPE.AUDIO, new object[] { "carol@example.com" });
            });
            Assert.True(Ui.WaitFor(() => Calls.Contains("phone carol@example.com")));
            // The order of the calls is kept. A contact object or a signin with an empty number
            // gives the contact's name, an explicit number is passed on as given, and an address
            // that is not a contact is called by that address.
            Assert.Equal(new[] { "im bob", "phone bob", "phone +4930201", "phone carol@example.com" },
                Calls.FindAll(c => c.StartsWith("im ") || c.StartsWith("phone ")));
        }

        [Fact]
        public void SetActiveSignsInAndOut()
        {
            // The trace file records that class object registration was skipped.
            Assert.Contains("OfficeIntegration: CoRegisterClassObject skipped", System.IO.File.ReadAllText(System.IO.Directory.GetFiles(app.config.OfficeTracePath)[0]));
            int signins = 0, signouts = 0;
            uc.OnSignin += hr => signins++;
            uc.OnSignout += () => signouts++;
            Page("<add-contact id='7' name='bob'/>");
            Ui.Run(() => app.container.pelvovo_setActive(false));
            Assert.Equal(MISTATUS.OFFLINE, office.MyStatus);
            Assert.Equal(0, ((IMessengerContacts)office.MyContacts).Count);
            // UpAndRunning is counted up on each activation: 1 after the setup's sign-in, 2 after
            // signing in again.
            Assert.Equal(1, Registry.CurrentUser.OpenSubKey(@"Software\IM Providers\myPBX").GetValue("UpAndRunning"));
            Ui.Run(() => app.container.pelvovo_setActive(true));
            Assert.Equal(MISTATUS.ONLINE, office.MyStatus);
            Assert.Equal(2, Registry.CurrentUser.OpenSubKey(@"Software\IM Providers\myPBX").GetValue("UpAndRunning"));
            // The handlers were added after the setup's sign-in, so only this test's sign-in and
            // sign-out are counted.
            Assert.Equal(1, signins);
            Assert.Equal(1, signouts);
        }

        [Fact]
        public void OfficeGoneIsDropped()
        {
            // A throwing handler stands for an Office process that can no longer be reached.
            uc.OnSignout += () => throw new COMException("gone");
            Ui.Run(() => app.container.pelvovo_setActive(false));
            // runs after the cleanup that the failure posted
            Page("<add-contact id='7' name='bob'/>");
            // No contacts are added, so the server has stopped feeding this Office object after
            // its failure.
            Assert.Equal(0, uc.contacts.Count);
        }
    }
}
