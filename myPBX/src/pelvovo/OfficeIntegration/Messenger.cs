/*
 * Declares COM contracts for messenger-style presence integration: enums for conversation,
 * address, resolution, availability and calendar values; two dual automation interfaces,
 * IMessenger and its larger sibling IMessenger2, exposed to COM under fixed GUIDs and DispIds; the
 * COM class-factory interface; and the DMessengerEvents dispatch interface of handlers for
 * sign-in, status, contact, group, window and email changes. No behavior lives here, since the
 * attributes only fix how COM clients find and call each member, so GUIDs, DispIds and member
 * order form the contract.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Web;
using System.Timers;
using System.Windows.Forms;
using System.Security.Permissions;

namespace pelvovo.OfficeIntegration
{
	#region Interfaces

	/// <summary>
	/// Values are distinct powers of two, so they can be combined bitwise, for example IM | AUDIO
	/// gives 0x9, even though the enum carries no [Flags] attribute.
	/// </summary>
	[ComVisible(true)]
	public enum CONVERSATION_TYPE
	{
		IM = 0x1,
		PHONE = 0x2,
		LIVEMEETING = 0x4,
		AUDIO = 0x8,
		VIDEO = 0x10,
		PSTN = 0x20
	}

	[ComVisible(true)]
	public enum ADDRESS_TYPE
	{
		/// <summary>
		/// Numbering starts at 1, so DISPLAY_NAME is 2 and EXTERNAL is 3, and zero is not a defined
		/// member.
		/// </summary>
		SMTP = 1,
		DISPLAY_NAME,
		EXTERNAL
	}

	[ComVisible(true)]
	public enum CONTACT_RESOLUTION_TYPE
	{
		/// <summary>
		/// CACHED_ONLY is 1 and ANY follows as 2, so zero is not a defined member here either.
		/// </summary>
		CACHED_ONLY = 1,
		ANY
	}

	/// <summary>
	/// Levels are spaced 3000 apart, from AVAILABLE at 3000 up to APPEAR_OFFLINE at 18000, and
	/// casting to int yields exactly these numbers.
	/// </summary>
	public enum AVAILABILITY
	{
		AVAILABLE = 3000,
		BUSY = 6000,
		DO_NOT_DISTURB = 9000,
		BE_RIGHT_BACK = 12000,
		AWAY = 15000,
		APPEAR_OFFLINE = 18000
	}

	/// <summary>
	/// Numbered 0 to 5 with NOT_AVAILABLE as the zero value, which is also what
	/// default(CALENDAR_STATE) yields.
	/// </summary>
	public enum CALENDAR_STATE
	{
		NOT_AVAILABLE = 0,
		FREE = 1,
		TENTATIVE = 2,
		NOTWORKING = 3,
		BUSY = 4,
		OUT_OF_OFFICE = 5
	}

	/// <summary>
	/// Dual interface: COM clients may call through the vtable, whose slots follow declaration
	/// order, or through IDispatch by DispId, so neither order nor ids may change. It repeats every
	/// IMessenger member with the same ids and appends DispIds 1309 to 1312.
	/// </summary>
	[ComVisibleAttribute(true),
	 TypeLibTypeAttribute(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable),
	 GuidAttribute("D50C3286-0F89-48F8-B204-3604629DEE10")]
	public interface IMessenger2
	{
		[DispId(1283)]
		object Window { get; }

		[DispId(1285)]
		void ViewProfile(object vContact);

		[DispId(1280)]
		string ReceiveFileDirectory { get; }

		[DispId(1281)]
		object StartVoice(object vContact);

		[DispId(1295)]
		object InviteApp(object vContact, string bstrAppID);

		[DispId(1298)]
		void SendMail(object vContact);

		[DispId(1293)]
		void OpenInbox();

		[DispId(1292)]
		object SendFile(object vContact, string bstrFileName);

		[DispId(1291)]
		void Signout();

		[DispId(1297)]
		void Signin(int hwndParent, string bstrSigninName, string bstrPassword);

		/// <summary>
		/// The contact comes back as a raw IDispatch pointer, so callers work with it late-bound.
		/// </summary>
		[DispId(1286)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetContact(string bstrSigninName, string bstrServiceId);

		[DispId(1287)]
		void OptionsPages(int hwndParent, pelvovo.OfficeIntegration.MOPTIONPAGE MOPTIONPAGE);

		[DispId(1288)]
		void AddContact(int hwndParent, string bstrEMail);

		/// <summary>
		/// The three trailing VARIANT parameters are optional and default to null, so callers may
		/// pass only the window handle and the first and last name.
		/// </summary>
		[DispId(1289)]
		void FindContact(int hwndParent,
						  string bstrFirstName,
						  string bstrLastName,
						  object vbstrCity = null,
						  object vbstrState = null,
						  object vbstrCountry = null);

		[DispId(1290)]
		object InstantMessage(object vContact);

		[DispId(1300)]
		object Phone(object vContact, pelvovo.OfficeIntegration.MPHONE_TYPE ePhoneNumber, string bstrNumber);

		[DispId(1301)]
		void MediaWizard(int hwndParent);

		[DispId(1302)]
		object Page(object vContact);

		[DispId(1299)]
		void AutoSignin();

		/// <summary>
		/// The MarshalAs on the getter makes the collection cross the COM boundary as an IDispatch
		/// pointer.
		/// </summary>
		[DispId(1303)]
		object MyContacts { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(1304)]
		string MySigninName { get; }

		[DispId(1282)]
		string MyFriendlyName { get; }

		/// <summary>
		/// Read-write, as are MyProperty and ContactsSortOrder, while the other My* members are
		/// get-only, so DispId 1305 carries both a getter and a setter.
		/// </summary>
		[DispId(1305)]
		pelvovo.OfficeIntegration.MISTATUS MyStatus { get; set; }

		[DispId(1284)]
		int UnreadEmailCount { get; }

		[DispId(1294)]
		string MyServiceName { get; }

		[DispId(1296)]
		string MyPhoneNumber { get; }

		[DispId(1306)]
		object MyProperty { get; set; }

		[DispId(1307)]
		string MyServiceId { get; }

		[DispId(1308)]
		object Services { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(1309)]
		MUASORT ContactsSortOrder
		{
			get;
			set;
		}

		[DispId(1310)]
		object StartVideo(object vContact);

		[DispId(1311)]
		object MyGroups { get; }

		[DispId(1312)]
		object CreateGroup(string bstrName, object vService);
	}


	/// <summary>
	/// Same members and DispIds as IMessenger2 but without sort order, video and group members; its
	/// own GUID makes it a separate COM interface, not a base of IMessenger2.
	/// </summary>
	[ComVisibleAttribute(true),
	 TypeLibTypeAttribute(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable),
	 GuidAttribute("D50C3186-0F89-48F8-B204-3604629DEE10")]
	public interface IMessenger
	{
		[DispId(1283)]
		object Window { get; }

		[DispId(1285)]
		void ViewProfile(object vContact);

		[DispId(1280)]
		string ReceiveFileDirectory { get; }

		[DispId(1281)]
		object StartVoice(object vContact);

		[DispId(1295)]
		object InviteApp(object vContact, string bstrAppID);

		[DispId(1298)]
		void SendMail(object vContact);

		[DispId(1293)]
		void OpenInbox();

		[DispId(1292)]
		object SendFile(object vContact, string bstrFileName);

		[DispId(1291)]
		void Signout();

		[DispId(1297)]
		void Signin(int hwndParent, string bstrSigninName, string bstrPassword);

		[DispId(1286)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetContact(string bstrSigninName, string bstrServiceId);

		[DispId(1287)]
		void OptionsPages(int hwndParent, pelvovo.OfficeIntegration.MOPTIONPAGE MOPTIONPAGE);

		[DispId(1288)]
		void AddContact(int hwndParent, string bstrEMail);

		[DispId(1289)]
		void FindContact(int hwndParent,
						  string bstrFirstName,
						  string bstrLastName,
						  object vbstrCity = null,
						  object vbstrState = null,
						  object vbstrCountry = null);

		[DispId(1290)]
		object InstantMessage(object vContact);

		[DispId(1300)]
		object Phone(object vContact, pelvovo.OfficeIntegration.MPHONE_TYPE ePhoneNumber, string bstrNumber);

		[DispId(1301)]
		void MediaWizard(int hwndParent);

		[DispId(1302)]
		object Page(object vContact);

		[DispId(1299)]
		void AutoSignin();


		[DispId(1303)]
		object MyContacts { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(1304)]
		string MySigninName { get; }

		[DispId(1282)]
		string MyFriendlyName { get; }

		[DispId(1305)]
		pelvovo.OfficeIntegration.MISTATUS MyStatus { get; set; }

		[DispId(1284)]
		int UnreadEmailCount { get; }

		[DispId(1294)]
		string MyServiceName { get; }

		[DispId(1296)]
		string MyPhoneNumber { get; }

		[DispId(1306)]
		object MyProperty { get; set; }

		[DispId(1307)]
		string MyServiceId { get; }

		[DispId(1308)]
		object Services { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
	}
	#endregion

	#region Events
	/// <summary>
	/// The standard COM class-factory interface, imported rather than exported and IUnknown-based,
	/// so only vtable order matters and no DispIds are needed.
	/// </summary>
	[ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false)]
	interface IClassFactory
	{
		/// <summary>
		/// PreserveSig returns the HRESULT as the int result instead of turning failure codes into
		/// exceptions, so callers must test it; the created object arrives as a raw pointer in
		/// ppvObject.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int LockServer(bool fLock);
	}
	/// <summary>
	/// Dispatch-only event interface, hidden in type libraries: handlers are bound by DispId alone,
	/// so declaration order is free but each id must stay as declared.
	/// </summary>
	[ComVisibleAttribute(true), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch),
	 TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FHidden), GuidAttribute("C9A6A6B6-9BC1-43A5-B06B-E58874EEBC96")]


	public interface DMessengerEvents
	{
		/// <summary>
		/// Seventeen of the 26 handlers take an int hr as their first argument, and the rest, such
		/// as OnSignout and OnContactStatusChange, carry only the changed data.
		/// </summary>
		[DispId(1045)]
		void OnGroupAdded(int hr, object pMGroup);

		[DispId(1046)]
		void OnGroupRemoved(int hr, object pMGroup);

		[DispId(1047)]
		void OnGroupNameChanged(int hr, object pMGroup);

		[DispId(1048)]
		void OnContactAddedToGroup(int hr, object pMGroup, object pMContact);

		[DispId(1049)]
		void OnContactRemovedFromGroup(int hr, object pMGroup, object pMContact);

		[DispId(1041)]
		void OnIMWindowCreated(object pIMWindow);

		[DispId(1042)]
		void OnIMWindowDestroyed(object pIMWindow);

		[DispId(1043)]
		void OnIMWindowContactAdded(object pContact, object pIMWindow);

		[DispId(1044)]
		void OnIMWindowContactRemoved(object pContact, object pIMWindow);

		[DispId(1032)]
		void OnAppShutdown();

		[DispId(1024)]
		void OnSignin(int hr);

		[DispId(1025)]
		void OnSignout();

		[DispId(1026)]
		void OnContactListAdd(int hr, object pMContact);

		[DispId(1027)]
		void OnContactListRemove(int hr, object pMContact);

		[DispId(1029)]
		void OnMyFriendlyNameChange(int hr, string bstrPrevFriendlyName);

		[DispId(1031)]
		void OnMyStatusChange(int hr, pelvovo.OfficeIntegration.MISTATUS mMyStatus);

		[DispId(1038)]
		void OnMyPhoneChange(pelvovo.OfficeIntegration.MPHONE_TYPE PhoneType, string bstrNumber);

		[DispId(1033)]
		void OnMyPropertyChange(int hr, pelvovo.OfficeIntegration.MCONTACTPROPERTY ePropType, object vPropVal);

		[DispId(1028)]
		void OnContactFriendlyNameChange(int hr, object pMContact, string bstrPrevFriendlyName);

		[DispId(1030)]
		void OnContactStatusChange(object pMContact, pelvovo.OfficeIntegration.MISTATUS mStatus);

		[DispId(1034)]
		void OnContactPropertyChange(int hr, object pContact, pelvovo.OfficeIntegration.MCONTACTPROPERTY ePropType, object vPropVal);

		[DispId(1035)]
		void OnContactBlockChange(int hr, object pContact, bool pBoolBlock);

		[DispId(1036)]
		void OnContactPagerChange(int hr, object pContact, bool pBoolPage);

		[DispId(1037)]
		void OnContactPhoneChange(int hr, object pContact, pelvovo.OfficeIntegration.MPHONE_TYPE PhoneType, string bstrNumber);

		/// <summary>
		/// The flag is passed by reference, so a handler can write a value back that the caller
		/// reads after the call returns.
		/// </summary>
		[DispId(1039)]
		void OnUnreadEmailChange(pelvovo.OfficeIntegration.MUAFOLDER mFolder, int cUnreadEmail, ref bool pBoolfEnableDefault);

		/// <summary>
		/// AddressType uses the ADDRESS_TYPE enum declared above, so it arrives as 1, 2 or 3 for
		/// SMTP, DISPLAY_NAME or EXTERNAL.
		/// </summary>
		[DispId(1050)]
		void OnContactResolved(int hr, pelvovo.OfficeIntegration.ADDRESS_TYPE AddressType, string bstrAddress, string bstrIMAddress);
	}
	#endregion

}
