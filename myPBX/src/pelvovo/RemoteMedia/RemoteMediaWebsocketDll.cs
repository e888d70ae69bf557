/*
 * Declares the Cdecl API of RemoteMediaWebsocket.dll and the callbacks through which the library
 * asks the managed side to answer a digest challenge. Other callbacks create, connect, disconnect
 * and delete media channels, each named by the codec id the channel callback returns. The public
 * Connect wraps the private import so credentials cross as UTF-8, while uri and proxy go as narrow
 * strings. Callers must keep the delegates referenced while the connection is open, because the
 * marshaller keeps them alive only during the Connect call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pelvovo.RemoteMedia
{
    /// <summary>
    /// Wraps RemoteMediaWebsocket.dll, the signalling websocket to a device's remote media service.
    /// Connect returns the instance id that Close and GetLocalAddress take, or a negated
    /// WebsocketResult.
    /// </summary>
    public class RemoteMediaWebsocketDll
    {
        public delegate void CloseDelegate();
        public delegate void TraceDelegate([MarshalAs(UnmanagedType.LPStr)] string message);
        /// <summary>
        /// The callback fills username, cnonce and digest through its ref string parameters to
        /// answer the challenge for realm, nonce and path.
        /// </summary>
        public delegate bool AuthDelegate(
                [MarshalAs(UnmanagedType.LPStr)] string realm,
                [MarshalAs(UnmanagedType.LPStr)] string nonce,
                [MarshalAs(UnmanagedType.LPStr)] string path,
                [MarshalAs(UnmanagedType.LPStr)] ref string username,
                [MarshalAs(UnmanagedType.LPStr)] ref string cnonce,
                [MarshalAs(UnmanagedType.LPStr)] ref string digest);
        /// <summary>
        /// codec receives the id that the delete, connect and disconnect callbacks are later called
        /// with. result is exchanged as a VARIANT.
        /// </summary>
        public delegate bool RemoteMediaChannelDelegate(string displayname, string stun_server, string turn_server, string turn_username, string turn_password,
                out int codec, [MarshalAs(UnmanagedType.Struct)] ref object result);
        public delegate bool RemoteMediaDeleteDelegate(int codec);
        /// <summary>
        /// channels arrives as a VARIANT and the flag as a single byte.
        /// </summary>
        public delegate bool RemoteMediaConnectDelegate(
                int codec,
                [MarshalAs(UnmanagedType.Struct)] ref object channels,
                [MarshalAs(UnmanagedType.U1)] bool iceControlling);
        public delegate bool RemoteMediaDisconnectDelegate(
                int codec,
                [MarshalAs(UnmanagedType.U1)] bool reconnect,
                [MarshalAs(UnmanagedType.U1)] bool iceReuse);

        /// <summary>
        /// user and pass are raw pointers so they can carry UTF-8, which LPStr marshalling in the
        /// system code page would not give.
        /// </summary>
        [DllImport("RemoteMediaWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Connect(
                [MarshalAs(UnmanagedType.LPStr)] string uri,
                IntPtr user,
                IntPtr pass,
                [MarshalAs(UnmanagedType.LPStr)] string proxy,
                CloseDelegate close,
                AuthDelegate auth,
                RemoteMediaChannelDelegate remoteMediaChannel,
                RemoteMediaDeleteDelegate remoteMediaDelete,
                RemoteMediaConnectDelegate remoteMediaConnect,
                RemoteMediaDisconnectDelegate remoteMediaDisconnect,
                TraceDelegate trace);

        /// <summary>
        /// User and password go as UTF-8 buffers that are freed when the call returns.
        /// </summary>
        public static int Connect(string uri, string user, string pass, string proxy,
                CloseDelegate close, AuthDelegate auth,
                RemoteMediaChannelDelegate remoteMediaChannel, RemoteMediaDeleteDelegate remoteMediaDelete,
                RemoteMediaConnectDelegate remoteMediaConnect, RemoteMediaDisconnectDelegate remoteMediaDisconnect,
                TraceDelegate trace)
        {
            IntPtr userPtr = pelvovo.Common.NativeConversion.AllocUTF8Buffer(user);
            IntPtr passPtr = pelvovo.Common.NativeConversion.AllocUTF8Buffer(pass);
            int result = Connect(uri, userPtr, passPtr, proxy, close, auth, remoteMediaChannel, remoteMediaDelete, remoteMediaConnect, remoteMediaDisconnect, trace);
            // Both buffers are freed once the call returns, whatever its result, so the library
            // has them only for the duration of Connect.
            pelvovo.Common.NativeConversion.FreeUTF8Buffer(userPtr);
            pelvovo.Common.NativeConversion.FreeUTF8Buffer(passPtr);
            return result;
        }

        [DllImport("RemoteMediaWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Close(int id);

        [DllImport("RemoteMediaWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseAll();

        /// <summary>
        /// len is the buffer's capacity, the limit the library is given for its write.
        /// </summary>
        [DllImport("RemoteMediaWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetLocalAddress(int id, StringBuilder buffer, int len);
    }
}
