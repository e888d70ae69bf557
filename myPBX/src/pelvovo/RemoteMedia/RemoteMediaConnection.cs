/*
 * Connects this program to a remote media service over a websocket library and routes the
 * library's callbacks to a user object and a codec. Connect builds the websocket URL from the
 * device and service, opens the connection with delegates bound to this instance, and stores the
 * returned instance id. Authentication and closing callbacks go to User. Channel, delete, connect
 * and disconnect callbacks go to Codec under Lock. Close sets Closing, and from then on every
 * callback refuses work and returns false. Connected, Closing, ConnectedDevice and
 * WebsocketInstanceId are the shared state that Connect, Close and the callbacks read and change.
 */
using System;
using System.Linq;
using pelvovo.Common;

namespace pelvovo.RemoteMedia
{
    /*
    Websocket implementation
    */
    
    class RemoteMediaConnection : IRemoteMediaConnection
    {
        string Name { get; set; }
        IRemoteMediaConnectionUser User { get; set; }
        IRemoteMediaCodec Codec { get; set; }

        ITrace Trace { get; set; }

        // websocket stuff
        int WebsocketInstanceId { get; set; }
        bool Connected { get; set; }
        Device ConnectedDevice { get; set; }
        bool Closing { get; set; }
        /// <summary>
        /// Taken by Connect and by each codec callback, so a codec callback never runs while
        /// Connect is changing the connection state, and codec callbacks never run in parallel with
        /// each other.
        /// </summary>
        object Lock { get; set; }
        /// <summary>
        /// Each delegate is kept in a property, so the same instances passed to the library in
        /// Connect stay referenced as long as this object lives.
        /// </summary>
        RemoteMediaWebsocketDll.TraceDelegate TraceDelegate { get; set; }
        RemoteMediaWebsocketDll.AuthDelegate WebsocketAuthDelegate { get; set; }
        RemoteMediaWebsocketDll.CloseDelegate WebsocketCloseDelegate { get; set; }
        RemoteMediaWebsocketDll.RemoteMediaChannelDelegate RemoteMediaChannelDelegate { get; set; }
        RemoteMediaWebsocketDll.RemoteMediaDeleteDelegate RemoteMediaDeleteDelegate { get; set; }
        RemoteMediaWebsocketDll.RemoteMediaConnectDelegate RemoteMediaConnectDelegate { get; set; }
        RemoteMediaWebsocketDll.RemoteMediaDisconnectDelegate RemoteMediaDisconnectDelegate { get; set; }
        
        public RemoteMediaConnection(string name, IRemoteMediaConnectionUser user, IRemoteMediaCodec codec, ITrace trace)
        {
            this.Name = name;
            this.User = user;
            this.Codec = codec;
            this.Trace = trace;

            // websocket stuff
            this.WebsocketInstanceId = -1;
            this.Connected = false;
            this.Closing = false;
            this.ConnectedDevice = null;
            this.Lock = new object();
            this.TraceDelegate = new RemoteMediaWebsocketDll.TraceDelegate(RemoteMediaTrace);

            this.WebsocketCloseDelegate = new RemoteMediaWebsocketDll.CloseDelegate(WebsocketClosed);
            this.WebsocketAuthDelegate = new RemoteMediaWebsocketDll.AuthDelegate(WebsocketAuth);
            this.RemoteMediaChannelDelegate = new RemoteMediaWebsocketDll.RemoteMediaChannelDelegate(RemoteMediaChannel);
            this.RemoteMediaDeleteDelegate = new RemoteMediaWebsocketDll.RemoteMediaDeleteDelegate(RemoteMediaDelete);
            this.RemoteMediaConnectDelegate = new RemoteMediaWebsocketDll.RemoteMediaConnectDelegate(RemoteMediaConnect);
            this.RemoteMediaDisconnectDelegate = new RemoteMediaWebsocketDll.RemoteMediaDisconnectDelegate(RemoteMediaDisconnect);
        }

        #region IRemoteMediaConnection

