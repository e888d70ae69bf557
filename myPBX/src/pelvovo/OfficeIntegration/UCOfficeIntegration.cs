/*
 * Each instance gets a sequence id for its trace lines, owns a contact list and a one-item service
 * collection, and starts online or offline from the COM server's active flag. The uc_ methods
 * raise the COM events through Raise; on an exception it traces the error, marks the object and
 * asks the application to clean up the COM server. Office calls that need the application, such as
 * presence requests, instant messages and calls, are posted to the synchronising object instead of
 * running inside the COM call. Unknown sign-in names are requested from the page, and
 * AddVolatileContact later adds the answer and reports it as resolved.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using pelvovo.Common;

namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// Signatures of the events below. Every raise in this class passes 0 as hr, except OnSignin,
    /// which passes its caller's value.
    /// </summary>
    public delegate void dOnEvent();
    public delegate void dOnHr(int hr);
    public delegate void dOnMyStatusChange(int hr, MISTATUS mMyStatus);
    public delegate void dOnContactStatusChange(object pMContact, MISTATUS mStatus);
    public delegate void dOnContact(int hr, object pMContact);
    public delegate void dOnContactFriendlyNameChange(int hr, object pMContact, string bstrPrevFriendlyName);
    public delegate void dOnContactPhoneChange(int hr, object pContact, MPHONE_TYPE PhoneType, string bstrNumber);
    public delegate void dOnContactResolved(int hr, ADDRESS_TYPE AddressType, string bstrAddress, string bstrIMAddress);

    /// <summary>
    /// The object Office creates through the class factory: the messenger that gives Office the
    /// user's status and the contacts' presence, and hands Office's IM and call requests to the
    /// application. Its events reach Office through the two source interfaces.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid(Guids.UCOfficeIntegrationClassId)]
    [ComSourceInterfaces(typeof(DMessengerEvents), typeof(_IUCOfficeIntegrationEvents))]
    public class UCOfficeIntegration : ReferenceCountedObject, IUCOfficeIntegration, IMessenger, IMessenger2, IMessenger3, IMessengerAdvanced, IMessengerContactResolution
    {
        /// <summary>
        /// Shared by all instances. Interlocked keeps ids unique even when instances are built on
        /// several threads: the first gets 1, the next 2.
        /// </summary>
        static int count;
        internal int id;
        internal MessengerContacts contacts;
        MessengerServices services;
        MISTATUS myStatus;

        public event dOnHr OnSignin;
        public event dOnEvent OnSignout;
        public event dOnEvent OnAppShutdown;
        public event dOnEvent OnShuttingDown;
        public event dOnMyStatusChange OnMyStatusChange;
        public event dOnContactStatusChange OnContactStatusChange;
        public event dOnContact OnContactListAdd;
        public event dOnContact OnContactListRemove;
        public event dOnContactFriendlyNameChange OnContactFriendlyNameChange;
        public event dOnContactPhoneChange OnContactPhoneChange;
        public event dOnContactResolved OnContactResolved;

        internal UCOfficeIntegration(IOfficeIntegrationApplication parent, ITrace trace, COMServerImpl com)
            : base(parent, trace, com)
        {
            id = Interlocked.Increment(ref count);
            contacts = new MessengerContacts(parent, trace, com, this);
            services = new MessengerServices(parent, trace, com, this);
            myStatus = com.Active ? MISTATUS.ONLINE : MISTATUS.OFFLINE;
        }

        /// <summary>
        /// Set when an event could not be raised to Office; COMServer.Cleanup then drops this object.
        /// </summary>
        internal bool ExceptionHandled { get; private set; }

        /// <summary>
        /// Returns false after tracing, flagging and cleanup; only uc_OnAppShutdown passes that
        /// result on to its caller.
        /// </summary>
        bool Raise(string name, Action raise)
        {
            try
            {
                raise();
                return true;
            }
            catch (Exception e)
            {
                trace.Trace("OfficeIntegration({0}): {1} failed: {2}", id, name, e.Message);
                ExceptionHandled = true;
                parent.CleanupCOMServer();
                return false;
            }
        }

        internal bool uc_OnAppShutdown()
        {
            // Both shutdown events share one attempt, so if the first throws, the second is not
            // raised.
            return Raise("OnAppShutdown", () => { OnAppShutdown?.Invoke(); OnShuttingDown?.Invoke(); });
        }

        internal void uc_OnSignin(int hr)
        {
            Raise("OnSignin", () => OnSignin?.Invoke(hr));
        }

        internal void uc_OnSignout()
        {
            Raise("OnSignout", () => OnSignout?.Invoke());
        }

        internal void uc_OnMyStatusChange(MISTATUS status)
        {
            // Stored before raising, so MyStatus returns the new value even when the raise fails.
            myStatus = status;
            Raise("OnMyStatusChange", () => OnMyStatusChange?.Invoke(0, status));
        }

        internal void uc_OnContactStatusChange(MessengerContact contact)
        {
            Raise("OnContactStatusChange", () => OnContactStatusChange?.Invoke(contact, contact.Status));
        }

        internal void uc_OnContactListAdd(object contact)
        {
            Raise("OnContactListAdd", () => OnContactListAdd?.Invoke(0, contact));
        }

        internal void uc_OnContactListRemove(object contact)
        {
            Raise("OnContactListRemove", () => OnContactListRemove?.Invoke(0, contact));
        }

        internal void uc_OnContactFriendlyNameChange(MessengerContact contact, string previous)
        {
            Raise("OnContactFriendlyNameChange", () => OnContactFriendlyNameChange?.Invoke(0, contact, previous));
        }

        internal void uc_OnContactPhoneChange(MessengerContact contact, MPHONE_TYPE type, string number)
        {
            Raise("OnContactPhoneChange", () => OnContactPhoneChange?.Invoke(0, contact, type, number));
        }

        /// <summary>
        /// The page answered a presence request: the person comes to Office as a contact.
        /// </summary>
        internal void AddVolatileContact(VolatileContact volatileContact)
        {
            // Looked up by sign-in name only. An existing contact is not created again, but its
            // number, status and resolution are still updated.
            MessengerContact contact = contacts.GetContactBySignin(volatileContact.signinName, null);
            if (contact == null)
            {
                // The contact gets this object's IDispatch pointer. The reference taken to get it
                // is released straight away, so the contact holds the pointer without a count.
                IntPtr ptr = Marshal.GetIDispatchForObject(this);
                Marshal.Release(ptr);
                contact = new MessengerContact(parent, trace, com, ptr);
                // Starts appear-offline with unknown status, the volatile id and no number. Its
                // calls are counted once, and only for a newly created contact.
                contact.Init(MessengerContact.VolatileId, volatileContact.displayName, volatileContact.signinName, volatileContact.h323, "", false, AVAILABILITY.APPEAR_OFFLINE, MISTATUS.UNKNOWN, "");
                contacts.AddContact(contact);
                if (volatileContact.hasCalls)
                    contact.AddContactCall();
            }
            // Passed as normalized, so the number is stored as it is, with no normalize request,
            // unless it equals the current one.
            contact.SetPhoneNumber(MPHONE_TYPE.WORK, volatileContact.phoneWork, true);
            // Status is applied only when the answer carries an IM status.
            if (volatileContact.imStatus != null)
                contact.SetMyPBXStatus(volatileContact.phoneStatus, volatileContact.imStatus, volatileContact.activity, volatileContact.note);
            // Raised for new and existing contacts alike, with the sign-in name as both addresses.
            Raise("OnContactResolved", () => OnContactResolved?.Invoke(0, ADDRESS_TYPE.SMTP, contact.SigninName, contact.SigninName));
        }

        /// <summary>
        /// Office's requests go to the application after Office's call has returned.
        /// </summary>
        void Post(MethodInvoker action)
        {
            // BeginInvoke queues the action and returns at once.
            parent.GetSynchronisingObject().BeginInvoke(action);
        }

        /// <summary>
        /// The name the page knows a contact by (its h323 name, else its sign-in name); vContact is a
        /// contact or a sign-in name.
        /// </summary>
        string ContactName(object vContact)
        {
            // Example: for "a@b", a contact with H323 "alice" yields "alice". With no contact the
            // string itself comes back, and an argument that is neither a contact nor a string
            // yields an empty string.
            MessengerContact contact = vContact as MessengerContact ?? contacts.GetContactBySignin(vContact as string, null);
            if (contact == null)
                return vContact as string ?? "";
            return string.IsNullOrEmpty(contact.H323) ? contact.SigninName : contact.H323;
        }

        MessengerContact Me
        {
            // The user's own contact has id 0. When it is missing, the My properties below return
            // empty strings.
            get { return contacts.GetContactById(0); }
        }

        // IUCOfficeIntegration

        public OIFeature GetSupportedFeatures(string _version)
        {
            return OIFeature.oiFeatureNonBuddyPresence | OIFeature.oiFeatureResolveContact;
        }

        public string GetAuthenticationInfo(string _version)
        {
            return GetAuthenticationInfo();
        }

        public object GetInterface(string _version, OIInterface _interface)
        {
            trace.Trace("OfficeIntegration({0}): GetInterface({1}, {2})", id, _version, _interface);
            // Only the automation interface gets this object; any other request gets null.
            return _interface == OIInterface.oiInterfaceIAutomation ? this : null;
        }

        // IMessenger, IMessenger2, IMessenger3, IMessengerAdvanced

        public object GetContact(string bstrSigninName, string bstrServiceId)
        {
            // Returns null for an unknown name while the lowercased name goes to the page as a
            // presence request.
            MessengerContact contact = contacts.GetContactBySignin(bstrSigninName, null);
            if (contact == null && !string.IsNullOrEmpty(bstrSigninName))
            {
                // Not one of the page's contacts: its presence comes back as a volatile contact.
                string name = bstrSigninName.ToLower();
                Post(delegate { parent.PresenceRequest(name, ""); });
            }
            return contact;
        }

        public object InstantMessage(object vContact)
        {
            string contact = ContactName(vContact);
            trace.Trace("OfficeIntegration({0}): InstantMessage({1})", id, contact);
            Post(delegate { parent.StartIMSession(contact); });
            return null;
        }

        public object Phone(object vContact, MPHONE_TYPE ePhoneNumber, string bstrNumber)
        {
            // An explicit number wins over the contact's name.
            string contact = string.IsNullOrEmpty(bstrNumber) ? ContactName(vContact) : bstrNumber;
            trace.Trace("OfficeIntegration({0}): Phone({1})", id, contact);
            Post(delegate { parent.StartPhoneSession(contact); });
            return null;
        }

        public object StartVoice(object vContact)
        {
            return Phone(vContact, MPHONE_TYPE.ALL, null);
        }

        public object StartConversation(CONVERSATION_TYPE ConversationType, object vParticipants = null, object vContextualData = null, object vSubject = null, object vConversationIndex = null, object vConversationData = null)
        {
            Array participants = vParticipants as Array;
            // Only the first participant is used. The IM bit wins over the phone bits, and a type
            // with neither starts nothing.
            object participant = participants != null && participants.Length > 0 ? participants.GetValue(0) : vParticipants;
            if ((ConversationType & CONVERSATION_TYPE.IM) != 0)
                InstantMessage(participant);
            else if ((ConversationType & (CONVERSATION_TYPE.PHONE | CONVERSATION_TYPE.AUDIO | CONVERSATION_TYPE.PSTN)) != 0)
                Phone(participant, MPHONE_TYPE.ALL, null);
            return null;
        }

        public string GetAuthenticationInfo()
        {
            // Both overloads return this same fixed string.
            return "<authenticationinfo>";
        }

        public object MyContacts
        {
            get { return contacts; }
        }

        public object Services
        {
            get { return services; }
        }

        public string MySigninName
        {
            get { MessengerContact me = Me; return me == null ? "" : me.SigninName; }
        }

        public string MyFriendlyName
        {
            get { MessengerContact me = Me; return me == null ? "" : me.FriendlyName; }
        }

        public string MyPhoneNumber
        {
            get { MessengerContact me = Me; return me == null ? "" : me.PhoneNumber(MPHONE_TYPE.WORK); }
        }

        /// <summary>
        /// The status comes from the page; Office cannot set it.
        /// </summary>
        public MISTATUS MyStatus
        {
            get { return myStatus; }
            // Writes are ignored.
            set { }
        }

        public string MyServiceName
        {
            get { return MessengerService.Name; }
        }

        public string MyServiceId
        {
            get { return MessengerService.Id; }
        }

        /// <summary>
        /// Fixed answers and no-ops for features this messenger does not offer.
        /// </summary>
        public object Window { get { return null; } }
        public string ReceiveFileDirectory { get { return ""; } }
        public int UnreadEmailCount { get { return 0; } }
        public object MyProperty { get { return null; } set { } }
        public object Property { get { return null; } set { } }
        public MUASORT ContactsSortOrder { get { return MUASORT.GROUPS; } set { } }
        public object MyGroups { get { return null; } }
        public void ViewProfile(object vContact) { }
        public object InviteApp(object vContact, string bstrAppID) { return null; }
        public void SendMail(object vContact) { }
        public void OpenInbox() { }
        public object SendFile(object vContact, string bstrFileName) { return null; }
        public void Signout() { }
        public void Signin(int hwndParent, string bstrSigninName, string bstrPassword) { }
        public void AutoSignin() { }
        public void OptionsPages(int hwndParent, MOPTIONPAGE MOPTIONPAGE) { }
        public void AddContact(int hwndParent, string bstrEMail) { }
        public void FindContact(int hwndParent, string bstrFirstName, string bstrLastName, object vbstrCity = null, object vbstrState = null, object vbstrCountry = null) { }
        public void MediaWizard(int hwndParent) { }
        public object Page(object vContact) { return null; }
        public object StartVideo(object vContact) { return null; }
        public object CreateGroup(string bstrName, object vService) { return null; }

        // IMessengerContactResolution

        /// <summary>
        /// A known contact's sign-in name; an unknown mail address is asked from the page (when any
        /// address may be resolved) and comes back through OnContactResolved.
        /// </summary>
        public string ResolveContact(ADDRESS_TYPE AddressType, CONTACT_RESOLUTION_TYPE ResolutionType, string bstrAddress)
        {
            // Display names compare case-insensitively; every other address type is looked up as a
            // sign-in name.
            MessengerContact contact = AddressType == ADDRESS_TYPE.DISPLAY_NAME
                ? contacts.Find(c => string.Equals(c.FriendlyName, bstrAddress, StringComparison.OrdinalIgnoreCase))
                : contacts.GetContactBySignin(bstrAddress, null);
            if (contact != null)
                return contact.SigninName;
            // Example: an unknown SMTP address with resolution type ANY posts a presence request
            // and returns null at once. The answer arrives later through AddVolatileContact and
            // OnContactResolved.
            if (AddressType == ADDRESS_TYPE.SMTP && ResolutionType == CONTACT_RESOLUTION_TYPE.ANY)
                GetContact(bstrAddress, MessengerService.Id);
            return null;
        }
    }
}
