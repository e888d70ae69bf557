/*
 * Declares a webcam preview window that is shown, hidden, sized and given the webcam list with a
 * selected id. Its user receives close, configuration and webcam-change callbacks.
 */
using System;

namespace pelvovo.RemoteMedia
{
    public interface IWebcamPreview
    {
        void Close();
        void SetUser(IWebcamPreviewUser user);
        void GetMainHandle(out IntPtr mainHandle);
        void GetHandle(out IntPtr previewHandle);
        void Show();
        void Hide();

        void SetSize(uint width, uint height);
        void UpdateWebcams(Webcam[] webcams, string selectedId);

        void LoadLanguage();
        void setTopMost(bool top);
    }
    public interface IWebcamPreviewUser
    {
        void CheckMonitorChanged(string id);
        void WebcamPreviewClose();
        void WebcamPreviewConfig();
        /// <summary>
        /// Passes the chosen id with the full id list and count, the same three values IVideoUser
        /// exposes.
        /// </summary>
        void WebcamChanged(string id, string[] ids, int num_webcams);
    }
}
