/*
 * Holds a webcam's identifier and display name, both set by the constructor and changeable
 * afterwards.
 */
using System;

namespace pelvovo.RemoteVideo {
    public class Webcam
    {
        public Webcam(string id, string friendlyName)
        {
            Id = id;
            FriendlyName = friendlyName;
        }

        public String Id { get; set; }
        public String FriendlyName { get; set; }
    }
}
