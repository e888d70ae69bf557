/*
 * Exposes webcam selection by id and index, the webcam id list and count, and restart.
 */
namespace pelvovo.RemoteMedia
{
    public interface IVideoUser
    {
        string selectedWebcamId { get; set; }
        int selectedWebcamInd { get; set; }
        string[] WebcamsId { get; set; }
        int numWebcams { get; set; }
        void NeedRestart();
    }
}
