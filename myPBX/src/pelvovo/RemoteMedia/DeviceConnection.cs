/*
 * Keeps one DevicesWebsocketDll instance id for the life of a connection. Connect stores the id
 * the library returns, and Auth, Devices and LocalAddress pass it back to the library. Close hands
 * it to the library's Close and resets it. The value -1 stands for no connection: the constructor
 * sets it and Close restores it, so a second Close does nothing.
 */
using System;
using System.Text;
using pelvovo.Common;

namespace pelvovo.RemoteMedia
{
    /// <summary>
    /// The connection to the PBX's devices websocket: signs in, lists the devices with their
    /// services and answers a device's digest challenge for the media connection.
    /// </summary>
    class DeviceConnection : IDeviceConnection
    {
        ITrace Trace { get; set; }
        int WebsocketInstanceId { get; set; }
        /// <summary>
        /// Held in properties so the native library's callbacks stay reachable while it is connected.
        /// </summary>
        DevicesWebsocketDll.CloseDelegate CloseDelegate { get; set; }
        DevicesWebsocketDll.TraceDelegate TraceDelegate { get; set; }

        public DeviceConnection(ITrace trace)
        {
            Trace = trace;
            WebsocketInstanceId = -1;
            // Both delegates are created once here, so every Connect hands the library the same
            // instances that the properties keep referenced.
            CloseDelegate = new DevicesWebsocketDll.CloseDelegate(DevicesWebsocketClosed);
            TraceDelegate = new DevicesWebsocketDll.TraceDelegate(DevicesWebsocketTrace);
        }

        public bool Connect(string url, string user, string pass, string proxy)
        {
            Trace.Trace("DeviceConnection: Connect to url={0}", url);
            int instanceId = DevicesWebsocketDll.Connect(url, user, pass, proxy, CloseDelegate, TraceDelegate);
            // The library signals failure with a negative value that is the negated
            // WebsocketResult. For example, -3 is traced as WebsocketResult 3, and the stored id
            // stays unchanged.
            if (instanceId < 0)
            {
                Trace.Trace("DeviceConnection: Connection failed (websocket error {0})", (WebsocketResult)(-instanceId));
                return false;
            }
            WebsocketInstanceId = instanceId;
            Trace.Trace("DeviceConnection: Connected on DevicesWebsocket Id={0}", WebsocketInstanceId);
            return true;
        }

        public bool Auth(string hw, string reg, string realm, string nonce, string path, ref string username, ref string cnonce, ref string digest)
        {
            // The library computes the digest answer and writes username, cnonce and digest back
            // through the ref parameters.
            return DevicesWebsocketDll.DeviceAuth(WebsocketInstanceId, hw, reg, realm, nonce, path, ref username, ref cnonce, ref digest);
        }

        public void Close()
        {
            if (WebsocketInstanceId != -1)
            {
                Trace.Trace("DeviceConnection: Close Id={0}", WebsocketInstanceId);
                DevicesWebsocketDll.Close(WebsocketInstanceId);
                WebsocketInstanceId = -1;
            }
        }

        public Device[] Devices
        {
            get
            {
                // The list may be null. Each device that is returned is traced through its string
                // form before being handed on.
                Device[] devices = DevicesWebsocketDll.DeviceInfo(WebsocketInstanceId);
                if (devices != null)
                {
                    foreach (Device device in devices)
                    {
                        Trace.Trace("DeviceConnection: " + device);
                    }
                }
                return devices;
            }
        }

        /// <summary>
        /// The local address of the connection to the PBX, null when there is none.
        /// </summary>
        public string LocalAddress
        {
            get
            {
                StringBuilder address = new StringBuilder(128);
                // The buffer's 128-character capacity is passed as the limit the library may
                // write. A false return gives null.
                return DevicesWebsocketDll.GetLocalAddress(WebsocketInstanceId, address, address.Capacity) ? address.ToString() : null;
            }
        }

        private void DevicesWebsocketClosed()
        {
            Trace.Trace("DeviceConnection: DevicesWebsocketClosed");
        }

        private void DevicesWebsocketTrace(string message)
        {
            Trace.Trace("DevicesWebsocket: " + message);
        }
    }
}
