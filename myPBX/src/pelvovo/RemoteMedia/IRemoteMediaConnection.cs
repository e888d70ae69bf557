/*
 * Declares a connection to a device service with optional TLS, the callback interface for close
 * notice and digest authentication, and websocket connection results.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Web;

namespace pelvovo.RemoteMedia
{
    interface IRemoteMediaConnection
    {
        Boolean Connect(Device device, Service service, bool tls, string user, string pass, string proxy);
        void Close();
    }
    interface IRemoteMediaConnectionUser
    {
        void Closed();
        bool Auth(string hw, string reg, string realm, string nonce, string path, ref string username, ref string cnonce, ref string digest);
    }

    /// <summary>
    /// Ok is first, so it is the default value 0; the others name failures such as socket, proxy,
    /// TLS, authentication, redirect and handshake.
    /// </summary>
    public enum WebsocketResult
    {
        Ok, WrongState, InvalidUri, SocketError, ProxyConnectionFailed, InvalidProxyResponse, ConnectionFailed,
        InvalidResponse, TlsFailed, AuthenticationFailed, AuthenticationNotSupported, RedirectFailed, HandshakeFailed,
        CouldNotDetermineLocalAddress
    }
}
