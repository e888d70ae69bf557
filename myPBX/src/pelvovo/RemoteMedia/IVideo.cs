/*
 * Declares video controls: unminimize, webcam window show and hide, webcam id, configuration.
 */
namespace pelvovo.RemoteMedia
{
    public interface IVideo
    {
        void UnminimizeVideo();
        void ShowWebcamWindow();
        void HideWebcamWindow();
        void SetWebcamId(int Id);
        void ShowVideoConfiguration();

        void videoTestMode();
    }
}
