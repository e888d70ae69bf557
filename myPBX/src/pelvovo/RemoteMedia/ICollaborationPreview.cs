/*
 * Declares two contracts for a collaboration window: the internal ICollaboration, and the public
 * ICollaborationPreview, whose members show, update and clear the preview, load applications and
 * participants with selection indexes, and forward button clicks.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Web;
using Microsoft.Win32;


namespace pelvovo.RemoteMedia
{
    interface ICollaboration
    {
        void ShowCollabWindow();
        void HideCollabWindow();
        void ShareApplication();
        void UnshareApplication();
        void collabTestMode();
    }

    public interface ICollaborationPreview
    {
        void Close();

        void SetUser(ICollaborationPreviewUser user);

        void Show(bool connected);

        void Update(bool connected);

        void Hide();

        void Activate();

        void Clean();

        void Refresh();

        void UpdateApplications(Application[] applications, int selectedIndex, int selectedId, int selectedInd);

        void UpdateParticipants(Participant[] participants, int selectedIndex, int selectedId, int selectedConf);

        void setControlParticipant(int selectedId, int selectedConf);

        void RefreshBitmaps();

        /// <summary>
        /// Returns three window handles through out parameters, so an implementation must assign
        /// all three before returning.
        /// </summary>
        void GetHandles(out IntPtr previewHandle, out IntPtr collabHandle0, out IntPtr collabHandle1);

        void LoadLanguage();

        void SelectedIndexChanged(int index, int type);

        void testShareButton_Click();

        void shareButton_Click();

        void unshareButton_Click();

        void controlButton_Click();

        void uncontrolButton_Click();
    }
}
