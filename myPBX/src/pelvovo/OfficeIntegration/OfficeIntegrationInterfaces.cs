/*
 * Declares the contracts a COM client uses to reach messaging and presence features: the status,
 * option and error enums, and the dispatch interfaces for the messenger, its contacts, its
 * services and an Office integration entry point. Each COM interface carries a fixed Guid and
 * fixed DispIds, and IDispatch callers invoke members by those numbers, so an implementing class
 * must keep them unchanged. The enums travel through the interfaces as parameter and return types,
 * and many results are typed object, some marshaled explicitly as IDispatch pointers.
 * IOfficeIntegrationApplication is a managed callback contract, and REGCLS holds the flag values
 * for registering a class object with COM.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Web;
using Microsoft.Win32;
using System.Collections;
using System.Runtime.Remoting.Lifetime;

namespace pelvovo.OfficeIntegration
{
    #region "Enums"
    /// <summary>
    /// Because the enum is int-based, any 32-bit result code converts to it with a cast. A code
    /// that is not listed still converts but matches no member, and its ToString gives the digits,
    /// so a switch over this enum needs a default branch.
    /// </summary>
    public enum MSG_ERRORS
    {
        /// <summary>
        /// The SR_ codes rise by one from -2130704895 to -2130704871, then skip six values and
        /// resume at -2130704864.
        /// </summary>
        SR_APPLICATION_LAUNCH_FAILED           = -2130704895,
        SR_INVITATION_DECLINED                 = -2130704894,
        SR_CONNECTION_FAILURE                  = -2130704893,
        SR_AUTHENTICATION_FAILED               = -2130704892,
        SR_SESSION_NOT_READY                   = -2130704891,
        SR_SESSION_CANCELLED_LOCAL             = -2130704890,
        SR_SESSION_CANCELLED_REMOTE            = -2130704889,
        SR_SESSION_PROTOCOL_ERROR              = -2130704888,
        SR_SESSION_TIMEOUT                     = -2130704887,
        SR_CANCEL_BEFORE_CONNECT               = -2130704886,
        SR_NOT_INVITEE                         = -2130704885,
        SR_NOT_INVITER                         = -2130704884,
        SR_APP_ALREADY_REGISTERED              = -2130704883,
        SR_APP_NOT_REGISTERED                  = -2130704882,
        SR_NOT_VALID_FOR_APP_INVITE            = -2130704881,
        SR_APP_NOT_SPECIFIED                   = -2130704880,
        SR_CONTEXT_DATA_OVER_LIMIT             = -2130704879,
        SR_NO_USER_INVITED                     = -2130704878,
        SR_INVITED_SELF                        = -2130704877,
        SR_SESSION_STATE_INVALID               = -2130704876,
        SR_INVITATION_SEND_FAILURE             = -2130704875,
        SR_CANCEL_SEND_FAILURE                 = -2130704874,
        SR_DECLINE_SEND_FAILURE                = -2130704873,
        SR_ACCEPT_SEND_FAILURE                 = -2130704872,
        SR_CONTEXT_DATA_SEND_FAILURE           = -2130704871,
        SR_SESSION_ACCEPTED_ELSEWHERE          = -2130704864,
        SR_VOICE_ALREADY_ACTIVE                = -2130704863,

        /// <summary>
        /// As 32-bit values every negative member has the sign bit set, which COM reads as failure.
        /// E_FAIL, E_INVALIDARG, E_POINTER and E_INVALIDINDEX lie in a different numeric range from
        /// the E_ block that starts at E_CONNECT, which rises by one up to E_DNS_A_RES_FAIL.
        /// </summary>
        E_FAIL                                 = -2147467259,
        E_CONNECT                              = -2130705663,
        E_INVALID_SERVER_NAME                  = -2130705662,
        E_INVALID_PASSWORD                     = -2130705661,
        E_ALREADY_LOGGED_ON                    = -2130705660,
        E_SERVER_VERSION                       = -2130705659,
        E_LOGON_TIMEOUT                        = -2130705658,
        E_LIST_FULL                            = -2130705657,
        E_AI_REJECT                            = -2130705656,
        E_AI_REJECT_NOT_INST                   = -2130705655,
        E_USER_NOT_FOUND                       = -2130705654,
        E_ALREADY_IN_LIST                      = -2130705653,
        E_DISCONNECTED                         = -2130705652,
        E_UNEXPECTED                           = -2130705651,
        E_SERVER_TOO_BUSY                      = -2130705650,
        E_INVALID_AUTH_PACKAGES                = -2130705649,
        E_NEWER_CLIENT_AVAILABLE               = -2130705648,
        E_AI_TIMEOUT                           = -2130705647,
        E_CANCEL                               = -2130705646,
        E_TOO_MANY_MATCHES                     = -2130705645,
        E_SERVER_UNAVAILABLE                   = -2130705644,
        E_LOGON_UI_ACTIVE                      = -2130705643,
        E_OPTION_UI_ACTIVE                     = -2130705642,
        E_CONTACT_UI_ACTIVE                    = -2130705641,
        E_PRIMARY_SERVICE_NOT_LOGGED_ON        = -2130705640,
        E_LOGGED_ON                            = -2130705639,
        E_CONNECT_PROXY                        = -2130705638,
        E_PROXY_AUTH                           = -2130705637,
        E_PROXY_AUTH_TYPE                      = -2130705636,
        E_INVALID_PROXY_NAME                   = -2130705635,
        E_NOT_LOGGED_ON                        = -2130705634,
        E_POPUP_UI_ACTIVE                      = -2130705633,
        E_NOT_PRIMARY_SERVICE                  = -2130705632,
        E_TOO_MANY_SESSIONS                    = -2130705631,
        E_TOO_MANY_MESSAGES                    = -2130705630,
        E_REMOTE_LOGIN                         = -2130705629,
        E_INVALID_FRIENDLY_NAME                = -2130705628,
        E_SESSION_FULL                         = -2130705627,
        E_NOT_ALLOWING_NEW_USERS               = -2130705626,
        E_INVALID_DOMAIN                       = -2130705625,
        E_TCP_ERROR                            = -2130705624,
        E_SESSION_TIMEOUT                      = -2130705623,
        E_MULTIPOINT_SESSION_BEGIN_TIMEOUT     = -2130705622,
        E_MULTIPOINT_SESSION_END_TIMEOUT       = -2130705621,
        E_REVERSE_LIST_FULL                    = -2130705620,
        E_SERVER_ERROR                         = -2130705619,
        E_SYSTEM_CONFIG                        = -2130705618,
        E_NO_DIRECTORY                         = -2130705617,
        E_RETRY_SET                            = -2130705616,
        E_CHILD_WITHOUT_CONSENT                = -2130705615,
        E_USER_CANCELLED                       = -2130705614,
        E_CANCEL_BEFORE_CONNECT                = -2130705613,
        E_VOICE_IM_TIMEOUT                     = -2130705612,
        E_NOT_ACCEPTING_PAGES                  = -2130705611,
        E_EMAIL_PASSPORT_NOT_VALIDATED         = -2130705610,
        E_AUDIO_UI_ACTIVE                      = -2130705609,
        E_NO_HARDWARE                          = -2130705608,
        E_PAGING_UNAVAILABLE                   = -2130705607,
        E_PHONE_INVALID_NUMBER                 = -2130705606,
        E_PHONE_NO_FUNDS                       = -2130705605,
        E_VOICE_NO_ANSWER                      = -2130705604,
        E_VOICE_WAVEIN_DEVICE                  = -2130705603,
        E_FT_TIMEOUT                           = -2130705602,
        E_MESSAGE_TOO_LONG                     = -2130705601,
        E_VOICE_FIREWALL                       = -2130705600,
        E_VOICE_NETCONN                        = -2130705599,
        E_PHONE_CIRCUITS_BUSY                  = -2130705598,
        E_SERVER_PROTOCOL                      = -2130705597,
        E_UNAVAILABLE_VIA_HTTP                 = -2130705596,
        E_PHONE_INVALID_PIN                    = -2130705595,
        E_PHONE_PINPROCEED_TIMEOUT             = -2130705594,
        E_SERVER_SHUTDOWN                      = -2130705593,
        E_CLIENT_DISALLOWED                    = -2130705592,
        E_PHONE_CALL_NOT_COMPLETE              = -2130705591,
        E_GROUPS_NOT_ENABLED                   = -2130705590,
        E_GROUP_ALREADY_EXISTS                 = -2130705589,
        E_TOO_MANY_GROUPS                      = -2130705588,
        E_GROUP_DOES_NOT_EXIST                 = -2130705587,
        E_USER_NOT_GROUP_MEMBER                = -2130705586,
        E_GROUP_NAME_TOO_LONG                  = -2130705585,
        E_GROUP_NOT_EMPTY                      = -2130705584,
        E_BAD_GROUP_NAME                       = -2130705583,
        E_PHONESERVICE_UNAVAILABLE             = -2130705582,
        E_CANNOT_RENAME                        = -2130705581,
        E_CANNOT_DELETE                        = -2130705580,
        E_INVALID_SERVICE                      = -2130705579,
        E_POLICY_RESTRICTED                    = -2130705578,
        E_BUSY                                 = -2130705577,
        E_DNS_SRV_FAIL                         = -2130705576,
        E_DNS_A_RES_FAIL                       = -2130705575,

        /// <summary>
        /// Blank lines in the E_ block do not always mark a numeric gap: six values are skipped
        /// before this member, six before E_CHANGED_CREDENTIALS, seven before E_SESSION_RESTRICTED
        /// and six before E_INCOMING_INVITE_CANCELLED, while E_PROXY_AUTH_REQUIRED and
        /// E_DG_TOO_MANY_MEMBERS follow their predecessors directly. A new code needs a value that
        /// no member already uses, because two members with one value cannot both be case labels
        /// and ToString returns only one of their names.
        /// </summary>
        E_NO_SERVER_ADDRESS_SPECIFIED          = -2130705568,
        E_TLS_FAIL                             = -2130705567,
        E_INCOMPATIBLE_ENCRYPTION              = -2130705566,
        E_SSL_TUNNEL_FAILED                    = -2130705565,
        E_SIP_TIMEOUT                          = -2130705564,
        E_INCOMPATIBLE_IM                      = -2130705563,
        E_MIM_ADD_TO_CONTACTS_FAIL             = -2130705562,
        E_INVALID_ADDRESS_FORMAT               = -2130705561,
        E_INVALID_CERTIFICATE                  = -2130705560,
        E_AUTH_TIME_SKEW                       = -2130705559,

        E_CHANGED_CREDENTIALS                  = -2130705552,
        E_SIP_LOGIN_FORBIDDEN                  = -2130705551,
        E_SIP_HIGH_SECURITY_SET_TLS            = -2130705550,
        E_CALLEE_INSUFFICIENT_SECURITY_LEVEL   = -2130705549,
        E_CALLER_PEER2PEER_CALLS_NOT_ALLOWED   = -2130705548,
        E_SIP_UDP_UNSUPPORTED                  = -2130705547,
        E_SIP_SEARCH_FORBIDDEN                 = -2130705546,
        E_INVALID_SERVER_VERSION               = -2130705545,
        E_AUTH_SERVER_UNAVAILABLE              = -2130705544,

        E_SESSION_RESTRICTED                   = -2130705536,
        E_MANAGED_USER_INVALID_CVR             = -2130705535,
        E_RESTRICTED_USER                      = -2130705534,

        E_PROXY_AUTH_REQUIRED                  = -2130705533,
        E_PROXY_REALM_MISMATCH                 = -2130705532,
        E_PROXY_PASSWORD_INCORRECT             = -2130705531,
        E_RESTRICTED_USER_LOGON_RESTRICED      = -2130705530,
        E_IE_OFFLINE                           = -2130705529,
        E_IE_CANT_CONNECT                      = -2130705528,
        E_ACCOUNT_ERROR_REDIRECT               = -2130705527,

        E_INCOMING_INVITE_CANCELLED            = -2130705520,
        E_INVITE_ACCEPTED_ELSEWHERE            = -2130705519,
        E_APP_INVITE_NOT_ACCEPTABLE            = -2130705518,

        E_DG_TOO_MANY_MEMBERS                  = -2130705517,
        E_DG_MISSING_WEBSERVICE_URI            = -2130705516,
        E_DG_EXPANSION_NOT_AUTHORIZED          = -2130705515,
        E_DG_INVALID                           = -2130705514,
        E_DG_EXPANSION_ERROR                   = -2130705513,
        E_DG_TOO_MANY_NESTED_LEVELS            = -2130705512,

        /// <summary>
        /// The S_ members are positive, so COM treats them as success codes rather than failures;
        /// they rise by one from 16777985 to 16777992.
        /// </summary>
        S_ALREADY_IN_THE_MODE                   = 16777985,
        S_TRANSFER_SEND_BEGUN                   = 16777986,
        S_TRANSFER_SEND_FINISHED                = 16777987,
        S_TRANSFER_RECEIVE_BEGUN                = 16777988,
        S_TRANSFER_RECEIVE_FINISHED             = 16777989,
        S_GROUP_ALREADY_EXISTS                  = 16777990,
        S_SESSION_PENDING                       = 16777991,
        S_CONV_ID_MATCH                         = 16777992,

        E_INVALIDARG                            = -2147024809,
        E_POINTER                               = -2147467261,
        E_INVALIDINDEX                          = -2147352565
    }//MSG_ERRORS

    /// <summary>
    /// Selects the contact property that get_Property and set_Property on the contact interfaces
    /// read or write. INVALID_PROPERTY at -1 sits outside the 0-based range of the real properties.
    /// </summary>
    [ComVisible(true)]
    public enum MCONTACTPROPERTY
    {
        INVALID_PROPERTY            = -1,
        GROUPS_PROPERTY             = 0,
        EMAIL		                = 1
    } //MESSENGER_CONTACT_PROPERTY

    /// <summary>
    /// Every member from ONLINE to CUSTOM has bit 0x02 set: BUSY is 0x0a, binary 1010, and 0x0a
    /// &amp; 0x02 gives 0x02. UNKNOWN, OFFLINE and the LOCAL_ members have that bit clear. The enum
    /// has no Flags attribute, so a combined or unlisted value prints as a number.
    /// </summary>
    [ComVisible(true)]
    public enum MISTATUS 
    {
        UNKNOWN                           = 0x00,
        OFFLINE                           = 0x01,
        ONLINE                            = 0x02,
        INVISIBLE                         = 0x06,
        BUSY                              = 0x0a,
        BE_RIGHT_BACK                     = 0x0e,
        IDLE                              = 0x12,
        AWAY                              = 0x22,
        ON_THE_PHONE                      = 0x32,
        OUT_TO_LUNCH                      = 0x42,
        IN_A_MEETING                      = 0x52,
        OUT_OF_OFFICE                     = 0x62,
        DO_NOT_DISTURB                    = 0x72,
        IN_A_CONFERENCE                   = 0x82,
        ALLOW_URGENT_INTERRUPTIONS        = 0x92,
        MAY_BE_AVAILABLE                  = 0xa2,
        CUSTOM                            = 0xb2,
        /// <summary>
        /// The LOCAL_ values keep the low byte at zero and count from 1 to 4 in the next byte
        /// rather than using separate bits. LOCAL_SYNCHRONIZING_WITH_SERVER, at 0x300, equals 0x100
        /// | 0x200, so 0x300 &amp; 0x100 is nonzero; these values must be compared with == rather
        /// than tested with a mask.
        /// </summary>
        LOCAL_FINDING_SERVER              = 0x100,
        LOCAL_CONNECTING_TO_SERVER        = 0x200,
        LOCAL_SYNCHRONIZING_WITH_SERVER   = 0x300,
        LOCAL_DISCONNECTING_FROM_SERVER   = 0x400
    } //MSTATUS

    /// <summary>
    /// Chooses the page that OptionsPages opens; the values run from 0 to 7 with no gaps.
    /// </summary>
    [ComVisible(true)]
    public enum MOPTIONPAGE
    {
        GENERAL_PAGE                      = 0x00,
        PRIVACY_PAGE                      = 0x01,
        EXCHANGE_PAGE                     = 0x02,
        ACCOUNTS_PAGE                     = 0x03,
        CONNECTION_PAGE                   = 0x04,
        PREFERENCES_PAGE                  = 0x05,
        SERVICES_PAGE                     = 0x06,
        PHONE_PAGE                        = 0x07
    } //MOPTION_PAGE


    /// <summary>
    /// Taken by Phone on the messenger interfaces and by PhoneNumber on the contact interfaces. ALL
    /// at -1 stands apart from the concrete types 0 to 3.
    /// </summary>
    [ComVisible(true)]
    public enum MPHONE_TYPE
    {
        ALL                               = -1,
        HOME		                      = 0x00,
        WORK                              = 0x01,
        MOBILE                            = 0x02,
        CUSTOM                            = 0x03
    }

    [ComVisible(true)]
    public enum MMESSENGERPROPERTY
    {
        VERSION                           = 0x00,
        PLCID                             = 0x01
    } //MESSENGER_PROPERTY

    [ComVisible(true)]
    public enum MUAFOLDER
    {
        INBOX                             = 0x00,
        ALL_OTHER_FOLDERS                 = 0x01
    }

    /// <summary>
    /// The type of ContactsSortOrder. GROUPS is 0, so default(MUASORT) reads as GROUPS.
    /// </summary>
    [ComVisible(true)]
    public enum MUASORT
    {
	    GROUPS                            = 0x00,
	    ONOFFLINE                         = 0x01
    }

    /// <summary>
    /// Each member is a distinct power of two, so several can be OR-ed into the single OIFeature
    /// that GetSupportedFeatures returns; for example, oiFeatureFastSearch | oiFeaturePictures
    /// gives 0x03. Without a Flags attribute that combination prints as 3, so test one feature with
    /// (value &amp; oiFeaturePictures) != 0.
    /// </summary>
    [ComVisible(true)]
    public enum OIFeature
    {
        oiFeatureFastSearch = 0x01,
        oiFeaturePictures = 0x02,
        oiFeatureNonBuddyPresence = 0x04,
        oiFeatureContactTagging = 0x08,
        oiFeatureSinglePartyFileTransfer = 0x0010,
        oiFeatureMultipartyFileTransfer = 0x0020,
        oiFeatureQuickContacts = 0x0040,
        oiFeatureResolveContact = 0x0080,
    }//OIFeature

    /// <summary>
    /// Unlike OIFeature, these members count from 1 to 3 instead of being bits.
    /// oiInterfaceIInteropHelper, at 0x0003, equals oiInterfaceILyncClient |
    /// oiInterfaceIAutomation, so one value names one interface for GetInterface and must be
    /// compared with ==.
    /// </summary>
    [ComVisible(true)]
    public enum OIInterface
    {    
	    oiInterfaceILyncClient = 0x0001,
        oiInterfaceIAutomation = 0x0002,
        oiInterfaceIInteropHelper = 0x0003  
    }//OIInterface
    #endregion

    #region "Messenger"
    /// <summary>
    /// The Guid identifies this interface to COM. FDispatchable marks it as derived from IDispatch,
    /// and FNonExtensible declares that IDispatch exposes only the listed members. Changing a Guid
    /// or a DispId breaks callers bound to the old number, and renaming a member breaks callers
    /// that look it up by name. The DispIds used here run from 1280 to 1314 except 1313, in no
    /// declaration order, so a new member needs a number not yet taken.
    /// </summary>
    [ComVisible(true), Guid("D50C3386-0F89-48F8-B204-3604629DEE10"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMessenger3
    {
        [DispId(1283)]
        object Window
        {
            get;
        }

        /// <summary>
        /// Like every vContact parameter, this one is typed object and so crosses COM as a VARIANT;
        /// the interface does not say whether a sign-in name or a contact object is expected.
        /// </summary>
        [DispId(1285)]
        void ViewProfile(
            object vContact
            );

        [DispId(1280)]
        string ReceiveFileDirectory
        {
            get;
        }

        [DispId(1281)]
        object /*IMessengerContact*/ StartVoice(
            object vContact
            );

        [DispId(1295)]
        object /*IMessengerContact*/ InviteApp(
            object vContact, 
            string bstrAppID
            );

        [DispId(1298)]
        void SendMail(
            object vContact
            );

        [DispId(1293)]
        void OpenInbox();

        [DispId(1292)]
        object /*IMessengerContact*/ SendFile(
            object vContact, 
            string bstrFileName
            );


        [DispId(1291)]
        void Signout();

        [DispId(1297)]
        void Signin(
            int hwndParent,
            string bstrSigninName, 
            string bstrPassword
            );

        /// <summary>
        /// The return attribute marshals the result as an IDispatch pointer instead of a VARIANT,
        /// so the returned object must be COM-visible and reachable through IDispatch; MyContacts
        /// and Services carry the same attribute.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
		[DispId(1286)]
        object /*IMessengerContact*/ GetContact(
            string bstrSigninName, 
            string bstrServiceId
            );

        [DispId(1287)]
        void OptionsPages(
            int hwndParent, 
            MOPTIONPAGE MOPTIONPAGE
            );

        [DispId(1288)]
        void AddContact(
            int hwndParent, 
            string bstrEMail
            );

        /// <summary>
        /// The three trailing parameters default to null, so C# callers may omit them. They are
        /// typed object and cross COM as VARIANTs, which lets a caller leave them empty.
        /// </summary>
        [DispId(1289)]
        void FindContact(
            int hwndParent, 
            string bstrFirstName, 
            string bstrLastName, 
            object vbstrCity = null,
            object vbstrState = null,
            object vbstrCountry = null
            );

        [DispId(1290)]
        object /*IMessable*/ InstantMessage(
            object vContact
            );

        [DispId(1300)]
        object /*IMessable*/ Phone(
            object vContact, 
            MPHONE_TYPE ePhoneNumber, 
            string bstrNumber
            );

        [DispId(1301)]
        void MediaWizard(int hwndParent);

        [DispId(1302)]
        object /*IMessenger*/ Page(
            object vContact
            );

        [DispId(1299)]
        void AutoSignin();

        [DispId(1303)]
        object /*IMessengerContacts*/ MyContacts
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(1304)]
        string MySigninName
        {
            get;
        }

        [DispId(1282)]
        string MyFriendlyName
        {
            get;
        }

        [DispId(1305)]
        MISTATUS MyStatus
        {
            get;
            set;
        }

        [DispId(1284)]
        int UnreadEmailCount
        {
            get;

        }

        [DispId(1294)]
        string MyServiceName
        {
            get;
        }

        [DispId(1296)]
        string MyPhoneNumber
        {
            get;

        }

        /// <summary>
        /// Has a getter and a setter but no selector argument, unlike get_Property on the contact
        /// interfaces.
        /// </summary>
        [DispId(1306)]
        object MyProperty
        {
            get;
            set;
        }

        [DispId(1307)]
        string MyServiceId
        {
            get;
        }

        [DispId(1308)]
        object /*IMessengerServices*/ Services
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(1309)]
        MUASORT ContactsSortOrder
        {
            get;
            set;
        }

        [DispId(1310)]
        object /*IMessenger*/ StartVideo(object vContact);

        /// <summary>
        /// MyGroups has no IDispatch return attribute, unlike MyContacts and Services, so its value
        /// crosses COM as a VARIANT.
        /// </summary>
        [DispId(1311)]
        object /*IMessengerGroups*/ MyGroups { get; }

        [DispId(1312)]
        object /*IMessengerGroup*/ CreateGroup(
            string bstrName, 
            object vService
            );

        [DispId(1314)]
        object Property { get; set; }

    }//IMessenger3
    #endregion

    #region "MessengerAdvanced"

    /// <summary>
    /// Numbers presence properties from 0 to 0x0A with no gaps, which lets them serve directly as
    /// indexes.
    /// </summary>
    public enum PRESENCE_PROPERTY : int
    {
        MSTATE                  = 0x00,
        AVAILABILITY            = 0x01,
        IS_BLOCKED              = 0x02,
        PRESENCE_NOTE           = 0x03,
        IS_OOF                  = 0x04,
        TOOL_TIP                = 0x05,
        CUSTOM_STATUS_STRING    = 0x06,
        DEVICE_TYPE             = 0x07,
        CURRENT_CALENDAR_STATE  = 0x08,
        NEXT_CALENDAR_STATE     = 0x09,
        NEXT_CALENDAR_STATE_TIME= 0x0A,
        /// <summary>
        /// MAX equals the number of members before it: 0 through 0x0A makes 11. It can therefore
        /// size an array indexed by these values, and adding a property means inserting it before
        /// MAX and raising MAX by one.
        /// </summary>
        MAX						= 0x0B
    }

    /// <summary>
    /// Repeats every IMessenger3 member with the same DispIds and adds StartConversation and
    /// GetAuthenticationInfo. It does not inherit IMessenger3, so a change to a shared member must
    /// be made in both declarations, or the two interfaces will give one name different numbers.
    /// Its own Guid makes it a separate interface to COM.
    /// </summary>
    [ComVisible(true), Guid("DA0635E8-09AF-480C-88B2-AA9FA1D9DB27"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMessengerAdvanced
    {
        [DispId(1283)]
        object Window
        {
            get;
        }

        [DispId(1285)]
        void ViewProfile(
            object vContact
            );

        [DispId(1280)]
        string ReceiveFileDirectory
        {
            get;
        }

        [DispId(1281)]
        object /*IMessengerContact*/ StartVoice(
            object vContact
            );

        [DispId(1295)]
        object /*IMessengerContact*/ InviteApp(
            object vContact, 
            string bstrAppID
            );

        [DispId(1298)]
        void SendMail(
            object vContact
            );

        [DispId(1293)]
        void OpenInbox();

        [DispId(1292)]
        object /*IMessengerContact*/ SendFile(
            object vContact, 
            string bstrFileName
            );


        [DispId(1291)]
        void Signout();

        [DispId(1297)]
        void Signin(
            int hwndParent,
            string bstrSigninName, 
            string bstrPassword
            );

        [return: MarshalAs(UnmanagedType.IDispatch)]
		[DispId(1286)]
        object /*IMessengerContact*/ GetContact(
            string bstrSigninName, 
            string bstrServiceId
            );

        [DispId(1287)]
        void OptionsPages(
            int hwndParent, 
            MOPTIONPAGE MOPTIONPAGE
            );

        [DispId(1288)]
        void AddContact(
            int hwndParent, 
            string bstrEMail
            );

        [DispId(1289)]
        void FindContact(
            int hwndParent, 
            string bstrFirstName, 
            string bstrLastName, 
            object vbstrCity = null,
            object vbstrState = null,
            object vbstrCountry = null
            );

        [DispId(1290)]
        object /*IMessable*/ InstantMessage(
            object vContact
            );

        [DispId(1300)]
        object /*IMessable*/ Phone(
            object vContact, 
            MPHONE_TYPE ePhoneNumber, 
            string bstrNumber
            );

        [DispId(1301)]
        void MediaWizard(int hwndParent);

        [DispId(1302)]
        object /*IMessenger*/ Page(
            object vContact
            );

        [DispId(1299)]
        void AutoSignin();

        [DispId(1303)]
        object /*IMessengerContacts*/ MyContacts
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(1304)]
        string MySigninName
        {
            get;
        }

        [DispId(1282)]
        string MyFriendlyName
        {
            get;
        }

        [DispId(1305)]
        MISTATUS MyStatus
        {
            get;
            set;
        }

        [DispId(1284)]
        int UnreadEmailCount
        {
            get;

        }

        [DispId(1294)]
        string MyServiceName
        {
            get;
        }

        [DispId(1296)]
        string MyPhoneNumber
        {
            get;

        }

        [DispId(1306)]
        object MyProperty
        {
            get;
            set;
        }

        [DispId(1307)]
        string MyServiceId
        {
            get;
        }

        [DispId(1308)]
        object /*IMessengerServices*/ Services
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(1309)]
        MUASORT ContactsSortOrder
        {
            get;
            set;
        }

        [DispId(1310)]
        object /*IMessenger*/ StartVideo(object vContact);

        [DispId(1311)]
        object /*IMessengerGroups*/ MyGroups { get; }

        [DispId(1312)]
        object /*IMessengerGroup*/ CreateGroup(
            string bstrName, 
            object vService
            );

        [DispId(1314)]
        object Property { get; set; }


        // IMessengerAdvanced extension
        [DispId(0x60050000)]
        object StartConversation(
            CONVERSATION_TYPE ConversationType, 
            object vParticipants = null,
            object vContextualData = null,
            object vSubject = null,
            object vConversationIndex = null,
            object vConversationData = null
            );

        /// <summary>
        /// The two added members use DispIds 0x60050000 and 0x60050001, far above the 1280 to 1314
        /// range of the shared members. Unlike GetAuthenticationInfo on IUCOfficeIntegration, this
        /// one takes no version argument. StartConversation's trailing parameters default to null
        /// and may be omitted by C# callers.
        /// </summary>
        [DispId(0x60050001)]
        string GetAuthenticationInfo();
    }//IMessengerAdvanced
    #endregion

    #region "MessengerContact"
    /// <summary>
    /// The contact members use each DispId from 1536 to 1546 exactly once. Status returns MISTATUS,
    /// so the bit pattern noted on that enum applies to contacts as well.
    /// </summary>
    [ComVisible(true), Guid("E7479A0F-BB19-44A5-968F-6F41D93EE0BC"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMessengerContact
    {
        [DispId(1536)]
        string FriendlyName
        {
            get;
        }

        [DispId(1537)]
        MISTATUS Status
        {
            get;
        }

        [DispId(1538)]
        string SigninName
        {
            get;
        }

        [DispId(1539)]
        string ServiceName
        {
            get;
        }

        [DispId(1540)]
        bool Blocked
        {
            set;
            get;
        }

        [DispId(1543)]
        bool CanPage
        {
            get;
        }

        /// <summary>
        /// Declared as a method that takes MPHONE_TYPE, so a single DispId serves every phone type;
        /// the type also admits ALL at -1.
        /// </summary>
        [DispId(1544)]
        string PhoneNumber(MPHONE_TYPE PhoneType);

        [DispId(1541)]
        bool IsSelf
        {
            get;
        }

        /// <summary>
        /// The getter and the setter are declared as two methods, this one and set_Property at
        /// 1546, instead of as one indexed property, so late-bound callers see two separately
        /// numbered members. The MCONTACTPROPERTY argument selects the property, and
        /// INVALID_PROPERTY is still a legal argument by type.
        /// </summary>
        [DispId(1542)]
        object get_Property(MCONTACTPROPERTY ePropType);

        [DispId(1546)]
        void set_Property(MCONTACTPROPERTY ePropType, object pvPropVal);

        [DispId(1545)]
        string ServiceId
        {
            get;
        }
    }//IMessengerContact

    //IMessengerContactAdvanced
    [ComVisible(true), Guid("086F69C0-2FBD-46B3-BE50-EC401AB86099"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMessengerContactAdvanced
    {

        /// <summary>
        /// These members copy IMessengerContact one for one, with the same DispIds 1536 to 1546.
        /// The two interfaces are unrelated by inheritance, so every edit to a shared member has to
        /// be repeated in both.
        /// </summary>
        [DispId(1536)]
        string FriendlyName
        {
            get;
        }

        [DispId(1537)]
        MISTATUS Status
        {
            get;
        }

        [DispId(1538)]
        string SigninName
        {
            get;
        }

        [DispId(1539)]
        string ServiceName
        {
            get;
        }

        [DispId(1540)]
        bool Blocked
        {
            set;
            get;
        }

        [DispId(1543)]
        bool CanPage
        {
            get;
        }

        [DispId(1544)]
        string PhoneNumber(MPHONE_TYPE PhoneType);

        [DispId(1541)]
        bool IsSelf
        {
            get;
        }

        [DispId(1542)]
        object get_Property(MCONTACTPROPERTY ePropType);

        [DispId(1546)]
        void set_Property(MCONTACTPROPERTY ePropType, object pvPropVal);

        [DispId(1545)]
        string ServiceId
        {
            get;
        }

        /// <summary>
        /// The two added properties use 0x60030000 and 0x60030002, leaving 0x60030001 unused in
        /// this interface; both sit clear of the shared 1536 to 1546 range.
        /// </summary>
        [DispId(0x60030000)]
        bool IsTagged
        {
            get;
            set;
        }

        /// <summary>
        /// Typed object, so it crosses COM as a VARIANT and the interface fixes no shape for its
        /// value.
        /// </summary>
        [DispId(0x60030002)]
        object PresenceProperties
        {
            get;
            set;
        }
    }//IMessengerContactAdvanced
    #endregion

    #region "MessengerContactResolution"
    /// <summary>
    /// Its only member has DispId 0x60020000, the same number that IUCOfficeIntegration gives
    /// GetSupportedFeatures. DispIds need to be unique only within one interface, so the two do not
    /// clash.
    /// </summary>
    [ComVisible(true), Guid("53A5023D-6872-454A-9A4F-827F18CFBE02"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMessengerContactResolution
    {
        [DispId(0x60020000)]
        string ResolveContact(
            ADDRESS_TYPE AddressType,
            CONTACT_RESOLUTION_TYPE ResolutionType,
            string bstrAddress);
    }
    #endregion

    #region "MessengerService"

    /// <summary>
    /// Its Guid differs from that of IMessengerServices only in the eighth hex digit, C here and B
    /// there, so copying one Guid for the other would make COM see a single interface. Its DispIds
    /// run from 2178 to 2184, skip 2180, and sit just above the 2176 and 2177 used by
    /// IMessengerServices.
    /// </summary>
    [ComVisible(true), Guid("2E50547C-A8AA-4F60-B57E-1F414711007B"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMessengerService
    {
        [DispId(2178)]
        string ServiceName
        {
            get;
        }
    
        [DispId(2183)]
        string ServiceId
        {
            get;
        }

        [DispId(2179)]
        string MyFriendlyName
        {
            get;
        }
    
        /// <summary>
        /// Read-only here, whereas IMessenger3 and IMessengerAdvanced also allow MyStatus to be
        /// set.
        /// </summary>
        [DispId(2181)]
        MISTATUS MyStatus
        {
            get;
        }
    
        [DispId(2184)]
        string MySigninName
        {
            get;
        }
    
        [DispId(2182)]
        object Property
        {
            set;
            get;
        }
    }
    #endregion

    #region "MessengerServices"
    /// <summary>
    /// DispId 0 makes Item the default member, so scripting clients can write services(i). DispId
    /// -4 is DISPID_NEWENUM, which drives For Each. TypeLibFunc(FRestricted) marks the enumerator as
    /// restricted, which hides it from scripting browsers.
    /// </summary>
    [ComVisible(true), Guid("2E50547B-A8AA-4F60-B57E-1F414711007B"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMessengerServices : IEnumerable
    {
        [DispId(2176)]
        object PrimaryService
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(2177)]
        int Count
        {
            get;
        }

        /// <summary>
        /// Takes an int index but sets neither the base nor the bounds; what an index outside the
        /// collection returns is left to the implementation.
        /// </summary>
        [DispId(0x00000000)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Item(int Index);

        /// <summary>
        /// The new modifier hides IEnumerable.GetEnumerator so that the DispId and the restriction
        /// can be attached. Both have the same signature, so a single public GetEnumerator in an
        /// implementing class satisfies both.
        /// </summary>
        [DispId(-4), TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        new System.Collections.IEnumerator GetEnumerator();
    }
    #endregion

    #region "OfficeIntegration"
    /// <summary>
    /// InterfaceIsIDispatch exposes this interface only through IDispatch, with no vtable, so
    /// OnShuttingDown can be reached only by invoking DispId 50.
    /// </summary>
    [ComVisible(true), Guid("8C9B6953-33CC-4A04-9DA4-F71AE79DA0C0"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IUCOfficeIntegrationEvents
    {
        [DispId(50)]
        void OnShuttingDown();
    }

    /// <summary>
    /// FDual lets COM clients call these members through the vtable or through IDispatch. Every
    /// method takes a version string first, and the interface does not state which versions are
    /// accepted.
    /// </summary>
    [ComVisible(true), Guid("6A222195-F65E-467F-8F77-EB180BD85288"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
    public interface IUCOfficeIntegration
    {
        [DispId(0x60020000)]
        OIFeature GetSupportedFeatures(
            string _version
            );

        [DispId(0x60020001)]
        string GetAuthenticationInfo(
            string _version
            );

        /// <summary>
        /// The OIInterface argument selects one interface, and the result comes back as object, so
        /// the caller casts it or queries it for the interface it asked for.
        /// </summary>
        [DispId(0x60020002)]
        object GetInterface(
            string _version,
            OIInterface _interface
            );
    }
    #endregion

    #region Interfaces
    /// <summary>
    /// Carries none of the ComVisible, Guid or DispId attributes that the interfaces above use, so
    /// it defines a managed contract rather than a COM layout.
    /// </summary>
    public interface  IOfficeIntegrationApplication
    {
        void PresenceRequest(string name, string number);
        // Uses So that we can feed back the normalized number
        void NormalizeNumber( string context, string number ); 
        void StartIMSession( string contact );
        void StartPhoneSession(string contact );
        /// <summary>
        /// A Form implements ISynchronizeInvoke, so the returned form lets code on another thread
        /// run work on the thread that owns the form.
        /// </summary>
        Form GetSynchronisingObject();
        void CleanupCOMServer();
        void EpRequestComplete(string name);
    }
    #endregion

    #region Registry
    /// <summary>
    /// The values match the Win32 REGCLS constants passed when registering a class object with COM,
    /// so they must not be renumbered. The Flags attribute allows combinations: MULTIPLEUSE |
    /// SUSPENDED gives 5. Being internal, the enum is visible only inside this assembly.
    /// </summary>
    [Flags]
    internal enum REGCLS : uint
    {
        /// <summary>
        /// SINGLEUSE is 0, so HasFlag(REGCLS.SINGLEUSE) returns true for every value; test it with
        /// == instead.
        /// </summary>
        SINGLEUSE = 0, 
        MULTIPLEUSE = 1, 
        MULTI_SEPARATE = 2, 
        SUSPENDED = 4, 
        SURROGATE = 8
    }
    #endregion
}
