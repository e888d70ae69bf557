/*
 * Describes devices reported by a native websocket library and wraps that library's calls. Connect
 * opens a connection and returns an integer id, which DeviceInfo, DeviceAuth, GetLocalAddress and
 * Close take as their first argument. DeviceInfo turns the native nested object arrays into Device
 * objects with their Service lists. DeviceAuth fills fixed-size string buffers and copies them out
 * only on success. User name, password, hardware id and realm are passed as UTF-8 native buffers
 * from NativeConversion, which are freed as soon as the call returns.
 */
using pelvovo.Common;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace pelvovo.RemoteMedia
{
	/// <summary>
	/// Plain data record for one device; Services may be null.
	/// </summary>
	public class Device
		{
		public Device(string hardwareId, string text, string address, string product, string version, string registrationId, string registrationAddress, uint httpPort, uint httpsPort, Service[] services)
			{
			HardwareId = hardwareId;
			Text = text;
			Address = address;
			Product = product;
			Version = version;
			RegistrationId = registrationId;
			RegistrationAddress = registrationAddress;
			HttpPort = httpPort;
			HttpsPort = httpsPort;
			Services = services;
			}

		public string HardwareId { get; set; }
		public string Text { get; set; }
		public string Address { get; set; }
		public string Product { get; set; }
		public string Version { get; set; }
		public string RegistrationId { get; set; }
		public string RegistrationAddress { get; set; }
		public uint HttpPort { get; set; }
		public uint HttpsPort { get; set; }
		public Service[] Services { get; set; }

		/// <summary>
		/// Returns the first service whose Type is video, or null. It also returns null unless
		/// Address, RegistrationId and Services are all set, so a device without them exposes no
		/// remote video even if it lists one.
		/// </summary>
		public Service RemoteVideoService
			{
			get
				{
				if (Address != null && RegistrationId != null && Services != null)
					{
					foreach (Service s in Services)
						{
						if (s.Type == "video")
							{
							return (s);
							}
						}
					}
				return (null);
				}
			}

		/// <summary>
		/// Same lookup as RemoteVideoService, with the same three preconditions, for the first
		/// service of type collab.
		/// </summary>
		public Service RemoteCollabService
			{
			get
				{
				if (Address != null && RegistrationId != null && Services != null)
					{
					foreach (Service s in Services)
						{
						if (s.Type == "collab")
							{
							return (s);
							}
						}
					}
				return (null);
				}
			}

		public override string ToString()
			{
			string s = null;
			if (Services != null)
				{
				for (int i = 0; i < Services.Length; i++)
					{
					if (s == null)
						s = Services[i].ToString();
					else
						s = s + ", " + Services[i].ToString();
					}
				}
			// Service strings are joined with a comma and space inside parentheses. With no
			// services, s stays null and the concatenation yields ().
			s = "(" + s + ")";
			return (string.Format("Device(HardwareId={0}, Text={1}, Address={2}, Product={3}, Version={4}, RegistrationId={5}, RegistrationAddress={6}, HttpPort={7}, HttpsPort={8}, Services={9})",
				HardwareId, Text, Address, Product, Version, RegistrationId, RegistrationAddress, HttpPort, HttpsPort, s));

			}
		}

	public class DeviceAuthParameters
		{
		public string username;
		public string cnonce;
		public string digest;

		/// <summary>
		/// The constructor takes its arguments in the order username, cnonce, digest.
		/// </summary>
		public DeviceAuthParameters(string username, string cnonce, string digest)
			{
			this.username = username;
			this.digest = digest;
			this.cnonce = cnonce;
			}
		}

	internal class DevicesWebsocketDll
		{
		public delegate void CloseDelegate();
		/// <summary>
		/// Callback types handed to the native Connect; trace text arrives as an ANSI C string.
		/// </summary>
		public delegate void TraceDelegate([MarshalAs(UnmanagedType.LPStr)] string message);

#region native functions
		/// <summary>
		/// uri and proxy are marshalled as ANSI strings, while user and pass arrive as prebuilt
		/// native buffers from the wrapper below.
		/// </summary>
		[DllImport("DevicesWebsocket.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int Connect([MarshalAs(UnmanagedType.LPStr)] string uri, IntPtr user, IntPtr pass, [MarshalAs(UnmanagedType.LPStr)] string proxy, CloseDelegate close, TraceDelegate trace);

		[DllImport("DevicesWebsocket.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void Close(int id);

			/* The Deviceinfo-function is encapsulated due to the uncompletable conversion
			 into the required struct-layout... The UTF8-struct-array-thing is nightmarish
			 and can not be made to pass with the ordinary marshalling-stuff... */
		[DllImport("DevicesWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool DeviceInfo(int id, [MarshalAs(UnmanagedType.Struct)] out object result);

		[DllImport("DevicesWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool DeviceAuth(int id, IntPtr hw, string reg, IntPtr realm, string nonce, string path,
									  StringBuilder username, int username_len, StringBuilder digest, int digest_len,
									  StringBuilder cnonce, int cnonce_len);


		[DllImport("DevicesWebsocket.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetLocalAddress(int id, StringBuilder buffer, int len);
#endregion


		public static int Connect(string uri, string user, string pass, string proxy, CloseDelegate close, TraceDelegate trace)
			{
			// The UTF-8 buffers live only for the length of the native call and are released
			// straight after it, whatever id comes back.
			IntPtr userPtr = NativeConversion.AllocUTF8Buffer(user);
			IntPtr passPtr = NativeConversion.AllocUTF8Buffer(pass);

			int websocket_id = Connect(uri, userPtr, passPtr, proxy, close, trace);

			NativeConversion.FreeUTF8Buffer(userPtr);
			NativeConversion.FreeUTF8Buffer(passPtr);
			
			return(websocket_id);
			}


		/// <summary>
		/// Expects the native result to be an array of device entries, each an array of exactly ten
		/// fields: seven strings, two uints for the ports and a list of two-element [type, url]
		/// arrays. Entries or services of any other length or shape are skipped, and a field of a
		/// different type makes its cast throw.
		/// </summary>
		public static Device[] DeviceInfo(int id)
			{
			ArrayList devices = new ArrayList();

			object info;
			// Returns null when the native call fails or yields no object. Returns an empty array
			// when the call succeeds but no entry is well formed.
			if (DeviceInfo(id, out info) && info != null)
				{
				object[] objects = (object[])info;
				for (int i = 0; i < objects.Length; i++)
					{
					if (objects[i] is Array)
						{
						object[] deviceFields = (object[])objects[i];
						if (deviceFields.Length == 10)
							{
							ArrayList services = new ArrayList();
							// A missing or non-array services field gives the device an empty
							// Services array, not null.
							if (deviceFields[9] is Array)
								{
								object[] servicesFields = (object[])deviceFields[9];
								for (int j =0; j < servicesFields.Length; j++)
									{
									if (servicesFields[j] is Array)
										{
										object[] serviceFields = (object[])servicesFields[j];
										if (serviceFields.Length == 2)
											{
											string type = (string)serviceFields[0];
											string url = (string)serviceFields[1];
											services.Add(new Service(type, url));
											}
										}
									}
								}
							devices.Add(new Device((string)deviceFields[0], (string)deviceFields[1], (string)deviceFields[2], (string)deviceFields[3], (string)deviceFields[4], (string)deviceFields[5], (string)deviceFields[6], (uint)deviceFields[7], (uint)deviceFields[8], (Service[])services.ToArray(typeof(Service))));
							}
						}
					}

				return ((Device[])devices.ToArray(typeof(Device)));
				}
			return (null);
			}

		public static bool DeviceAuth(int id, string hw, string reg, string realm, string nonce, string path, ref string username, ref string cnonce, ref string digest)
			{
			// The output buffers hold 256, 9 and 33 characters, and their capacities are passed to
			// the native call as the limits.
			StringBuilder username_ = new StringBuilder(256);
			StringBuilder cnonce_ = new StringBuilder(9);
			StringBuilder digest_ = new StringBuilder(33);

			// hw and realm are passed as UTF-8 buffers and freed after the call; reg, nonce and
			// path use default string marshalling.
			IntPtr hwptr = NativeConversion.AllocUTF8Buffer(hw);
			IntPtr realmptr = NativeConversion.AllocUTF8Buffer(realm);

			bool success = DeviceAuth(id, hwptr, reg, realmptr, nonce, path, username_, username_.Capacity, digest_, digest_.Capacity, cnonce_, cnonce_.Capacity);

			NativeConversion.FreeUTF8Buffer(hwptr);
			NativeConversion.FreeUTF8Buffer(realmptr);

			// username, cnonce and digest are overwritten only when the call succeeds with a
			// non-empty digest. Otherwise they keep their values and the method returns false.
			if (success == true && digest_.Length > 0)
				{
				username = username_.ToString();
				cnonce = cnonce_.ToString();
				digest = digest_.ToString();
				return(true);
				}
			return(false);
			}
		}
	}
