/*
 * Declares a webcam preview window with a native handle, show and hide, sizing, a webcam list with
 * a selected id, and language reload.
 */
using System;

namespace pelvovo.RemoteVideo
{
	public interface IWebcamPreview
	{
		void Close();
		void SetUser(IWebcamPreviewUser user);

		void GetHandle(out IntPtr previewHandle);

		void Show();
		void Hide();

		void SetSize(uint width, uint height);
		void UpdateWebcams(Webcam[] webcams, string selectedId);

		void LoadLanguage();
	}
}