        public bool Connect(Device device, Service service, bool tls, string user, string pass, string proxy)
        {
            lock (Lock)
            {
                // Set before the library call so that WebsocketAuth can read the device's hardware
                // and registration ids if authentication is requested. It is cleared again if the
                // connection fails.
                ConnectedDevice = device;

                // connect websocket
                uint defaultPort = tls ? (uint)443 : (uint)80;
                uint port = tls ? device.HttpsPort : device.HttpPort;
                string url = string.Format("{0}://{1}{2}/{3}/websocket",
                        tls ? "wss" : "ws", 
                        (!string.IsNullOrWhiteSpace(device.RegistrationAddress) && device.RegistrationAddress != "127.0.0.1") ? device.RegistrationAddress : device.Address,
                        (port == defaultPort) ? "" : ":" + port, service.ModuleName);
                Trace.Trace("RemoteMediaConnection({0}): Connect to url={1}", Name, url);
                int instanceId = RemoteMediaWebsocketDll.Connect(url, null, null, proxy, WebsocketCloseDelegate, WebsocketAuthDelegate, RemoteMediaChannelDelegate, 
                        RemoteMediaDeleteDelegate, RemoteMediaConnectDelegate, RemoteMediaDisconnectDelegate, TraceDelegate);
                // A negative id carries the error as a negated WebsocketResult, so a return of -3
                // is traced as result value 3.
                if (instanceId < 0)
                {
                    // some error
                    WebsocketResult result = (WebsocketResult)(-instanceId);
                    WebsocketInstanceId = -1;
                    Trace.Trace("RemoteMediaConnection({0}): Connection failed (websocket error {1})", Name, result);
                    Connected = false;
                    ConnectedDevice = null;
                    return false;
                }
                //  ok
                WebsocketInstanceId = instanceId;
                Trace.Trace("RemoteMediaConnection({0}): Connected on RemoteMediaWebsocket Id={1}", Name, WebsocketInstanceId);
                Connected = true;
                return true;
            }
        }


        // from IRemoteMediaConnection interface
        public void Close()
        {
            Trace.Trace("RemoteMediaConnection({0}): Close Closing={1} Connected={2} Id={3}", Name, Closing, Connected, WebsocketInstanceId);
            // Only the first call does any work; later calls only trace. Connect does not clear
            // Closing, so once closed, all callbacks keep refusing.
            if (!Closing)
            {
                Closing = true;
                if (Connected && WebsocketInstanceId != -1)
                {
                    Trace.Trace("RemoteMediaConnection({0}): Close - disconnect websocket connection", Name);
                    // Connected is cleared before the library close, so a WebsocketClosed raised
                    // by this local close does not report User.Closed.
                    Connected = false;
                    RemoteMediaWebsocketDll.Close(WebsocketInstanceId);
                    ConnectedDevice = null;
                }
            }
            Trace.Trace("RemoteMediaConnection({0}): Close complete", Name);
        }

        #endregion
        #region RemoteMediaWebsocket delegates

        /// <summary>
        /// Refuses while closing. Otherwise User builds the digest response from the connected
        /// device's ids and the server challenge, and fills username, cnonce and digest through the
        /// ref parameters. The success trace masks the digest.
        /// </summary>
        private bool WebsocketAuth(string realm, string nonce, string path, ref string username, ref string cnonce, ref string digest)
        {
            Trace.Trace("RemoteMediaConnection({0}): RemoteMediaWebsocketAuth enter", Name);

            if (Closing)
            {
                return false;
            }
            else if(User.Auth(ConnectedDevice.HardwareId, ConnectedDevice.RegistrationId, realm, nonce, path, ref username, ref cnonce, ref digest))
            {
                Trace.Trace("RemoteMediaConnection({0}): RemoteMediaWebsocketAuth ok realm={1} nonce={2} path={3} username={4} cnonce={5} digest={6}", 
                        Name, realm, nonce, path, username, cnonce, String.IsNullOrEmpty(digest) ? "" : "***");
                return true;
            }
            else
            {
                Trace.Trace("RemoteMediaConnection({0}): RemoteMediaWebsocketAuth failed realm={1} nonce={2} path={3}", Name, realm, nonce, path);
                return false;
            }
            
        }
 
        /// <summary>
        /// Prefixes the library's own trace messages so they can be told apart from this class's
        /// messages.
        /// </summary>
        private void RemoteMediaTrace(string message)
        {
            Trace.Trace("RemoteMediaWebsocket: " + message);
        }

