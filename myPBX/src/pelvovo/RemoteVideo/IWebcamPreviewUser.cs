/*
 * Declares the callbacks from a webcam preview: monitor check, close, configuration and webcam
 * selection.
 */
namespace pelvovo.RemoteVideo
{
	public interface IWebcamPreviewUser
	{
		void CheckMonitorChanged(string id);
		void WebcamPreviewClose();
		void WebcamPreviewConfig();
		void WebcamChanged(string id);
	}
}
