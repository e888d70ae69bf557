/*
 * Binds the entry points of the native Video.dll with the cdecl calling convention. They cover
 * initialization with four panel handles and managed callbacks, remote media channel setup and
 * removal, and per-channel connect and disconnect. They also cover configuration calls, monitor
 * changes and preview control. Booleans returned as one byte are marshalled with I1. WebcamInfo is
 * the only method with managed logic: it turns a VARIANT-marshalled nested object array into
 * Webcam objects.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace pelvovo.RemoteVideo
{
	class VideoDll
	{
		/// <summary>
		/// These delegates are passed to native code, so the instances given to Init must stay
		/// referenced from managed code while the native side may call them, because the garbage
		/// collector does not track references held by native code.
		/// </summary>
		public delegate void TraceDelegate([MarshalAs(UnmanagedType.LPStr)]string message);
		public delegate void SizeChangedDelegate(UInt16 width, UInt16 height, IntPtr pannel);
		public delegate void ActivatePanelDelegate(IntPtr panel);
		public delegate void DeactivatePanelDelegate(IntPtr panel);
		public delegate void WebcamInfoChangedDelegate();

		/// <summary>
		/// Takes four panel handles and six callbacks; SizeChangedDelegate is used twice, once for
		/// panel size changes and once for preview size changes.
		/// </summary>
		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
		public static extern bool Init(IntPtr panel0, IntPtr panel1, IntPtr panel2, IntPtr panel3, TraceDelegate trace, SizeChangedDelegate size_changed, SizeChangedDelegate preview_size_changed, ActivatePanelDelegate activate_panel, DeactivatePanelDelegate deactivate_panel, WebcamInfoChangedDelegate webcam_info_changed);

		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Close();

		/// <summary>
		/// The four port arguments are passed by reference, one per channel 0 to 3, so the native
		/// call can both read and update each of them.
		/// </summary>
		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
		public static extern bool RemoteMediaChannel([MarshalAs(UnmanagedType.LPStr)] string address, UInt16 min_port, UInt16 max_port, ref UInt16 port_ch0, ref UInt16 port_ch1, ref UInt16 port_ch2, ref UInt16 port_ch3, UInt16 recvPayloadType);

		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
		public static extern bool RemoteMediaDelete();

		/// <summary>
		/// The webcam id is marshalled as a wide UTF-16 string, while the address goes as an ANSI
		/// string.
		/// </summary>
		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
		public static extern bool RemoteMediaConnect([MarshalAs(UnmanagedType.LPStr)] string address, UInt16 port, UInt16 sendPayloadType, [MarshalAs(UnmanagedType.I1)] bool recvPayloadTypeChanged, UInt16 channel, [MarshalAs(UnmanagedType.LPWStr)] string webcamId);

		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
		public static extern bool RemoteMediaDisconnect(UInt16 channel);

		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WebcamConfiguration();

		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void VideoConfiguration();

		/// <summary>
		/// This bool return has no I1 attribute, so it uses the default four-byte Win32 BOOL
		/// marshalling, unlike the other imports here.
		/// </summary>
		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool MonitorChanged([MarshalAs(UnmanagedType.LPStr)] string id);

		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void videoPreviewOn(IntPtr hwnd, bool config, [MarshalAs(UnmanagedType.LPWStr)] string webcamId);

		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void videoPreviewOff();

		/// <summary>
		/// Private; callers use the parameterless overload below, which unpacks the object that the
		/// native side returns as a VARIANT.
		/// </summary>
		[DllImport("Video.dll", CallingConvention = CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
		private static extern void WebcamInfo([MarshalAs(UnmanagedType.Struct)] out object result);

		/// <summary>
		/// Returns null when the native call yields no object; otherwise it returns a Webcam array,
		/// which can be empty.
		/// </summary>
		public static Webcam[] WebcamInfo()
		{
			var webcams = new ArrayList();
			object result;
			WebcamInfo(out result);
			if (result != null) {
				// The cast requires the top-level result to be an object array; any other type
				// throws InvalidCastException.
				object[] webcamInfos = (object[])result;
				for (int i = 0; i < webcamInfos.Length; i++) {
					// Entries that are not arrays are skipped, as are arrays shorter than two
					// elements. For example, the entries {[a,b], 5, [c]} yield exactly one Webcam,
					// built from a and b.
					if (webcamInfos[i] is Array) {
						Object[] webcamInfo = (object[])webcamInfos[i];
						if (webcamInfo.Length >= 2) {
							// The first two elements are cast to string and passed to Webcam in
							// that order, and any further elements are ignored.
							webcams.Add(new Webcam((string)webcamInfo[0], (string)webcamInfo[1]));
						}
					}
				}
				// Converts the untyped ArrayList into a typed Webcam[] by giving the element type.
				return (Webcam[])webcams.ToArray(typeof(Webcam));
			}
			else {
				return null;
			}
		}
	}
}