        /// <summary>
        /// User.Closed is called only while Connected is still true. That happens when the
        /// websocket ends without Close, because Close clears Connected first.
        /// </summary>
        private void WebsocketClosed()
        {
            Trace.Trace("RemoteMediaConnection({0}): WebsocketClosed", Name);
            if (Connected)
            {
                User.Closed();
            }
        }

        /// <summary>
        /// Asks Codec to create a media channel with the given STUN/TURN settings. The codec id
        /// comes back in codec and codec-specific data comes back in result. The TURN password is
        /// masked in the trace.
        /// </summary>
        private bool RemoteMediaChannel(string displayname, string stun_server, string turn_server, string turn_username, string turn_password, out int codec, ref Object result)
        {
            // The out parameter must be assigned on every path, so a refused call returns codec 0.
            codec = 0;
            lock (Lock)
            {
                if (!Closing)
                {
                    Trace.Trace("RemoteMediaConnection({0}): RemoteMediaChannel displayname=\"{1}\" stunServer=\"{2}\" turnServer=\"{3}\" turnUsername=\"{4}\" turnPassword=\"{5}\"", Name, displayname, stun_server,
                        turn_server, turn_username, String.IsNullOrEmpty(turn_password) ? "" : "***");
                    bool ok = Codec.RemoteMediaChannel(displayname, stun_server, turn_server, turn_username, turn_password, out codec, ref result);
                    Trace.Trace("RemoteMediaConnection({0}): RemoteMediaChannel {1} {2}", Name, codec, ok ? "OK" : "FAILED");
                    return ok;
                }
            }
            // Reached only when Closing was set, either before or during the wait for the lock.
            Trace.Trace("RemoteMediaConnection({0}): RemoteMediaChannel failed (disconnecting)", Name);
            return false;
        }

        /// <summary>
        /// Forwards the removal of the channel with the given codec id to Codec, unless the
        /// connection is closing.
        /// </summary>
        private bool RemoteMediaDelete(int codec)
        {
            lock (Lock)
            {
                if (!Closing)
                {
                    Trace.Trace("RemoteMediaConnection({0}): RemoteMediaDelete", Name);
                    bool ok = Codec.RemoteMediaDelete(codec);
                    Trace.Trace("RemoteMediaConnection({0}): RemoteMediaDelete {1}", Name, ok ? "OK" : "FAILED");
                    return ok;
                }
            }
            Trace.Trace("RemoteMediaConnection({0}): RemoteMediaDelete failed (disconnecting)", Name);
            return false;
        }

        /// <summary>
        /// Forwards the start of media on a channel to Codec. channels is passed by ref so Codec
        /// can replace it, and iceControlling gives this side's ICE role.
        /// </summary>
        private bool RemoteMediaConnect(int codec, ref Object channels, bool iceControlling)
        {
            lock (Lock)
            {
                if (!Closing)
                {
                    Trace.Trace("RemoteMediaConnection({0}): RemoteMediaConnect {1} {2}", Name, codec, iceControlling ? "ice-controlling" : "ice-controlled");
                    bool ok = Codec.RemoteMediaConnect(codec, ref channels, iceControlling);
                    Trace.Trace("RemoteMediaConnection({0}): RemoteMediaConnect {1}", Name, ok ? "OK" : "FAILED");
                    return ok;
                }
            }
            Trace.Trace("RemoteMediaConnection({0}): RemoteMediaConnect failed (disconnecting)", Name);

            return false;
        }

        /// <summary>
        /// Forwards the stop of media on a channel to Codec, passing along whether to reconnect
        /// afterwards and whether ICE state may be reused.
        /// </summary>
        private bool RemoteMediaDisconnect(int codec, bool reconnect, bool iceReuse)
        {
            lock (Lock)
            {
                if (!Closing)
                {
                    Trace.Trace("RemoteMediaConnection({0}): RemoteMediaDisconnect {1} {2} {3}", Name, codec, reconnect ? "reconnect" : "", iceReuse ? "iceReuse" : "");
                    bool ok = Codec.RemoteMediaDisconnect(codec, reconnect, iceReuse);
                    Trace.Trace("RemoteMediaConnection({0}): RemoteMediaDisconnect {1}", Name, ok ? "OK" : "FAILED");
                    return ok;
                }
            }
            Trace.Trace("RemoteMediaConnection({0}): RemoteMediaDisconnect failed (disconnecting)", Name);
            return false;
        }

        #endregion
    }
}
