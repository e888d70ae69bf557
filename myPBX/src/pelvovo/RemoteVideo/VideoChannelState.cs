/*
 * Enumerates whether a video channel is idle or created.
 */
namespace pelvovo.RemoteVideo
{
	internal enum VideoChannelState
	{
		Idle,
		Created
	}
}
