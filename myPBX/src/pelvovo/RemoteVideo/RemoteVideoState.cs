/*
 * Enumerates the states a remote-video connection can be in.
 */
namespace pelvovo.RemoteVideo
{
	internal enum RemoteVideoState
	{
		Uninitialized,
		Idle,
		Connecting,
		Connected,
		Disconnecting
	}
}
