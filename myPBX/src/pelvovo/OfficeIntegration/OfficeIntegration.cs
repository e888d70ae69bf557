/*
 * Registers a class factory with COM as a local server and keeps interface pointers to the
 * UCOfficeIntegration objects it hands out. Contact, presence and session changes from the
 * application are pushed into every one of those objects. COMServer is a static front over a
 * single COMServerImpl, and every call is dropped or returns a default before Start succeeds and
 * after Close. Objects derived from ReferenceCountedObject call Lock when constructed and Unlock
 * when finalized; a periodic forced garbage collection lets finalizers run. When the count falls
 * back to zero, the registry value ProcessId is deleted and the event that Stop waits on is
 * signalled. Endpoint display data is held in a list of VolatileContact entries until a number
 * normalization result for its sign-in name arrives, and is then handed to each UC object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using pelvovo.Common;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;

namespace pelvovo.OfficeIntegration
{
    class COMServerImpl
    {
        /// <summary>
        /// Application callback, used to forward completed requests and to ask for number
        /// normalization.
        /// </summary>
        IOfficeIntegrationApplication parent;
        ITrace trace;
        /// <summary>
        /// Set only by SetActive and read through the Active property.
        /// </summary>
        bool   active = false;
        /// <summary>
        /// When empty, BuildSigninName builds no name from an h323 value, so no sign-in name exists
        /// without an email that contains '@'.
        /// </summary>
        string domain = "";
        /// <summary>
        /// Starts unsignalled. Unlock sets it when the lock count reaches zero, and
        /// CheckGarbageCollection waits on it for at most 5 s. As an auto-reset event, it releases
        /// a single waiter.
        /// </summary>
        AutoResetEvent allObjectsReleased;

        //Garbage collection artifacts
        uint _nMainThreadID;
        /// <summary>
        /// Number of live ReferenceCountedObject instances. It is changed only with Interlocked,
        /// because finalizers run on the finalizer thread.
        /// </summary>
        long _nLockCnt;
        System.Threading.Timer _gcTimer;

        //Registry for Outlook
        Microsoft.Win32.RegistryKey keyOutlook;

        //COM interfaces
        private uint _cookieUCOfficeIntegration;
        /// <summary>
        /// Pointers (IntPtr) to UCOfficeIntegration objects, stored as added. Each method converts
        /// an entry back to its managed object with Marshal.GetObjectForIUnknown.
        /// </summary>
        ArrayList ucObjects = new ArrayList();

        //Retrieved addresses
        List<VolatileContact> contacts = new List<VolatileContact>();

        /// <summary>
        /// Set by Cleanup once any UC object reports ExceptionHandled. After that,
        /// CheckGarbageCollection no longer waits for objects to be released.
        /// </summary>
        bool exceptionHandled = false;

        internal COMServerImpl(IOfficeIntegrationApplication parent, ITrace trace)
        {
            this.parent = parent;
            this.trace = trace;
            allObjectsReleased = new AutoResetEvent(false);
        }

        /// <summary>
        /// Timer callback. A forced collection lets unreferenced ReferenceCountedObject instances
        /// be finalized, and their finalizers lower the lock count through Unlock.
        /// </summary>
        static void GarbageCollect(Object stateInfo)
        {
            GC.Collect();
        }

        internal void PreMessageLoop()
        {
            // register UCOfficeIntegration class factory
            Guid ucOfficeIntegrationClassId = new Guid(Guids.UCOfficeIntegrationClassId);
            // hr starts at 0, so a registration skipped by an exception does not trigger the
            // failure check below.
            int hr = 0; 
            bool registered = true;
            try
            {
                // MULTIPLEUSE lets one factory serve any number of clients. SUSPENDED keeps the
                // factory unavailable until CoResumeClassObjects is called below.
                hr = COMNative.CoRegisterClassObject(ref ucOfficeIntegrationClassId,
                new UCOfficeIntegrationClassFactory(parent, trace, this),
                (CLSCTX.LOCAL_SERVER),
                (REGCLS.MULTIPLEUSE | REGCLS.SUSPENDED),
                out _cookieUCOfficeIntegration);
                
            }
            catch (DllNotFoundException e)
            {
                // No ole32 (not Windows): the class object is not registered, the rest starts.
                registered = false;
                trace.Trace("OfficeIntegration: CoRegisterClassObject skipped: {0}", e.Message);
            }
            catch (Exception e)
            {
                // Any other exception is only traced. registered stays true and hr stays 0, so
                // CoResumeClassObjects is still called.
                trace.Trace("OfficeIntegration: ERROR CoRegisterClassObject: {0}", e.ToString());
            }
            // A non-zero HRESULT aborts the start, and COMServer.com stays null because it is
            // assigned only after this method returns. A negative value such as -2147467259 prints
            // as 80004005.
            if (hr != 0)
                throw new ApplicationException("CoRegisterClassObject failed w/err 0x" + hr.ToString("X"));
            
            // All class object is registered. Now informs OLE to start making class objects available for requests (lock count is now zero)
            hr = registered ? COMNative.CoResumeClassObjects() : 0;
            // If resuming fails, the factory that was already registered is revoked before the
            // exception leaves, so no class object stays registered.
            if (hr != 0)
            {
                if (_cookieUCOfficeIntegration != 0)
                    COMNative.CoRevokeClassObject(_cookieUCOfficeIntegration);
                throw new ApplicationException("CoResumeClassObjects failed w/err 0x" + hr.ToString("X"));
            }
            
            _nMainThreadID = registered ? Kernel32.GetCurrentThreadId() : 0;

            // Set timer to perform explicit garbage collection if objects are pending on termination
            // Garbage collection is used by .NET to release COM objects that are not referenced by any client.
            // .NET holds a reference to COM object as long as (vcard) objects are not destroyed.
            _gcTimer = new System.Threading.Timer(new System.Threading.TimerCallback(GarbageCollect), null, 5000, 5000);

            // Always reset Outlook registry on application start and sets UpAndRunning to true because the Outlook server process is not reused but recreated on each call.
            // Outlook connection is setup after the registry is created even while a Outlook client is not running
            using (RegistryKey currentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                keyOutlook = currentUser.CreateSubKey(@"Software\IM Providers\myPBX");
            // UpAndRunning holds 0 after Stop, 1 when started or inactive, and 2 after
            // SetActive(true). It is written only after keyOutlook has been created, because
            // UpAndRunning writes through that key.
            UpAndRunning(1);
            // Unlock deletes this value again when the last counted object is released.
            keyOutlook.SetValue("ProcessId", Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Called through COMServer.Close, after Stop. It revokes the factory, stops the collection
        /// timer and closes the provider key, in that order.
        /// </summary>
        public void PostMessageLoop()
        {
            // Revoke the classobject - COM will wait till all references to ComSrvr are released, and then Revoke. Client dll will relaunch next time
            if (_cookieUCOfficeIntegration != 0)
                COMNative.CoRevokeClassObject(_cookieUCOfficeIntegration);

            if (_gcTimer != null)
                _gcTimer.Dispose();

            // The provider key stays open from PreMessageLoop until here.
            if (keyOutlook != null)
                keyOutlook.Close();
        }
        /// <summary>
        /// Returns the count after incrementing. For example, the first object created moves the
        /// count from 0 to 1.
        /// </summary>
        public long Lock()
        {
            // Increase ref on lock (every created object causes lock count to increase)
            return Interlocked.Increment(ref _nLockCnt);
        }
        /// <summary>
        /// Called from the ReferenceCountedObject finalizer, so it runs on the finalizer thread.
        /// </summary>
        public long Unlock()
        {
            // Decrease ref on lock (every destroyed object causes lock count to decrease)
            long refCnt = Interlocked.Decrement(ref _nLockCnt);
            // The last released object removes the ProcessId value and signals the shutdown wait
            // in CheckGarbageCollection.
            if (refCnt == 0)
            {
                // Unregister at outlook (this will unregister even the items, created by the 'other' instance.
                // Both instances will create a new messenger service on initialization)
                try
                {
                    // The empty catch keeps a missing ProcessId value, or a key that is no longer
                    // usable, from throwing out of the finalizer that called this method.
                    keyOutlook.DeleteValue("ProcessId");
                }
                catch (Exception)
                {
                }
                allObjectsReleased.Set();
            }
            return refCnt;
        }

        /// <summary>
        /// Duplicates are kept as separate entries. ArrayList.Remove takes out only the first
        /// matching entry.
        /// </summary>
        public void AddUcObject(IntPtr ucObject)
        {
            ucObjects.Add(ucObject);
        }

        public void RemoveUcObject(IntPtr ucObject)
        {
            ucObjects.Remove(ucObject);
        }

        /// <summary>
        /// Finds the entry by comparing uc's IDispatch pointer with the stored pointers, so it
        /// removes only an entry that was stored as that same pointer. The pointer obtained here
        /// carries its own reference, which is released right after.
        /// </summary>
        public void RemoveUcObject(UCOfficeIntegration uc)
        {
            IntPtr ptr = Marshal.GetIDispatchForObject(uc);
            ucObjects.Remove(ptr);
            Marshal.Release(ptr);
        }

        public void UpAndRunning(int value)
        {
            keyOutlook.SetValue("UpAndRunning", value);
        }

        /// <summary>
        /// Drops every UC object that reports ExceptionHandled and releases its stored pointer. It
        /// also sets exceptionHandled, so that Stop no longer waits for objects to be released.
        /// </summary>
        public void Cleanup()
        {
            
            for (int i = 0; i < ucObjects.Count; i++)
            {
                IntPtr ptr = (IntPtr)ucObjects[i];
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                if (uc.ExceptionHandled)
                {
                    exceptionHandled = true;
                    ucObjects.Remove(ptr);
                    Marshal.Release(ptr);
                    // Remove shifts the later entries down by one. With entries A, B, C and B
                    // removed at index 1, C moves to index 1; without the decrement, C would be
                    // skipped.
                    i--;
                }
            }
        }

        void CheckGarbageCollection(bool shutdownNotified)
        {
            // The count is read once, before the timer change and before any wait.
            long refcount = Interlocked.Read(ref _nLockCnt);

            // Speeds the collection timer up to a 1 ms first run and then every 500 ms, so that
            // finalizers lower the count quickly during shutdown.
            _gcTimer.Change(1, 500);
            // Waits only when every UC object acknowledged shutdown, objects are still counted,
            // and no UC object reported an exception. The branches below only trace which of these
            // conditions prevented the wait, with exceptionHandled checked first.
            if (shutdownNotified && refcount > 0 && !exceptionHandled)
            {

                // Wait on garbage collection to finish
                bool signaled = allObjectsReleased.WaitOne(5000);
                // signaled is false when the 5000 ms timed out before the count reached zero.
                trace.Trace("OfficeIntegration: Garbage collection finished: {0}", signaled);
            }
            else if (exceptionHandled)
            {
                trace.Trace("OfficeIntegration: No Garbage collection as there has been an exception on one COM interface");
            }
            else if (!shutdownNotified)
            {
                trace.Trace("OfficeIntegration: No Garbage collection as uc_OnAppShutdown failed");
            }
            else
            {
                trace.Trace("OfficeIntegration: No Garbage collection as no objects are pending");
            }
        }

        /// <summary>
        /// Sets UpAndRunning to 0, notifies every UC object of shutdown, forces a collection, and
        /// then waits for the count to drop through CheckGarbageCollection.
        /// </summary>
        public void Stop()
        {
            UpAndRunning(0);

            // send global status updatte
            bool shutdownNotified = true;
            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                // Any single failed shutdown notification makes shutdownNotified false and skips the wait for
                // garbage collection.
                shutdownNotified &= uc.uc_OnAppShutdown();
                // Releases the reference held by the stored pointer. The entry itself stays in
                // ucObjects.
                Marshal.Release(ptr);
                uc = null;
            }

            // try garbage collect
            System.GC.Collect();

            // check garbage coll.
            CheckGarbageCollection(shutdownNotified);

        }

        /// <summary>
        /// Any pending VolatileContact entries are discarded on each switch, in either direction.
        /// </summary>
        public void SetActive(bool active)
        {
            this.active = active;
            contacts.Clear();

            if (active)
            {
                UpAndRunning(2);
            }
            else
            {
                UpAndRunning(1);
            }

            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                if (active)
                {
                    // Going active reports the own status as online and then signs in, for each UC
                    // object.
                    uc.uc_OnMyStatusChange(MISTATUS.ONLINE);
                    uc.uc_OnSignin(0); 
                }
                else
                {
                    // count is captured before the loop, and each pass removes the current first
                    // contact. With 3 contacts, passes j = 0, 1, 2 each take item 0, which leaves
                    // the collection empty.
                    for (int count = uc.contacts.Count, j = 0; j < count; j++)
                    {
                        MessengerContact contact = (MessengerContact)uc.contacts.Item(0);
                        // The pointer at index 0 is read before Remove so that its reference can
                        // still be released afterwards.
                        IntPtr contactPtr = (IntPtr)uc.contacts.contacts[0];
                        uc.contacts.Remove(contact);
                        Marshal.Release(contactPtr);
                        contact = null;
                    }

                    // Status goes offline only after all contacts of this UC object have been
                    // removed, and sign-out follows.
                    uc.uc_OnMyStatusChange(MISTATUS.OFFLINE); 
                    uc.uc_OnSignout();
                }
            }
        }

        public void SessionInfo(string domain, string name, string number, string cn, string dn, string email)
        {
            // Stored first, because BuildSigninName below reads the new domain.
            this.domain = domain;

            string signin = BuildSigninName(name, email);
            if (signin != "")
            {
                foreach (IntPtr ptr in ucObjects)
                {
                    UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                    // Id 0 is the own contact. It is created only in UC objects that do not have
                    // one yet, and an existing one is left unchanged.
                    MessengerContact me = uc.contacts.GetContactById(0);

                    if (me == null)
                    {
                        me = new MessengerContact(parent, trace, this, ptr);
                        me.Init(0, dn, signin, name, number, true, AVAILABILITY.APPEAR_OFFLINE, MISTATUS.UNKNOWN, "");
                        uc.contacts.AddContact(me);
                    }
                }
            }
        }

        public void EpRequestComplete(string name)
        {
            // The parent is told first. Then the matching VolatileContact is found, or created
            // when none matches, and its work number is sent for normalization.
            parent.EpRequestComplete(name);
            VolatileContact contact = null;
            foreach (VolatileContact candidate in contacts)
            {
                // BuildSigninName stores sign-in names in lower case, so the incoming name is
                // lowered for the comparison.
                if (candidate.signinName == name.ToLower())
                {
                    contact = candidate;
                    break;
                }
            }
            if (contact == null)
            {
                contact = new VolatileContact(name);
                contacts.Add(contact);
            }
            // The sign-in name is passed as the context. NormalizeNumberResult later matches its
            // context against this same name.
            parent.NormalizeNumber(contact.signinName, contact.phoneWork);
        }

        string BuildSigninName(string h323, string email)
        {
            if (email != null && email.Contains("@"))
                return email.ToLower(); 
            else if (domain != "")
            {
                if (h323.Contains("@"))
                    return h323.ToLower();
                else if (h323 != "")
                    return h323.ToLower() + "@" + domain.ToLower();
            }
            return "";
        }

        public void EpRequestDisplay(string h323, string number, string displayName, string email)
        {
            // No contacts installed in outlook - nothing to do here
            if (ucObjects.Count == 0)
                return;
            if (h323 == "")
            {
                trace.Trace("OfficeIntegration: EpRequestDisplay: no 'h323' attribute given");
                return;
            }
            string signin = BuildSigninName(h323, email);

            // we want to force updating the contact parameters setp by step, so that the 
            // normalize reply is not already available in the reply...
            for (int i = 0; i < contacts.Count; i++)
            {
                VolatileContact previous = contacts[i];
                if (previous.signinName == signin)
                {
                    contacts.Remove(previous);
                    break;
                }
            }
            contacts.Add(new VolatileContact(signin, h323, number, displayName));
        }

        public void EpRequestPresence(string h323, string number, string phoneStatus, string imStatus, string activity, string note, bool hasCalls)
        {
            // No contacts installed in outlook - nothing to do here
            if (ucObjects.Count == 0)
                return;
            if (h323 == "")
            {
                trace.Trace("OfficeIntegration: EpRequestPresence: no 'h323' attribute given");
                return;
            }
            // Presence requests carry no email, so the name built from h323 and domain only can
            // differ from the one built in EpRequestDisplay; the contact is found by its h323 too.
            string signin = BuildSigninName(h323, null);

            // we want to force updating the contact parameters setp by step, so that the 
            // normalize reply is not already available in the reply...
            foreach (VolatileContact contact in contacts)
            {
                // Only the first match is updated, matched either by sign-in name or by h323. An
                // endpoint that has had no display request yet has no entry, and then nothing
                // happens.
                if (contact.signinName == signin || contact.h323 == h323)
                {
                    contact.Update(note, phoneStatus, imStatus, activity, hasCalls);
                    break;
                }
            }


        }

        public void NormalizeNumberResult(string context, string number)
        {
            bool found = false;
            // First, the normalized work number is set on the stored contact with this sign-in
            // name in every UC object.
            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                MessengerContact me = uc.contacts.GetContactBySignin(context, null);

                if (me != null)
                {
                    found = true;
                    me.SetPhoneNumber(MPHONE_TYPE.WORK, number, true);
                }
            }

            // Second, a pending VolatileContact with the same lower-cased name takes the number
            // and is handed to every UC object.
            foreach (VolatileContact contact in contacts)
            {
                if (contact.signinName == context.ToLower())
                {
                    contact.phoneWork = number;
                    found = true;
                    foreach (IntPtr ptr in ucObjects)
                    {
                        UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                        uc.AddVolatileContact(contact);
                        // Removing from contacts inside the outer foreach is safe only because
                        // break follows. Calls for the second and later UC objects find nothing
                        // left to remove.
                        contacts.Remove(contact);
                    }
                    break;
                }
            }

            if (!found)
            {
                trace.Trace("OfficeIntegration: NormalizeNumberResult: no contacts with signin {0} found", context);
            }
        }

        /// <summary>
        /// Missing ids are traced per UC object and skipped, so the removal still reaches the other
        /// UC objects.
        /// </summary>
        public void RemoveContact(uint myPBXId)
        {
            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                MessengerContact contact = uc.contacts.GetContactById(myPBXId);

                if (contact == null)
                {
                    trace.Trace("OfficeIntegration({1}): RemoveContact: contact with id {0} does not exist", myPBXId, uc.id);
                    continue;
                }

                uc.contacts.Remove(contact);
            }

        }
        /// <summary>
        /// Forwards to the contact with this id in each UC object; a UC object without that contact
        /// is traced and skipped.
        /// </summary>
        public void RemoveContactCall(uint myPBXId)
        {
            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                MessengerContact contact = uc.contacts.GetContactById(myPBXId);

                if (contact == null)
                {
                    trace.Trace("OfficeIntegration({1}): RemoveContactCall: contact with id {0} does not exist", myPBXId, uc.id);
                    continue;
                }

                contact.RemoveContactCall();
            }

        }

        /// <summary>
        /// Forwards to the contact with this id in each UC object; a UC object without that contact
        /// is traced and skipped.
        /// </summary>
        public void AddContactCall(uint myPBXId)
        {
            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                MessengerContact contact = uc.contacts.GetContactById(myPBXId);

                if (contact == null)
                {
                    trace.Trace("OfficeIntegration({1}): AddContactCall: contact with id {0} does not exist", myPBXId, uc.id);
                    continue;
                }

                contact.AddContactCall();
            }

        }

        public void AddContact(uint myPBXId, string h323, string number, string note = null, AVAILABILITY availability = AVAILABILITY.APPEAR_OFFLINE)
        {
            // No contacts installed in outlook - nothing to do here
            if (ucObjects.Count == 0)
                return;
            if (h323 == "")
                return;
            // The email is passed as "", so the sign-in name comes only from h323 and the domain.
            // With an empty domain and no '@' in h323, the name is "".
            string sigName = BuildSigninName(h323, "");

            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                MessengerContact contact = uc.contacts.GetContactById(myPBXId);

                if (contact != null)
                {
                    trace.Trace("OfficeIntegration({1}): AddContact: contact with id {0} already exists", myPBXId, uc.id);
                    continue;
                }

                // Lookup order is id, then sign-in name, then h323.
                contact = uc.contacts.GetContactBySignin(sigName, null);
                if (contact == null)
                    contact = uc.contacts.GetContactByH323(h323);
                // A new contact is created only when no match exists. A match with a non-zero id
                // gets the new id. A match with id 0 is left unchanged.
                if (contact == null || contact.MyPBXId != 0)
                {
                    if (contact != null)
                    {
                        // this happens if h323 address is added second time (after removal) - update the id to the new stored id
                        trace.Trace("OfficeIntegration({3}): AddContact: contact with h323 {0} already exists, updating id from {1} to {2}", h323, contact.MyPBXId, myPBXId, uc.id);
                        contact.MyPBXId = myPBXId;
                        continue;
                    }

                    // Only add contact to outlook if it has valid sigin name
                    contact = new MessengerContact(parent, trace, this, ptr);
                    contact.Init(myPBXId, "", sigName, h323, "", false, AVAILABILITY.APPEAR_OFFLINE, MISTATUS.UNKNOWN, "");
                    if (note != null)
                    {
                        // Availability is applied only together with a note. Without a note, the
                        // contact keeps APPEAR_OFFLINE from Init.
                        contact.Note = note;
                        contact.Availability = availability;
                    }

                    uc.contacts.AddContact(contact);
                }
            }

        }

        public void UpdateContactPresence(uint myPBXId, string phoneStatus, string imStatus, string activity, string note)
        {
            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                MessengerContact contact = uc.contacts.GetContactById(myPBXId);

                if (contact == null)
                {
                    trace.Trace("OfficeIntegration({1}): UpdateContactPresence: contact with id {0} does not exist", myPBXId, uc.id);
                    continue;
                }

                // Id 0 is the own contact, which COMServer.UpdatePresence targets, so its IM
                // status is always reported as "open" whatever was passed.
                if (myPBXId == 0)
                    imStatus = "open";
                contact.SetMyPBXStatus(phoneStatus, imStatus, activity, note);

            }

        }

        public void UpdateContact(uint myPBXId, string h323, string number, string displayName, string primaryEmail)
        {
            // Unlike AddContact, the primary email is used here, so a contact whose email contains
            // '@' gets that email as its sign-in name.
            string sigName = BuildSigninName(h323, primaryEmail);

            foreach (IntPtr ptr in ucObjects)
            {
                UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
                MessengerContact contact = uc.contacts.GetContactById(myPBXId);

                if (contact == null && sigName != "")
                {
                    contact = uc.contacts.GetContactBySignin(sigName, primaryEmail);

                }
                if (contact == null)
                {
                    // Without an h323 value, a missing contact is only traced. A new contact keeps
                    // the passed id, even if that id is 0.
                    if (h323 != "")
                    {

                        contact = new MessengerContact(parent, trace, this, ptr);
                        contact.Init(myPBXId, displayName, sigName, h323, number, false, AVAILABILITY.APPEAR_OFFLINE, MISTATUS.UNKNOWN, "");
                        uc.contacts.AddContact(contact);
                    }
                    else
                        trace.Trace("OfficeIntegration({1}): UpdateContact: contact with id {0} does not exist", myPBXId, uc.id);

                }
                else
                {
                    if (h323 != "" || sigName != "")
                    {
                        // The sign-in name can become "" here: h323 "desk1" with an empty domain
                        // and no email gives sigName "". The contact is taken out of the
                        // collection while its sign-in name changes and is then added back.
                        if (contact.iConAdv.SigninName != sigName)
                        {
                            uc.contacts.Remove(contact);
                            contact.SetSigninName(sigName);
                            uc.contacts.AddContact(contact);
                        }
                    }
                    // Display name and work number are always overwritten, even when the sign-in
                    // name did not change.
                    contact.SetFriendlyName(displayName);
                    contact.SetPhoneNumber(MPHONE_TYPE.WORK, number, false);

                }
            }
        }

        /// <summary>
        /// Returns the contacts of the first UC object only, or an empty list when no UC object is
        /// registered.
        /// </summary>
        public ArrayList CopyContacts()
        {
            // No instance installed in outlook
            if (ucObjects.Count == 0)
                return new ArrayList();

            IntPtr ptr = (IntPtr)ucObjects[0];
            UCOfficeIntegration uc = (UCOfficeIntegration)Marshal.GetObjectForIUnknown(ptr);
            return uc.contacts.CopyContacts();
        }

        public string Domain
        {
            get { return domain; }
            // Setting the domain here does not rebuild any sign-in name that already exists. Only
            // later calls to BuildSigninName use the new value.
            set { domain = value; }
        }

        public bool Active
        {
            get {return active; }
        }


    }

    /// <summary>
    /// Static access to one COMServerImpl. Every member checks com, so calls made before Start or
    /// after Close do nothing or return a default value.
    /// </summary>
    public class COMServer
    {
        internal static COMServerImpl com;

        /// <summary>
        /// com is assigned only after PreMessageLoop returns, so a start that throws leaves com
        /// null and a later Start tries again. A second Start while running does nothing.
        /// </summary>
        public static void Start(IOfficeIntegrationApplication parent, ITrace trace)
        {
            if (com == null)
            {
                COMServerImpl server = new COMServerImpl(parent, trace);
                server.PreMessageLoop();
                com = server;
            }
        }

        /// <summary>
        /// Leaves com set. Close must still be called to revoke the factory and clear the instance.
        /// </summary>
        public static void Stop()
        {
            if (com == null)
                return;
            com.Stop();
        }

        /// <summary>
        /// After Close, com is null, so a later Start builds and registers a new server.
        /// </summary>
        public static void Close()
        {
            if (com == null)
                return;
            com.PostMessageLoop();
            com = null;
        }

        public static void AddContactCall(uint myPBXId)
        {
            if (com == null)
                return;
            com.AddContactCall(myPBXId);
        }

        public static void RemoveContactCall(uint myPBXId)
        {
            if (com == null)
                return;
            com.RemoveContactCall(myPBXId);
        }
        public static void AddContact(uint myPBXId, string h323, string number, string note = null, AVAILABILITY availability = AVAILABILITY.APPEAR_OFFLINE)
        {
            if (com == null)
                return;
            com.AddContact(myPBXId, h323, number, note, availability);
        }

        public static void RemoveContact(uint myPBXId)
        {
            if (com == null)
                return;
            com.RemoveContact(myPBXId);
        }

        public static void UpdateContact(uint myPBXId, string h323, string number, string displayName, string primaryEmail)
        {
            if (com == null)
                return;
            com.UpdateContact(myPBXId, h323, number, displayName, primaryEmail);
        }

        public static void UpdateContactPresence(uint myPBXId, string phoneStatus, string imStatus, string activity, string note)
        {
            if (com == null)
                return;
            com.UpdateContactPresence(myPBXId, phoneStatus, imStatus, activity, note);
        }

        /// <summary>
        /// Updates the own contact, id 0, through the same path as contact presence.
        /// </summary>
        public static void UpdatePresence(string phoneStatus, string imStatus, string activity, string note)
        {
            if (com == null)
                return;
            com.UpdateContactPresence(0, phoneStatus, imStatus, activity, note);
        }

        public static void EpRequestDisplay(string h323, string number, string displayName, string email)
        {
            if (com == null)
                return;
            com.EpRequestDisplay(h323, number, displayName, email);
        }
        public static void EpRequestPresence(string h323, string number, string phoneStatus, string imStatus, string activity, string note, bool hasCalls)
        {
            if (com == null)
                return;
            com.EpRequestPresence(h323, number, phoneStatus, imStatus, activity, note, hasCalls);
        }

        public static void EpRequestComplete(string name)
        {
            if (com == null)
                return;
            com.EpRequestComplete(name);
        }

        public static void NormalizeNumberResult(string context, string number)
        {
            if (com == null)
                return;
            com.NormalizeNumberResult(context, number);
        }

        public static void SetActive(bool active)
        {
            if (com == null)
                return;
            com.SetActive(active);
        }

        public static void SessionInfo(string domain, string name, string number, string cn, string dn, string email)
        {
            if (com == null)
                return;
            com.SessionInfo(domain, name, number, cn, dn, email);
        }

        public static ArrayList CopyContacts()
        {
            if (com == null)
                return new ArrayList();
            return com.CopyContacts();
        }

        public static string Domain
        {
            get
            {
                if (com == null)
                    return "";
                return com.Domain;
            }
            set
            {
                if (com != null)
                    com.Domain = value;
            }
        }

        public static bool Active
        {
            get
            {
                if (com == null)
                    return false;
                return com.Active;
            }
        }

        public  static void Cleanup()
        {
            if (com == null)
                return;
            com.Cleanup();
        }
    }

    /// <summary>
    /// The message is built as "(HRESULT:0x" + 8 hex digits + ") " + message. An hr of 5 with
    /// message "x" gives "(HRESULT:0x00000005) x".
    /// </summary>
    class CustomException : Exception
    {
        const string format = "(HRESULT:0x{1:X8}) {0}";

        /// <summary>
        /// Constructor of the exception
        /// </summary>
        /// <param name="hr">HRESULT indicationg the exception type</param>
        /// <param name="message">User readable message</param>
        public CustomException(MSG_ERRORS hr, string message)
            : base(String.Format(format, message, (int)hr))
        {
            // HResult is set so that COM interop reports this value to the caller when the
            // exception crosses the COM boundary.
            HResult = (int)hr;
        }

        /// <summary>
        /// Only get the HRESULT
        /// </summary>
        /// <param name="hr">HRESULT indicationg the exception type</param>
        public CustomException(MSG_ERRORS hr)
            : base(String.Format(format, "", (int)hr))
        {
            // With no message, the text ends after ") ", for example "(HRESULT:0x00000005) ".
            HResult = (int)hr;
        }
    }
}
