/*
 * A COM-visible contact holds names, four phone slots and a presence derived from the page's
 * status plus a count of active calls. The owning uc object is kept only as a raw pointer and
 * turned back into the UCOfficeIntegration on every change, and the friendly-name, phone and
 * status events are raised there. Init fills the fields after construction without raising
 * anything. While calls is above zero, Status and Availability report on-the-phone and busy
 * instead of the stored values. Status changes of the user's own contact also raise the my-status
 * event.
 */
using System;
using System.Runtime.InteropServices;
using pelvovo.Common;

namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// One contact as Office sees it: names, phone numbers and the presence the page reports.
    /// Changes are raised to Office through the uc object the contact belongs to.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid(Guids.MessengerContactClassId)]
    public class MessengerContact : ReferenceCountedObject, IMessengerContact, IMessengerContactAdvanced
    {
        /// <summary>
        /// Id of a contact that only answered a presence request (volatile); 0 is the user's own
        /// contact, all others are the page's contact ids.
        /// </summary>
        internal const uint VolatileId = uint.MaxValue;

        /// <summary>
        /// Raw interface pointer to the owner, not a managed reference; UC converts it on each
        /// access.
        /// </summary>
        IntPtr uc;
        uint myPBXId;
        string friendlyName;
        string signinName;
        string h323;
        /// <summary>
        /// Indexed by MPHONE_TYPE cast to int. An empty string means no number, and SetPhoneNumber
        /// relies on that to decide whether an unnormalized number may be stored.
        /// </summary>
        string[] phones = { "", "", "", "" };
        bool isSelf;
        bool blocked;
        bool tagged;
        AVAILABILITY availability;
        MISTATUS status;
        string note;
        /// <summary>
        /// Number of active calls. It never goes below zero because RemoveContactCall checks it
        /// first.
        /// </summary>
        int calls;

        internal MessengerContact(IOfficeIntegrationApplication parent, ITrace trace, COMServerImpl com, IntPtr uc)
            : base(parent, trace, com)
        {
            this.uc = uc;
        }

        /// <summary>
        /// Only the work number is set here; the other phone slots keep their empty strings, and no
        /// event is raised.
        /// </summary>
        internal void Init(uint myPBXId, string friendlyName, string signinName, string h323, string number, bool isSelf, AVAILABILITY availability, MISTATUS status, string note)
        {
            this.myPBXId = myPBXId;
            this.friendlyName = friendlyName;
            this.signinName = signinName;
            this.h323 = h323;
            phones[(int)MPHONE_TYPE.WORK] = number;
            this.isSelf = isSelf;
            this.availability = availability;
            this.status = status;
            this.note = note;
        }

        UCOfficeIntegration UC
        {
            get { return (UCOfficeIntegration)Marshal.GetObjectForIUnknown(uc); }
        }

        internal IMessengerContactAdvanced iConAdv
        {
            get { return this; }
        }

        internal uint MyPBXId
        {
            get { return myPBXId; }
            set { myPBXId = value; }
        }

        internal string H323
        {
            get { return h323; }
        }

        internal string Note
        {
            get { return note; }
            set { note = value; }
        }

        internal AVAILABILITY Availability
        {
            // An active call overrides the stored availability with BUSY, but the setter still
            // changes the stored value underneath.
            get { return calls > 0 ? AVAILABILITY.BUSY : availability; }
            set { availability = value; }
        }

        internal void SetSigninName(string signinName)
        {
            this.signinName = signinName;
        }

        internal void SetFriendlyName(string name)
        {
            // An unchanged name raises nothing; otherwise the event carries the previous name.
            if (name == friendlyName)
                return;
            string previous = friendlyName;
            friendlyName = name;
            UC.uc_OnContactFriendlyNameChange(this, previous);
        }

        /// <summary>
        /// A number from the page is normalized by the page first: it answers through
        /// NormalizeNumberResult with the sign-in name as context, which sets it normalized. The
        /// page's number only shows until then when the contact has none yet.
        /// </summary>
        internal void SetPhoneNumber(MPHONE_TYPE type, string number, bool normalized)
        {
            // Example: the page sends "123" unnormalized for a contact with no work number.
            // Normalization is requested, "123" is stored because the slot is empty, and the
            // change is raised; the normalized answer later replaces it. Had the contact already
            // had a number, only the request would go out.
            if (!normalized && !string.IsNullOrEmpty(number))
                parent.NormalizeNumber(signinName, number);
            if (phones[(int)type] == number || (!normalized && phones[(int)type] != ""))
                return;
            phones[(int)type] = number;
            UC.uc_OnContactPhoneChange(this, type, number);
        }

        /// <summary>
        /// The page's presence: phone and IM status ("open" when reachable), the activity and the
        /// note.
        /// </summary>
        internal void SetMyPBXStatus(string phoneStatus, string imStatus, string activity, string note)
        {
            // The note is stored even when the contact is offline.
            this.note = note;
            // Offline only when neither phone nor IM is "open". Any activity not listed below,
            // including null, maps to online and available.
            if (phoneStatus != "open" && imStatus != "open")
            {
                status = MISTATUS.OFFLINE;
                availability = AVAILABILITY.APPEAR_OFFLINE;
            }
            else
            {
                switch (activity)
                {
                    case "away":
                        status = MISTATUS.AWAY;
                        availability = AVAILABILITY.AWAY;
                        break;
                    case "lunch":
                        status = MISTATUS.OUT_TO_LUNCH;
                        availability = AVAILABILITY.AWAY;
                        break;
                    case "vacation":
                        status = MISTATUS.OUT_OF_OFFICE;
                        availability = AVAILABILITY.AWAY;
                        break;
                    case "busy":
                        status = MISTATUS.BUSY;
                        availability = AVAILABILITY.BUSY;
                        break;
                    case "meeting":
                        status = MISTATUS.IN_A_MEETING;
                        availability = AVAILABILITY.BUSY;
                        break;
                    case "dnd":
                        status = MISTATUS.DO_NOT_DISTURB;
                        availability = AVAILABILITY.DO_NOT_DISTURB;
                        break;
                    default:
                        status = MISTATUS.ONLINE;
                        availability = AVAILABILITY.AVAILABLE;
                        break;
                }
            }
            // Raised after every call, even when the mapped values did not change.
            StatusChanged();
        }

        /// <summary>
        /// While the contact has calls it shows as on the phone.
        /// </summary>
        internal void AddContactCall()
        {
            // Only the step from 0 to 1 raises an event, since that is when Status turns to
            // on-the-phone.
            if (++calls == 1)
                StatusChanged();
        }

        internal void RemoveContactCall()
        {
            // A removal at zero calls is ignored; only the step from 1 to 0 raises an event.
            if (calls > 0 && --calls == 0)
                StatusChanged();
        }

        void StatusChanged()
        {
            UCOfficeIntegration owner = UC;
            // The event reads contact.Status, so it already includes the on-the-phone override.
            owner.uc_OnContactStatusChange(this);
            if (isSelf)
                owner.uc_OnMyStatusChange(Status);
        }

        public string FriendlyName
        {
            get { return friendlyName; }
        }

        public MISTATUS Status
        {
            get { return calls > 0 ? MISTATUS.ON_THE_PHONE : status; }
        }

        public string SigninName
        {
            get { return signinName; }
        }

        public string ServiceName
        {
            get { return MessengerService.Name; }
        }

        public string ServiceId
        {
            get { return MessengerService.Id; }
        }

        public bool Blocked
        {
            get { return blocked; }
            set { blocked = value; }
        }

        public bool CanPage
        {
            get { return false; }
        }

        public string PhoneNumber(MPHONE_TYPE PhoneType)
        {
            // Types outside HOME to CUSTOM get an empty string instead of an index into the array.
            return PhoneType >= MPHONE_TYPE.HOME && PhoneType <= MPHONE_TYPE.CUSTOM ? phones[(int)PhoneType] : "";
        }

        public bool IsSelf
        {
            get { return isSelf; }
        }

        public object get_Property(MCONTACTPROPERTY ePropType)
        {
            // Only EMAIL is answered, with the sign-in name; every other property gives null, and
            // set_Property ignores writes.
            return ePropType == MCONTACTPROPERTY.EMAIL ? signinName : null;
        }

        public void set_Property(MCONTACTPROPERTY ePropType, object pvPropVal)
        {
        }

        public bool IsTagged
        {
            get { return tagged; }
            set { tagged = value; }
        }

        public object PresenceProperties
        {
            get
            {
                // Sized by PRESENCE_PROPERTY.MAX, so slots not filled below stay null. IS_OOF
                // reads the stored status, not Status, so out-of-office stays true during a call.
                object[] properties = new object[(int)PRESENCE_PROPERTY.MAX];
                properties[(int)PRESENCE_PROPERTY.MSTATE] = (int)Status;
                properties[(int)PRESENCE_PROPERTY.AVAILABILITY] = (int)Availability;
                properties[(int)PRESENCE_PROPERTY.IS_BLOCKED] = blocked;
                properties[(int)PRESENCE_PROPERTY.PRESENCE_NOTE] = note;
                properties[(int)PRESENCE_PROPERTY.IS_OOF] = status == MISTATUS.OUT_OF_OFFICE;
                return properties;
            }
            set { }
        }
    }
}
