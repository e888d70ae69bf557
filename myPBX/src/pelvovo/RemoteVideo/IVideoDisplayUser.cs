/*
 * Declares the single callback a video display makes, passing a monitor id.
 */
namespace pelvovo.RemoteVideo
{
	public interface IVideoDisplayUser
	{
		void CheckMonitorChanged(string id);
	}
}
