/*
 * Declares a video display window. It takes a user and can be unminimized. It hands out five
 * native handles, one preview and four video panels. It also activates and sizes panels, sizes the
 * preview and reloads its language.
 */
using System;

namespace pelvovo.RemoteVideo
{
	public interface IVideoDisplay
	{
		void Close();
		void SetUser(IVideoDisplayUser user);

		void Unminimize();

		void GetHandles(out IntPtr previewHandle, out IntPtr videoHandle0, out IntPtr videoHandle1, out IntPtr videoHandle2, out IntPtr videoHandle3);

		void ActivatePanel(IntPtr panel);
		void DeactivatePanel(IntPtr panel);
		void DeactivateAllPanels();

		void SetPanelSize(IntPtr panel, uint width, uint height);

		void SetPreviewSize(uint width, uint height);

		void LoadLanguage();
	}
}
