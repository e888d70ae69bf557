/*
 * Keeps one uc object's contacts as IDispatch pointers and turns each back into its
 * MessengerContact whenever it is read or searched. Adding and removing raise the matching list
 * events on the owner. Lookups walk the list in order and return the first match. Enumeration
 * hands out a copy of the list.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using pelvovo.Common;

namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// The contact list of one uc object. It holds each contact's IDispatch pointer; whoever takes a
    /// contact out of the list releases its pointer.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid(Guids.MessengerContactsClassId)]
    public class MessengerContacts : ReferenceCountedObject, IMessengerContacts
    {
        UCOfficeIntegration uc;
        internal ArrayList contacts = new ArrayList();

        internal MessengerContacts(IOfficeIntegrationApplication parent, ITrace trace, COMServerImpl com, UCOfficeIntegration uc)
            : base(parent, trace, com)
        {
            this.uc = uc;
        }

        /// <summary>
        /// An out-of-range index gives null instead of an exception.
        /// </summary>
        public object Item(int Index)
        {
            if (Index < 0 || Index >= contacts.Count)
                return null;
            return Marshal.GetObjectForIUnknown((IntPtr)contacts[Index]);
        }

        public int Count
        {
            get { return contacts.Count; }
        }

        public void Remove(object pMContact)
        {
            // The reference added by GetIDispatchForObject is released at once; the pointer serves
            // only as a key compared with the stored entries.
            IntPtr ptr = Marshal.GetIDispatchForObject(pMContact);
            Marshal.Release(ptr);
            if (!contacts.Contains(ptr))
                return;
            contacts.Remove(ptr);
            uc.uc_OnContactListRemove(pMContact);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates a snapshot, so contacts added or removed during the enumeration do not
            // disturb it.
            return CopyContacts().GetEnumerator();
        }

        internal ArrayList CopyContacts()
        {
            ArrayList list = new ArrayList();
            foreach (IntPtr ptr in contacts)
                list.Add(Marshal.GetObjectForIUnknown(ptr));
            return list;
        }

        internal void AddContact(MessengerContact contact)
        {
            contacts.Add(Marshal.GetIDispatchForObject(contact));
            uc.uc_OnContactListAdd(contact);
        }

        internal MessengerContact GetContactById(uint id)
        {
            return Find(c => c.MyPBXId == id);
        }

        /// <summary>
        /// Sign-in names match case-insensitively; an empty name matches no one.
        /// </summary>
        internal MessengerContact GetContactBySignin(string signin, string email)
        {
            // Matches on either argument; a null or empty email matches nothing.
            return Find(c => Same(c.SigninName, signin) || Same(c.SigninName, email));
        }

        internal MessengerContact GetContactByH323(string h323)
        {
            return Find(c => Same(c.H323, h323));
        }

        internal MessengerContact Find(Predicate<MessengerContact> match)
        {
            foreach (IntPtr ptr in contacts)
            {
                MessengerContact contact = (MessengerContact)Marshal.GetObjectForIUnknown(ptr);
                if (match(contact))
                    return contact;
            }
            return null;
        }

        static bool Same(string a, string b)
        {
            // An empty or null b never matches, so a missing name finds no contact; a null a
            // compares unequal to any real name.
            return !string.IsNullOrEmpty(b) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
