/*
 * Bridges a native video websocket library to managed code through one caller-supplied handler
 * type. Connect stores the caller's GenericDelegate handlers along with threadId and objectName.
 * It wraps private methods in the library's typed callback delegates and passes them to
 * VideoWebsocketDll.Connect, keeping the returned connection id. Each native callback enters one
 * of those private methods, which forwards to the matching handler with threadId, objectName and
 * the callback's delegate type name, then turns the handler's object result into the bool the
 * library expects. Close and GetLocalAddress reuse the id stored by the most recent Connect.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace pelvovo.RemoteVideo
{
    /// <summary>
    /// Mutable box passed to a handler so it can replace a ref object; the caller reads Obj back
    /// after the handler returns.
    /// </summary>
    public class WrapperObject
    {
        private object obj;

        public WrapperObject(object obj)
        {
            this.obj = obj;
        }
        public object Obj
        {
            get
            {
                return obj;
            }
            set
            {
                this.obj = value;
            }
        }

    }

    public class VideoWebsocketWrapper
    {

        /// <summary>
        /// Every callback reaches the handler with threadId, objectName and the typed delegate's
        /// Name, so one handler can route all callbacks. Any callback-specific values follow in
        /// args.
        /// </summary>
        public delegate object GenericDelegate(string threadId, string objectName, string delegateName, params object[] args);

        private GenericDelegate genericClose;
        private GenericDelegate genericAuth;
        private GenericDelegate genericRemoteMediaChannel;
        private GenericDelegate genericRemoteMediaDelete;
        private GenericDelegate genericRemoteMediaConnect;
        private GenericDelegate genericRemoteMediaDisconnect;

        /// <summary>
        /// Holding the typed delegates in fields keeps them reachable, so the garbage collector
        /// does not collect them while native code can still call them.
        /// </summary>
        private VideoWebsocketDll.CloseDelegate close;
        private VideoWebsocketDll.AuthDelegate auth;
        private VideoWebsocketDll.RemoteMediaChannelDelegate remoteMediaChannel;
        private VideoWebsocketDll.RemoteMediaDeleteDelegate remoteMediaDelete;
        private VideoWebsocketDll.RemoteMediaConnectDelegate remoteMediaConnect;
        private VideoWebsocketDll.RemoteMediaDisconnectDelegate remoteMediaDisconnect;

        private string threadId;
        private string objectName;

        /// <summary>
        /// Stays -1 until Connect runs. Afterwards it holds whatever the library returned,
        /// including a negative failure code.
        /// </summary>
        private int videoWebsocketId = -1;

        public int Connect(string threadId, string objectName, [MarshalAs(UnmanagedType.LPStr)]string uri, [MarshalAs(UnmanagedType.LPStr)]string user, [MarshalAs(UnmanagedType.LPStr)]string pass, [MarshalAs(UnmanagedType.LPStr)]string proxy, GenericDelegate close, GenericDelegate auth, GenericDelegate remoteMediaChannel, GenericDelegate remoteMediaDelete, GenericDelegate remoteMediaConnect, GenericDelegate remoteMediaDisconnect)
        {
            this.threadId = threadId;
            this.objectName = objectName;

            genericClose = close;
            genericAuth = auth;
            genericRemoteMediaChannel = remoteMediaChannel;
            genericRemoteMediaDelete = remoteMediaDelete;
            genericRemoteMediaConnect = remoteMediaConnect;
            genericRemoteMediaDisconnect = remoteMediaDisconnect;

            // Each typed delegate targets a private Generic method below. Those methods read the
            // handler fields set just above, so the handlers must be assigned first.
            this.close = new VideoWebsocketDll.CloseDelegate(GenericClose);
            this.auth = new VideoWebsocketDll.AuthDelegate(GenericAuth);
            this.remoteMediaChannel = new VideoWebsocketDll.RemoteMediaChannelDelegate(GenericRemoteMediaChannel);
            this.remoteMediaDelete = new VideoWebsocketDll.RemoteMediaDeleteDelegate(GenericRemoteMediaDelete);
            this.remoteMediaConnect = new VideoWebsocketDll.RemoteMediaConnectDelegate(GenericRemoteMediaConnect);
            this.remoteMediaDisconnect = new VideoWebsocketDll.RemoteMediaDisconnectDelegate(GenericRemoteMediaDisconnect);

            videoWebsocketId = VideoWebsocketDll.Connect(uri, user, pass, proxy, this.close, this.auth, this.remoteMediaChannel, this.remoteMediaDelete, this.remoteMediaConnect, this.remoteMediaDisconnect);
            // A non-negative id is success and is reported as 0. For example, a native result of 3
            // returns 0 and stores 3, while a result of -2 returns -2 and also stores it.
            if (videoWebsocketId >= 0)
                return 0;
            else
                return videoWebsocketId;
        }

        /// <summary>
        /// Uses the id from the last Connect; without a successful Connect nothing is closed.
        /// </summary>
        public void Close()
        {
            if (videoWebsocketId >= 0)
                VideoWebsocketDll.Close(videoWebsocketId);
        }

        /// <summary>
        /// Static and tied to no instance's id. It forwards directly to the library's CloseAll.
        /// </summary>
        public static void CloseAll()
        {
            VideoWebsocketDll.CloseAll();
        }

        /// <summary>
        /// Passes the stored connection id, the caller's buffer and its length straight to the
        /// library, and returns the library's result.
        /// </summary>
        public bool GetLocalAddress(StringBuilder buffer, int len)
        {
            return VideoWebsocketDll.GetLocalAddress(videoWebsocketId, buffer, len);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Generic Methods
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        private void GenericClose()
        {
            // The handler's return value is ignored because the close callback returns void.
            genericClose.Invoke(threadId, objectName, typeof(VideoWebsocketDll.CloseDelegate).Name);
        }

        private bool GenericAuth([MarshalAs(UnmanagedType.LPStr)]string realm, [MarshalAs(UnmanagedType.LPStr)]string nonce, [MarshalAs(UnmanagedType.LPStr)]string path, [MarshalAs(UnmanagedType.LPStr)]ref string username, [MarshalAs(UnmanagedType.LPStr)]ref string cnonce, [MarshalAs(UnmanagedType.LPStr)]ref string digest)
        {
            // The handler puts username, cnonce and digest into args[3..5]; they are copied back to
            // the ref parameters for the native side.
            object[] args = new object[] { realm, nonce, path, username, cnonce, digest };
            object result = genericAuth.Invoke(threadId, objectName, typeof(VideoWebsocketDll.AuthDelegate).Name, args);
            username = (string)args[3];
            cnonce = (string)args[4];
            digest = (string)args[5];
            // Only a boxed bool true counts as success. Null, false or a value of any other type
            // all yield false.
            return result != null && result.GetType() == typeof(bool) && (bool)result;
        }

        private bool GenericRemoteMediaChannel([MarshalAs(UnmanagedType.LPStr)]string role, int id, [MarshalAs(UnmanagedType.U1)] out bool defaultActive, [MarshalAs(UnmanagedType.Struct)] ref object result)
        {
            // The handler receives the incoming ref value inside the wrapper. Whatever it leaves
            // in Obj becomes the ref value returned to native code.
            WrapperObject wrapperObj = new WrapperObject(result);
            // The out parameter must be assigned before use. The handler only gets a boxed copy of
            // this true value in the argument array.
            defaultActive = true;
            object handlerResult = genericRemoteMediaChannel.Invoke(threadId, objectName, typeof(VideoWebsocketDll.RemoteMediaChannelDelegate).Name, new object[] { role, id, defaultActive, wrapperObj });
            result = wrapperObj.Obj;
            return handlerResult != null && handlerResult.GetType() == typeof(bool) && (bool)handlerResult;
        }

        private bool GenericRemoteMediaDelete()
        {
            object result = genericRemoteMediaDelete.Invoke(threadId, objectName, typeof(VideoWebsocketDll.RemoteMediaDeleteDelegate).Name);
            return result != null && result.GetType() == typeof(bool)  && (bool)result;
        }

        private bool GenericRemoteMediaConnect(int codec, [MarshalAs(UnmanagedType.Struct)]ref object channels)
        {
            // Unlike the channel callback, channels is passed without a wrapper. The ref value
            // that goes back to native code is therefore the one received.
            object result = genericRemoteMediaConnect.Invoke(threadId, objectName, typeof(VideoWebsocketDll.RemoteMediaConnectDelegate).Name, codec, channels);
            return result != null && result.GetType() == typeof(bool) && (bool)result;
        }

        private bool GenericRemoteMediaDisconnect(int codec)
        {
            // Only the codec number is forwarded. The result follows the same boxed-bool rule as
            // the other callbacks.
            object result = genericRemoteMediaDisconnect.Invoke(threadId, objectName, typeof(VideoWebsocketDll.RemoteMediaDisconnectDelegate).Name, codec);
            return result != null && result.GetType() == typeof(bool) && (bool)result;
        }

    }

}
