/*
 * Declares a device connection: connect by URL with credentials and proxy, answer digest
 * challenges, list devices.
 */
using System;

namespace pelvovo.RemoteMedia
{
    interface IDeviceConnection
    {
        Boolean Connect(string url, string user, string pass, string proxy);
        bool Auth(string hw, string reg, string realm, string nonce, string path, ref string username, ref string cnonce, ref string digest);
        void Close();


        Device[] Devices { get; }
        string LocalAddress { get; }
    }
}
