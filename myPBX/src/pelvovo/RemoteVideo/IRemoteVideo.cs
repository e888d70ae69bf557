/*
 * Declares the result codes for a websocket connection attempt and the contract for a remote-video
 * component: initialized and running flags, connect and change checks taking URL, proxy,
 * credentials and device id, disconnect, close, and window commands.
 */
namespace pelvovo.RemoteVideo
{
	public enum WebsocketResult
	{
		Ok,
		WrongState,
		InvalidUri,
		SocketError,
		ProxyConnectionFailed,
		InvalidProxyResponse,
		ConnectionFailed,
		InvalidResponse,
		TlsFailed,
		AuthenticationFailed,
		AuthenticationNotSupported,
		RedirectFailed,
		HandshakeFailed,
		CouldNotDetermineLocalAddress
	}
	public interface IRemoteVideo
	{
		bool Initialized { get; }
		bool Running { get; }

		void Close();
		bool ConfigChanged(string url, string proxy, string user, string password, string deviceId);
		void Connect(string url, string proxy, string user, string password, string deviceId);
		void Disconnect();
		void UnminimizeVideo();
		void ShowWebcamWindow();
		void ShowVideoConfiguration();
	}
}
