/*
 * Binds VideoWebsocket.dll. Its Connect takes a URI, credentials, a proxy and callbacks for close,
 * authentication, and remote media channel create, delete, connect and disconnect, and returns an
 * int. Close and GetLocalAddress take an int id, and CloseAll takes none. The public Connect wraps
 * the private import so that user and password travel as UTF-8 buffers instead of ANSI strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pelvovo.RemoteVideo
{
	public class VideoWebsocketDll
	{
		public delegate void CloseDelegate();
		/// <summary>
		/// The native side passes realm, nonce and path. The three ref strings let the managed
		/// handler hand back username, cnonce and digest as ANSI strings.
		/// </summary>
		public delegate bool AuthDelegate(
				[MarshalAs(UnmanagedType.LPStr)] string realm,
				[MarshalAs(UnmanagedType.LPStr)] string nonce,
				[MarshalAs(UnmanagedType.LPStr)] string path,
				[MarshalAs(UnmanagedType.LPStr)] ref string username,
				[MarshalAs(UnmanagedType.LPStr)] ref string cnonce,
				[MarshalAs(UnmanagedType.LPStr)] ref string digest);
		/// <summary>
		/// defaultActive is a one-byte out flag, and result is a VARIANT passed by reference, so
		/// the handler can replace the object.
		/// </summary>
		public delegate bool RemoteMediaChannelDelegate(
				[MarshalAs(UnmanagedType.LPStr)] string role,
				int id,
				[MarshalAs(UnmanagedType.I1)] out bool defaultActive,
				[MarshalAs(UnmanagedType.Struct)] ref object result);
		public delegate bool RemoteMediaDeleteDelegate();
		public delegate bool RemoteMediaConnectDelegate(
				int codec,
				[MarshalAs(UnmanagedType.Struct)] ref object channels);
		public delegate bool RemoteMediaDisconnectDelegate(int codec);

		[DllImport("VideoWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Connect(
				[MarshalAs(UnmanagedType.LPStr)]string uri,
				IntPtr user,
				IntPtr pass,
				[MarshalAs(UnmanagedType.LPStr)]string proxy,
				CloseDelegate close,
				AuthDelegate auth,
				RemoteMediaChannelDelegate remoteMediaChannel,
				RemoteMediaDeleteDelegate remoteMediaDelete,
				RemoteMediaConnectDelegate remoteMediaConnect,
				RemoteMediaDisconnectDelegate remoteMediaDisconnect);
		public static int Connect(
				string uri,
				string user,
				string pass,
				string proxy,
				CloseDelegate close,
				AuthDelegate auth,
				RemoteMediaChannelDelegate remoteMediaChannel,
				RemoteMediaDeleteDelegate remoteMediaDelete,
				RemoteMediaConnectDelegate remoteMediaConnect,
				RemoteMediaDisconnectDelegate remoteMediaDisconnect)
		{
			// Both buffers exist only for the duration of the native call and are freed right
			// after it returns, so native code must copy user and password if it keeps them.
			IntPtr userptr = pelvovo.Common.NativeConversion.AllocUTF8Buffer(user);
			IntPtr passptr = pelvovo.Common.NativeConversion.AllocUTF8Buffer(pass);
			// The delegates are handed to native code here and this class stores none of them, so
			// callers must keep them referenced while the connection can still call back.
			int result = Connect(uri, userptr, passptr, proxy, close, auth, remoteMediaChannel, remoteMediaDelete, remoteMediaConnect, remoteMediaDisconnect);
			pelvovo.Common.NativeConversion.FreeUTF8Buffer(userptr);
			pelvovo.Common.NativeConversion.FreeUTF8Buffer(passptr);
			return result;
		}

		[DllImport("VideoWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Close(int id);

		[DllImport("VideoWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void CloseAll();

		/// <summary>
		/// Pass the StringBuilder's capacity as len. The bool return has no I1 attribute, so it is
		/// marshalled as a four-byte BOOL.
		/// </summary>
		[DllImport("VideoWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool GetLocalAddress(int id, StringBuilder buffer, int len);
	}
}
