/*
 * Declares a session-state enum and a codec interface whose RemoteMediaChannel call takes STUN and
 * TURN settings and yields an int codec handle for connect, disconnect and delete.
 */
namespace pelvovo.RemoteMedia {
    internal enum RemoteMediaSessionState { Idle, Connecting, Connected, Disconnecting }

    interface IRemoteMediaCodec {
        bool RemoteMediaChannel(string displayname, string stunServer, string turnServer, string turnUsername, string turnPassword, out int codec, ref object result);
        bool RemoteMediaDelete(int codec);
        bool RemoteMediaConnect(int codec, ref object channels, bool iceControlling);
        bool RemoteMediaDisconnect(int codec, bool reconnect, bool iceReuse);
        void DeleteChannels();
        void SetClosing();

        void Close();
        bool Initialized { get; }

        /// <summary>
        /// Write-only: callers set the local address or addresses but cannot read them back.
        /// </summary>
        string LocalAddress { set; }
        string[] LocalAddresses { set; }
    }
}
