/*
 * Declares a video display with a main window, one preview and four video panels addressed by
 * native handles, plus panel activation and sizing, minimize state, language reload and topmost. A
 * separate user interface receives monitor-change checks by id.
 */
using System;

namespace pelvovo.RemoteMedia
{
    public interface IVideoDisplay
    {
        void Close();
        void SetUser(IVideoDisplayUser user);

        void Unminimize();
        void Minimize();
        
        void GetMainHandle(out IntPtr Handle);
        /// <summary>
        /// All five handles come back as out parameters; the video panels are numbered 0 to 3.
        /// </summary>
        void GetHandles(
            out IntPtr previewHandle,
            out IntPtr videoHandle0,
            out IntPtr videoHandle1,
            out IntPtr videoHandle2,
            out IntPtr videoHandle3);

        void ActivatePanel(IntPtr panel);
        void DeactivatePanel(IntPtr panel);
        void DeactivateAllPanels();

        // resize panels back to their original size
        void SetPanelSize(IntPtr panel, uint width, uint height);

        // resize the preview window to the size of the local video
        void SetPreviewSize(uint width, uint height);

        void LoadLanguage();

        void setTopMost(bool top);
    }
    public interface IVideoDisplayUser
    {
        void CheckMonitorChanged(string id);
    }
}
