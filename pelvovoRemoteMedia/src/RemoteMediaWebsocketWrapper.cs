/*
 * Adapts the callbacks of RemoteMediaWebsocketDll to a single host-supplied callback shape.
 * Connect stores the caller's thread id, object name and six GenericDelegate handlers. It then
 * wraps this class's private methods in the DLL's typed delegates, passes those to
 * RemoteMediaWebsocketDll.Connect and keeps the returned websocket id. When the DLL invokes a
 * typed callback, the matching private method repacks the arguments, calls the stored handler with
 * threadId, objectName and the typed delegate's type name, copies outputs back to ref or out
 * parameters and reduces the handler's return value to a bool. Close and GetLocalAddress reuse the
 * stored websocket id, so they assume Connect ran first.
 */
namespace pelvovo.RemoteMedia
{
    /*********************************************************************************************************************/
    public class WrapperObject
    {
        /// <summary>
        /// Mutable reference box: a value passed inside params object[] cannot reach the caller's
        /// variables, but a host can assign Obj and the wrapper reads it back after the call.
        /// </summary>
        private object obj;

        public WrapperObject(object obj)
        {
            this.obj = obj;
        }

        public object Obj
        {
            get { return this.obj; }
            set { this.obj = value; }
        }
    }

    /*********************************************************************************************************************/
    public class RemoteMediaWebsocketWrapper
    {
        /// <summary>
        /// Single handler shape for every callback; delegateName carries the name of the DLL
        /// delegate type, such as the name of CloseDelegate, so one host method can dispatch on it,
        /// and args carries callback-specific values.
        /// </summary>
        public delegate object GenericDelegate(string threadId, string objectName, string delegateName, params object[] args);

        /*                                                                                                               */

        GenericDelegate genericClose;
        /// <summary>
        /// Host handlers set by Connect; each private Generic method calls exactly one of them, so
        /// calling back before Connect dereferences a null field.
        /// </summary>
        GenericDelegate genericAuth;
        GenericDelegate genericRemoteMediaChannel;
        GenericDelegate genericRemoteMediaDelete;
        GenericDelegate genericRemoteMediaConnect;
        GenericDelegate genericRemoteMediaDisconnect;

        /// <summary>
        /// Typed delegates handed to the DLL; holding them in fields keeps them referenced for the
        /// wrapper's lifetime, since a delegate passed only as a call argument could otherwise be
        /// garbage-collected while the DLL still holds it.
        /// </summary>
        RemoteMediaWebsocketDll.CloseDelegate close;
        RemoteMediaWebsocketDll.AuthDelegate auth;
        RemoteMediaWebsocketDll.RemoteMediaChannelDelegate remoteMediaChannel;
        RemoteMediaWebsocketDll.RemoteMediaDeleteDelegate remoteMediaDelete;
        RemoteMediaWebsocketDll.RemoteMediaConnectDelegate remoteMediaConnect;
        RemoteMediaWebsocketDll.RemoteMediaDisconnectDelegate remoteMediaDisconnect;

        private string threadId;
        private string objectName;
        /// <summary>
        /// Stays -1 until Connect; after a failed Connect it holds the DLL's negative return value,
        /// so every negative value means no connection.
        /// </summary>
        int websocketId = -1;

        /*                                                                                                               */

        public int Connect(
            string threadId,
            string objectName,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string uri,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string user,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pass,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string proxy,
            GenericDelegate close,
            GenericDelegate auth,
            GenericDelegate remoteMediaChannel,
            GenericDelegate remoteMediaDelete,
            GenericDelegate remoteMediaConnect,
            GenericDelegate remoteMediaDisconnect)
        {
            this.threadId = threadId;
            this.objectName = objectName;

            this.genericClose = close;
            this.genericAuth = auth;
            this.genericRemoteMediaChannel = remoteMediaChannel;
            this.genericRemoteMediaDelete = remoteMediaDelete;
            this.genericRemoteMediaConnect = remoteMediaConnect;
            this.genericRemoteMediaDisconnect = remoteMediaDisconnect;

            // Each typed delegate targets this instance's private method, which forwards to the
            // matching host handler stored above.
            this.close = new RemoteMediaWebsocketDll.CloseDelegate(GenericClose);
            this.auth = new RemoteMediaWebsocketDll.AuthDelegate(GenericAuth);
            this.remoteMediaChannel = new RemoteMediaWebsocketDll.RemoteMediaChannelDelegate(GenericRemoteMediaChannel);
            this.remoteMediaDelete = new RemoteMediaWebsocketDll.RemoteMediaDeleteDelegate(GenericRemoteMediaDelete);
            this.remoteMediaConnect = new RemoteMediaWebsocketDll.RemoteMediaConnectDelegate(GenericRemoteMediaConnect);
            this.remoteMediaDisconnect = new RemoteMediaWebsocketDll.RemoteMediaDisconnectDelegate(GenericRemoteMediaDisconnect);

            // The id is stored even when negative. Example: a return of 3 is kept and Connect
            // reports 0; a return of -2 is both stored and returned.
            websocketId = RemoteMediaWebsocketDll.Connect(uri, user, pass, proxy,
                this.close, this.auth, this.remoteMediaChannel, this.remoteMediaDelete, this.remoteMediaConnect, this.remoteMediaDisconnect, null);

            // Callers get 0 on success rather than the id, which stays private to this wrapper.
            if (websocketId < 0)
                return websocketId;
            return 0;
        }

