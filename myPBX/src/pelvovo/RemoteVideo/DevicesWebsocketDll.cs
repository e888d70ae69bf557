/*
 * Wraps the native DevicesWebsocket.dll library and converts its raw results into managed values.
 * Connect and DeviceAuth copy some string arguments into UTF-8 native buffers and free them as
 * soon as the native call returns. DeviceInfo turns a nested object array of device tuples into
 * Device objects, skipping entries with the wrong shape. DeviceAuth fills fixed-capacity
 * StringBuilders and copies them to its ref parameters only on full success.
 */
using pelvovo.Common;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace pelvovo.RemoteVideo {

    internal class DevicesWebsocketDll
    {
        public delegate void CloseDelegate();

        /// <summary>
        /// The user and password arrive as raw pointers, so the caller can pass UTF-8 bytes. The
        /// uri and proxy use default string marshaling.
        /// </summary>
        [DllImport("DevicesWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Connect([MarshalAs(UnmanagedType.LPStr)] String uri, IntPtr user,
                                                IntPtr pass, [MarshalAs(UnmanagedType.LPStr)] String proxy, CloseDelegate close);
        /// <summary>
        /// The native buffers are freed right after the call returns, so they stay valid only while
        /// the native Connect is running. The caller must keep a reference to the close delegate
        /// while native code may call it, because marshaling alone does not keep it alive.
        /// </summary>
        public static int Connect(String uri, String user, String pass, String proxy, CloseDelegate close)
        {
            IntPtr userPtr = pelvovo.Common.NativeConversion.AllocUTF8Buffer(user);
            IntPtr passPtr = pelvovo.Common.NativeConversion.AllocUTF8Buffer(pass);
            int result = Connect(uri, userPtr, passPtr, proxy, close);
            pelvovo.Common.NativeConversion.FreeUTF8Buffer(userPtr);
            pelvovo.Common.NativeConversion.FreeUTF8Buffer(passPtr);
            return result;
        }

        [DllImport("DevicesWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Close();

        /// <summary>
        /// The out object is marshaled as a VARIANT, which the managed wrapper expects to hold an
        /// array of per-device arrays.
        /// </summary>
        [DllImport("DevicesWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool DeviceInfo([MarshalAs(UnmanagedType.Struct)] out Object result);
        
        /// <summary>
        /// Returns null when the native call fails or yields no value. It returns an empty array
        /// when every entry is skipped.
        /// </summary>
        public static Device[] DeviceInfo()
        {
            ArrayList devices = new ArrayList();
            Object info;
            if (DeviceInfo(out info) && info != null)
            {
                Object[] objects = (Object[])info;

                for (int i = 0; i < objects.Length; i++)
                {
                    // Entries that are not arrays, or arrays whose length is not 10, are ignored
                    // without an error.
                    if (objects[i] is System.Array)
                    {
                        Object[] deviceFields = (Object[])objects[i];
                        if (deviceFields.Length == 10)
                        {
                            // services array
                            ArrayList services = new ArrayList();
                            // If field 9 is not an array, the device still gets an empty Services
                            // array rather than null.
                            if (deviceFields[9] is System.Array)
                            {
                                Object[] servicesFields = (Object[])deviceFields[9];
                                for (int j = 0; j < servicesFields.Length; j++)
                                {
                                    if (servicesFields[j] is System.Array)
                                    {
                                        Object[] serviceFields = (Object[])servicesFields[j];
                                        // Each service tuple must be exactly [type, href]. For
                                        // example, a three-element tuple is dropped. A non-string
                                        // value in either slot throws InvalidCastException.
                                        if (serviceFields.Length == 2)
                                        {
                                            String type = (String)serviceFields[0];
                                            String href = (String)serviceFields[1];

                                            Service service = new Service(type, href);
                                            services.Add(service);
                                        }
                                    }
                                }
                            }
                            // Fields 0–6 must be strings or null. Fields 7 and 8 must be boxed
                            // uint values, because unboxing an int or a long throws
                            // InvalidCastException.
                            Device device = new Device(
                                (String)deviceFields[0],
                                (String)deviceFields[1],
                                (String)deviceFields[2],
                                (String)deviceFields[3],
                                (String)deviceFields[4],
                                (String)deviceFields[5],
                                (String)deviceFields[6],
                                (uint)deviceFields[7],
                                (uint)deviceFields[8],
                                (Service[])services.ToArray(typeof(Service)));
                            devices.Add(device);
                        }
                    }
                }

                return (Device[])devices.ToArray(typeof(Device));
            }
            return null;
        }

        [DllImport("DevicesWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool DeviceAuth(IntPtr hw, String reg, IntPtr realm, String nonce, String path,
            StringBuilder username, int username_len, StringBuilder digest, int digest_len, StringBuilder cnonce, int cnonce_len);

        /// <summary>
        /// Only hw and realm go through UTF-8 buffers. reg, nonce and path use default string
        /// marshaling.
        /// </summary>
        public static bool DeviceAuth(String hw, String reg, String realm, String nonce, String path,
            ref String username, ref String cnonce, ref String digest)
        {
            // Each capacity is passed to the native call as the length limit for that buffer.
            StringBuilder username_b = new StringBuilder(256);
            StringBuilder cnonce_b = new StringBuilder(9);
            StringBuilder digest_b = new StringBuilder(33);
            IntPtr hwPtr = pelvovo.Common.NativeConversion.AllocUTF8Buffer(hw);
            IntPtr realmPtr = pelvovo.Common.NativeConversion.AllocUTF8Buffer(realm);
            // The native parameter order is username, digest, cnonce, which differs from this
            // wrapper's ref order of username, cnonce, digest.
            bool result = DeviceAuth(hwPtr, reg, realmPtr, nonce, path, username_b, username_b.Capacity, digest_b, digest_b.Capacity, cnonce_b, cnonce_b.Capacity);
            pelvovo.Common.NativeConversion.FreeUTF8Buffer(hwPtr);
            pelvovo.Common.NativeConversion.FreeUTF8Buffer(realmPtr);
            // All three outputs must be non-empty. If any is empty, or the native call returns
            // false, the ref parameters are left unchanged and the method returns false.
            if (result == true && username_b.Length > 0 &&  cnonce_b.Length > 0 && digest_b.Length > 0)
            {
                username = username_b.ToString();
                cnonce = cnonce_b.ToString();
                digest = digest_b.ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes into the caller's buffer, and len should match its capacity.
        /// </summary>
        [DllImport("DevicesWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetLocalAddress(StringBuilder buffer, int len);

    }
}
