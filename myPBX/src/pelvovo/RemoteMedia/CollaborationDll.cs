/*
 * Declares the Cdecl entry points of Collaboration.dll and the callback types it calls back
 * through, and turns its two list queries into managed objects. The private ApplicationInfo and
 * ParticipantInfo imports return a VARIANT holding an array of arrays. The public overloads of the
 * same names unpack it into Application and Participant arrays. Their window handles, sender ids
 * and conferences feed back into the sharing and control calls. The caller must keep the delegates
 * handed to Init referenced for as long as the library may call them, because the marshaller keeps
 * them alive only during the call itself.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace pelvovo.RemoteMedia
{
    /// <summary>
    /// Wraps Collaboration.dll, the application sharing codec. Channel ids are the ushort values
    /// RemoteMediaChannel hands out.
    /// </summary>
    class CollaborationDll
    {
        /// <summary>
        /// The library passes trace text as a narrow (LPStr) string.
        /// </summary>
        public delegate void TraceDelegate([MarshalAs(UnmanagedType.LPStr)] string message);
        public delegate bool ApplicationInfoChangedDelegate();
        /// <summary>
        /// The list flag crosses as a single byte, matching a C++ bool rather than a four-byte
        /// BOOL.
        /// </summary>
        public delegate bool ParticipantInfoChangedDelegate(int selectedId, int selectedConf, [MarshalAs(UnmanagedType.U1)] bool list);
        public delegate string translateStringDelegate(string identifier, string param1);
        public delegate void NatMappingChangedDelegate();
        public delegate void ShowCollaborationDelegate();

        /// <summary>
        /// Takes the panel and video window handles to draw into, the certificate and key as byte
        /// arrays with their lengths, and the callbacks. The one-byte bool result reports success.
        /// </summary>
        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Init(IntPtr preview_panel, IntPtr icon_panel, IntPtr thumbnail_panel, IntPtr[] video_windows, TraceDelegate trace,
            ApplicationInfoChangedDelegate application_info_changed, ParticipantInfoChangedDelegate participant_info_changed, translateStringDelegate translate_string,
            byte[] cert, int clen, byte[] key, int klen, NatMappingChangedDelegate nat_mapping_changed, ShowCollaborationDelegate show_collaboration);

        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Close();

        /// <summary>
        /// Names and server settings go as UTF-16 strings and the local addresses as an array with
        /// its count. Ports stay within min_port..max_port. On success, channel receives the id
        /// that the other RemoteMedia calls take.
        /// </summary>
        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool RemoteMediaChannel([MarshalAs(UnmanagedType.LPWStr)] string displayname, [MarshalAs(UnmanagedType.LPWStr)] string stun_server, [MarshalAs(UnmanagedType.LPWStr)] string turn_server, [MarshalAs(UnmanagedType.LPWStr)] string turn_username, [MarshalAs(UnmanagedType.LPWStr)] string turn_password, string[] addresses, int address_count, UInt16 min_port, UInt16 max_port, UInt16 payloadType, out UInt16 channel, ref object result);

        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool RemoteMediaDelete(UInt16 channel);

        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool RemoteMediaDeleteAll();

        /// <summary>
        /// channels is passed as a VARIANT, and send comes back as a one-byte bool.
        /// </summary>
        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool RemoteMediaConnect(UInt16 channel, int applicationId, ref object channels, [MarshalAs(UnmanagedType.U1)] bool iceControlling, [MarshalAs(UnmanagedType.U1)] out bool send);

        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool RemoteMediaDisconnect(UInt16 channel, [MarshalAs(UnmanagedType.U1)] bool reconnect, [MarshalAs(UnmanagedType.U1)] bool iceReuse);

        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setPngQuality([MarshalAs(UnmanagedType.U1)] bool colors256);

        /// <summary>
        /// Takes the Hwnd and is_desktop pair of an Application from ApplicationInfo.
        /// stopSharingApplication takes the same pair.
        /// </summary>
        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void startSharingApplication(int hwnd, int is_desktop);

        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void stopSharingApplication(int hwnd, int is_desktop);

        /// <summary>
        /// Takes the SenderId and Conference of a Participant from ParticipantInfo.
        /// </summary>
        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void giveControlParticipant(int senderId, int conference);

        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void takeControlParticipant(int senderId, int conference);

        /// <summary>
        /// Draws the window's thumbnail into the sharing window's thumbnail panel, scaled by the
        /// window's current size over its design size.
        /// </summary>
        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetApplicationBitmap(int hwnd, int is_desktop, int thumbnail, float scale_x, float scale_y);

        /// <summary>
        /// Passes wait through to the library and returns the list as a VARIANT, which the
        /// marshaller turns into a managed object.
        /// </summary>
        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool ApplicationInfo([MarshalAs(UnmanagedType.U1)] bool wait, [MarshalAs(UnmanagedType.Struct)] out object result);

        [DllImport("Collaboration.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool ParticipantInfo([MarshalAs(UnmanagedType.Struct)] out object result);

        /// <summary>
        /// Each entry is an array of window handle, name and desktop index. Entries of another
        /// shape are skipped. Null when the library has no list yet.
        /// </summary>
        public static Application[] ApplicationInfo(bool wait)
        {
            object result;
            // A false return and a null result both end in null, so callers can tell "no list yet"
            // apart from an empty list, which comes back as a zero-length array.
            if (ApplicationInfo(wait, out result) && result != null)
            {
                ArrayList applications = new ArrayList();
                foreach (object o in (object[])result)
                {
                    object[] info = o as object[];
                    if (info != null && info.Length >= 3)
                    {
                        // Convert.ToInt32 accepts whichever numeric type the VARIANT held. For
                        // example, {1234, "Editor", 0} becomes Application(1234, "Editor", 0), and
                        // any elements after the third are ignored.
                        applications.Add(new Application(Convert.ToInt32(info[0]), (string)info[1], Convert.ToInt32(info[2])));
                    }
                }
                // ToArray with the element type yields a typed Application[] instead of object[].
                return (Application[])applications.ToArray(typeof(Application));
            }
            return null;
        }

        /// <summary>
        /// Each entry is an array of sender name, sender id and conference. Entries of another
        /// shape are skipped. Null when the library has no list yet.
        /// </summary>
        public static Participant[] ParticipantInfo()
        {
            object result;
            if (ParticipantInfo(out result) && result != null)
            {
                ArrayList participants = new ArrayList();
                foreach (object o in (object[])result)
                {
                    object[] info = o as object[];
                    if (info != null && info.Length >= 3)
                    {
                        // Same unpacking as ApplicationInfo, but in name, id, conference order:
                        // {"Guest", 7, 2} gives Participant("Guest", 7, 2).
                        participants.Add(new Participant((string)info[0], Convert.ToInt32(info[1]), Convert.ToInt32(info[2])));
                    }
                }
                return (Participant[])participants.ToArray(typeof(Participant));
            }
            return null;
        }
    }
}
