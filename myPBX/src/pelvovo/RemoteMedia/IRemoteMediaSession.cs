/*
 * Declares a remote media session configured with URL, proxy, credentials and device id, then
 * closed.
 */
using CefSharp;
using CefSharp.WinForms;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using myPBXwrap;

namespace pelvovo.RemoteMedia
{
    interface IRemoteMediaSession
    {
        void SetConfiguration(string url, string proxy, string user, string password, string deviceId);
        void Close();
    }
}