        //*****************************************

        public void Close()
        {
            // Without a successful Connect there is no connection of this wrapper to close.
            if (websocketId >= 0)
                RemoteMediaWebsocketDll.Close(websocketId);
        }

        //*****************************************

        public static void CloseAll()
        {
            // Static and independent of any websocketId, so it also acts on connections that this
            // instance did not open.
            RemoteMediaWebsocketDll.CloseAll();
        }

        //*****************************************

        public bool GetLocalAddress(System.Text.StringBuilder buffer, int len)
        {
            // Before Connect this passes -1, and after a failed Connect the stored negative code;
            // the bool and the buffer contents come straight from the DLL.
            return RemoteMediaWebsocketDll.GetLocalAddress(websocketId, buffer, len);
        }

        /*                                                                                                               */

        void GenericClose()
        {
            // No args are sent and the handler's return value is discarded.
            this.genericClose(threadId, objectName,
                                typeof(RemoteMediaWebsocketDll.CloseDelegate).Name);
        }

        //*****************************************

        bool GenericAuth(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string realm,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string nonce,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string path,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] ref string username,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] ref string cnonce,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] ref string digest)
        {
            object result;
            // The host puts username, cnonce and digest into args[3..5]; they are copied back to
            // the ref parameters.
            object[] args = new object[] { realm, nonce, path, username, cnonce, digest };
            result = this.genericAuth(threadId, objectName,
                                        typeof(RemoteMediaWebsocketDll.AuthDelegate).Name,
                                        args);
            // If the host leaves an entry unchanged, the incoming value is written back as it was.
            username = (string)args[3];
            cnonce = (string)args[4];
            digest = (string)args[5];

            // Only a boxed bool counts; null, or any other type such as an int 1, yields false.
            return result != null && result.GetType() == typeof(bool) ? (bool)result : false;
        }

        //*****************************************

        bool GenericRemoteMediaChannel(string displayname, string stunServer, string turnServer, string turnUsername, string turnPassword, out int codec, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object result)
        {
            //*************************************

            WrapperObject resultWrapperObject = new WrapperObject(result);
            // Starts as a boxed int 0, so a host that never assigns Obj produces codec 0.
            WrapperObject codecWrapperObject = new WrapperObject(0);

            //*************************************

            object wrapperResult;

            // The argument order is fixed: the codec wrapper first, then the result
            // wrapper. The channel strings displayname, stunServer, turnServer, turnUsername and
            // turnPassword are not passed to the host.
            wrapperResult = this.genericRemoteMediaChannel(threadId, objectName,
                typeof(RemoteMediaWebsocketDll.RemoteMediaChannelDelegate).Name,
                codecWrapperObject, resultWrapperObject);

            // The host must leave the codec, an int, in this wrapper; any other value makes this cast
            // throw inside the native callback.
            codec = (int)codecWrapperObject.Obj;
            // The host may replace the result object; otherwise the original is passed back.
            result = resultWrapperObject.Obj;

            //*************************************

            return wrapperResult != null && wrapperResult.GetType() == typeof(bool) ? (bool)wrapperResult : false;
        }

        //*****************************************

        bool GenericRemoteMediaDelete(int codec)
        {
            object result;
            // The codec is sent as the only element of args.
            result = this.genericRemoteMediaDelete(threadId, objectName,
                                        typeof(RemoteMediaWebsocketDll.RemoteMediaDeleteDelegate).Name, codec
                                        );

            return result != null && result.GetType() == typeof(bool) ? (bool)result : false;
        }

        //*****************************************

        bool GenericRemoteMediaConnect(int codec, ref object root, bool iceControlling)
        {
            // These defaults reach the host unchanged when root is null, not an object[] or too
            // short, so the host must accept a null operatorLog and an empty logMessage.
            string operatorLog = null;
            string logMessage = "";

            // Expected layout: root[0] is an array whose first element is the local ICC array, and
            // root[1] is the remote ICE info array.
            if (root != null && root is object[])
            {
                object[] rootArray = ((object[])root);

                // A null element casts to null and is skipped below, but a non-array element makes
                // the cast throw here, outside any try.
                object[] iccArray = rootArray.Length >= 1 ? (object[])rootArray[0] : null;
                object[] remoteIceInfo = rootArray.Length >= 2 ? (object[])rootArray[1] : null;

                if (iccArray != null && iccArray.Length >= 1)
                {
                    // result -> ICC
                    object[] icc = (object[])iccArray[0];

                    // Only these indexes of icc are read, so icc needs at least 11 entries, with
                    // the shown types at those positions; these casts are not guarded.
                    string sdpMedia = (string)icc[0];
                    string sdpOffer = (string)icc[5];
                    uint port_sdp = (uint)icc[7];
                    uint port = (uint)icc[9];
                    uint direct = (uint)icc[10];

                    // Example: codec 1, sdpMedia "audio", direct 0, sdpOffer "x", port_sdp 5000
                    // and port 7 give "1:audio(0) x:5000 flags=7".
                    operatorLog = string.Format("{0}:{1}({2}) {3}:{4} flags={5}",
                        codec, sdpMedia, direct, sdpOffer, port_sdp, port);
                }

                // Needs fingerprint, ufrag, pwd and the candidate array at indexes 0 to 3.
                if (remoteIceInfo != null && remoteIceInfo.Length >= 4)
                {
                    string fingerprint = (string)remoteIceInfo[0];
                    string username = (string)remoteIceInfo[1];
                    string password = (string)remoteIceInfo[2];
                    object[] candidates = (object[])remoteIceInfo[3];

                    logMessage = string.Format("fp={0} ufrag={1} pwd={2} candidates=", fingerprint, username, password);

                    // A null candidate array leaves the log ending in "candidates=".
                    for (int i = 0; candidates != null && i < candidates.Length; i++)
                    {
                        object[] candidate = (object[])candidates[i];

                        // Candidates with fewer than 10 entries are skipped silently.
                        if (candidate.Length >= 10)
                        {
                            // A bad cast throws before anything is appended, so a malformed
                            // candidate contributes no text and the loop continues.
                            try
                            {
                                string address = (string)candidate[0];
                                string relatedAddress = (string)candidate[1];
                                uint port = (uint)candidate[2];
                                uint tcpTypeFlags = (uint)candidate[3];
                                uint relatedPort = (uint)candidate[4];
                                uint relatedFamily = (uint)candidate[5];
                                uint foundation = (uint)candidate[6];
                                uint componentId = (uint)candidate[7];
                                uint type = (uint)candidate[8];
                                string transport = (string)candidate[9];

                                // The longer form is used when any related field is set: a
                                // non-blank address, or a port or family above zero.
                                if (!string.IsNullOrWhiteSpace(relatedAddress) || relatedPort > 0 || relatedFamily > 0)
                                {
                                    logMessage += string.Format("(type={0} addr={1}:{2}:{3} related={4}:{5}:{6})",
                                        type, address, port, tcpTypeFlags, relatedAddress, relatedPort, relatedFamily);
                                }
                                else
                                {
                                    logMessage += string.Format("(type={0} addr={1}:{2}:{3})",
                                        type, address, port, tcpTypeFlags);
                                }
                            }
                            catch (System.Exception e)
                            {
                                System.Console.WriteLine(e);
                            }
                        }
                    }
                }
            }

            object result;
            // The host receives only the two built strings and iceControlling, not the codec or
            // root.
            result = this.genericRemoteMediaConnect(threadId, objectName,
                                        typeof(RemoteMediaWebsocketDll.RemoteMediaConnectDelegate).Name,
                                        operatorLog, logMessage, iceControlling);

            return result != null && result.GetType() == typeof(bool) ? (bool)result : false;
        }

        //*****************************************

        bool GenericRemoteMediaDisconnect(int codec, bool reconnect, bool iceReuse)
        {
            // The codec goes to the host only as its decimal string, such as "3".
            string operatorLog = string.Format("{0}", codec);

            object result;
            result = this.genericRemoteMediaDisconnect(threadId, objectName,
                                        typeof(RemoteMediaWebsocketDll.RemoteMediaDisconnectDelegate).Name,
                                        operatorLog, iceReuse);

            return result != null && result.GetType() == typeof(bool) ? (bool)result : false;
        }
    }

    /*********************************************************************************************************************/
}
