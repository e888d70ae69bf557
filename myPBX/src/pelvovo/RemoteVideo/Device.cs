/*
 * Holds device records that describe remote video endpoints, and the three values produced by
 * device authentication. A Device keeps its list of typed services and exposes the first one of
 * type "video" through RemoteVideoService, but only once its address, registration ID and service
 * list are all set. ToString writes every field and service into a single line.
 */
using pelvovo.Common;
using System;

namespace pelvovo.RemoteVideo {
    public class Device
    {
        public Device(string hardwareId, string text, string address, String product, String version, String registrationId, String registrationAddress, uint httpPort, uint httpsPort, Service[] services) {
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
        public String HardwareId { get; set; }
        public String Text { get; set; }
        public String Address { get; set; }
        public String Product { get; set; }
        public String Version { get; set; }
        public String RegistrationId { get; set; }
        public String RegistrationAddress { get; set; }
        public uint HttpPort { get; set; }
        public uint HttpsPort { get; set; }
        public Service[] Services { get; set; }
        /// <summary>
        /// Returns the first service whose Type is "video", in array order. It returns null if
        /// Address, RegistrationId or Services is null, or if no service matches.
        /// </summary>
        public Service RemoteVideoService {
            get
            {
                if (Address != null && RegistrationId != null && Services != null)
                {
                    foreach (Service service in Services)
                    {
                        // Uses ordinal, case-sensitive string equality, so a Type of "Video" does
                        // not match.
                        if (service.Type == "video")
                        {
                            return service;
                        }
                    }
                }
                return null;
            }
        }


        public override string ToString()
        {
            // Starting at null marks the first item, so the list gets no leading ", " separator.
            String servicesText = null;
            if (Services != null)
            {
                
                for (int i = 0; i < Services.Length; i++)
                {
                    if(servicesText == null)
                    {
                        servicesText = Services[i].ToString();
                    }
                    else
                    {
                        servicesText += ", " + Services[i].ToString();
                    }
                }
            }
            // The parentheses are added in every case. For example, null or empty Services gives
            // "()", and two services give "(a, b)", using each service's own ToString.
            servicesText = "(" + servicesText + ")";
            return string.Format("Device(HardwareId={0}, Text={1}, Address={2}, Product={3}, Version={4}, RegistrationId={5}, RegistrationAddress={6}, HttpPort={7}, HttpsPort={8}, Services={9})",
                HardwareId, Text, Address, Product, Version, RegistrationId, RegistrationAddress, HttpPort, HttpsPort, servicesText);
        }
    }


    public class DeviceAuthParameters {
        /// <summary>
        /// Arguments come in the order username, cnonce, digest, which is the same order as the ref
        /// outputs of DevicesWebsocketDll.DeviceAuth.
        /// </summary>
        public DeviceAuthParameters(string username, string cnonce, string digest) {
            this.username = username;
            this.digest = digest;
            this.cnonce = cnonce;
        }
        public string username;
        public string cnonce;
        public string digest;
    }
}
