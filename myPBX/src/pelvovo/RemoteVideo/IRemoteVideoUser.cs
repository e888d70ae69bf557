/*
 * Declares what a remote-video client provides: a default-active flag, a webcam id, and a
 * connection-state callback.
 */
namespace pelvovo.RemoteVideo
{
	public interface IRemoteVideoUser
	{
		bool VideoDefaultActive { get; }
		string WebcamId { get; set; }

		void RemoteVideoState(bool connected);
	}
}
