/*
 * Shows a preview of a chosen application window and lets the user share applications and hand
 * control to conference participants. An outside caller drives the form through the
 * ICollaborationPreview methods, most of which marshal onto the form's thread with Invoke. Two
 * pairs of lists make up the state: the arrays applications and participants hold what is offered,
 * and appList and parList hold what is currently shared or under someone else's control. Selection
 * is kept as key pairs, Hwnd with is_desktop and SenderId with Conference. User actions go to the
 * ICollaborationPreviewUser set by SetUser, and preview images are requested through
 * CollaborationDll.GetApplicationBitmap. SetUser must come before any share or control action,
 * because the click handlers call userPreview without a null check.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using pelvovo.RemoteMedia;
using Application = pelvovo.RemoteMedia.Application;

namespace myPBXwrap
{
    public partial class CollaborationForm : Form, ICollaborationPreview
    {
        /// <summary>
        /// Receives the user's share and control actions. It is null until SetUser and is set back
        /// to null by ICollaborationPreview.Close. FormClosing uses it to decide between minimizing
        /// and really closing.
        /// </summary>
        private ICollaborationPreviewUser userPreview;
        private Configuration config;
        /// <summary>
        /// Lock object for appList, applications and the application selection. It is taken in the
        /// update, share and bitmap paths.
        /// </summary>
        private object updatingApplications = new object();
        /// <summary>
        /// Applications currently being shared. Entries are compared only by Hwnd and is_desktop,
        /// and the share path creates them with an empty name.
        /// </summary>
        private List<Application> appList = new List<Application>();
        private object updatingParticipants = new object();
        /// <summary>
        /// Participants that hold control, compared by SenderId and Conference. They are listed
        /// first in participantSelector.
        /// </summary>
        private List<Participant> parList = new List<Participant>();
        /// <summary>
        /// Offered applications. After rearrange_list, index i here matches item i of
        /// applicationSelector, which the draw and selection handlers rely on.
        /// </summary>
        private Application[] applications;
        /// <summary>
        /// Offered participants, kept index-aligned with participantSelector by
        /// rearrange_participant_list.
        /// </summary>
        private Participant[] participants;
        /// <summary>
        /// Together with selectedApplicationHwndInd this identifies the selected application. Both
        /// are reset to 0 at the start of UpdateApplications.
        /// </summary>
        int selectedApplicationHwnd;
        int selectedApplicationHwndInd;
        /// <summary>
        /// Together with selectedParticipantConf this identifies the selected participant. Both are
        /// reset to 0 at the start of UpdateParticipants.
        /// </summary>
        int selectedParticipantId;
        int selectedParticipantConf;
        /// <summary>
        /// Set by a share and cleared when appList becomes empty or on Clean. While it is false,
        /// changing the application selection leaves the share buttons alone.
        /// </summary>
        bool sharingApplications;
        ITranslation Translator;
        /// <summary>
        /// Window state seen on the previous location or size event. Its default value is Normal.
        /// </summary>
        private FormWindowState OldWindowState;

        /// <summary>
        /// Builds the controls, stores the translator and configuration, and resets the selection
        /// state. It then forces the native handle to be created so that Invoke, BeginInvoke and
        /// GetHandles work before the form is ever shown.
        /// </summary>
        public CollaborationForm(Form owner, Configuration config, ITranslation translator)
        {
            InitializeComponent();
            this.Translator = translator;
            this.config = config;
            this.userPreview = null;
            this.participants = null;
            this.applications = null;
            this.sharingApplications = false;
            this.selectedParticipantId = 0;
            this.selectedParticipantConf = 0;

            // trigger HandleCreated
            Visible = true;
            // Setting Visible to true creates the window handle. The loop polls every 10 ms until
            // IsHandleCreated reports it.
            while (!IsHandleCreated)
            {
                Thread.Sleep(10);
            }
            // Hides the form again at once, so it only appears when ICollaborationPreview.Show is
            // called.
            Visible = false;
            controlsPart.Visible = false;
            controlButton.Visible = false;
            uncontrolButton.Visible = false;

            ((ICollaborationPreview)this).LoadLanguage();

        }

        #region -------------------- ICollaborationPreview --------------------

        /// <summary>
        /// Returns the native handles of the form, the small icon panel and the large preview
        /// panel. The handles already exist because the constructor created them.
        /// </summary>
        void ICollaborationPreview.GetHandles(out IntPtr previewHandle, out IntPtr collabHandle0, out IntPtr collabHandle1)
        {
            previewHandle = this.Handle;
            collabHandle0 = applicationIcon.Handle;
            collabHandle1 = collabPanel.Handle;
        }

        /// <summary>
        /// Inside the lambda, Close resolves to Form.Close, not to this explicit interface method,
        /// so there is no recursion. Form.Close reports CloseReason.UserClosing, so userPreview is
        /// cleared first; otherwise FormClosing would cancel and only minimize the form.
        /// </summary>
        void ICollaborationPreview.Close()
        {
            Invoke(new MethodInvoker(() =>
                {
                    this.userPreview = null;
                    Close();
                }
            ));
        }

        /// <summary>
        /// Makes the form visible and recomputes the four action buttons from the current
        /// selection. When not connected, it hides every action control. When connected, it does
        /// not change whether the participant selector panel is visible.
        /// </summary>
        void ICollaborationPreview.Show(bool connected)
        {
            Invoke(new MethodInvoker(() =>
                {
                    bool found = false;
                    bool found_temp = false;
                    collabPanel.BackColor = Color.DarkGray;
                    Visible = true;
                    if (connected)
                    {
                        // If the selected application is in appList, Unshare is shown. found_temp
                        // records whether an entry with Hwnd 0 was passed before the loop stopped.
                        foreach (Application app in appList)
                        {
                            if (app.Hwnd == this.selectedApplicationHwnd && app.is_desktop == this.selectedApplicationHwndInd)
                            {
                                shareButton.Visible = false;
                                unshareButton.Visible = true;
                                found = true;
                                break;
                            }
                            if (app.Hwnd == 0) found_temp = true;
                        }
                        if (!found)
                        {
                            // Example: if appList holds {Hwnd 0} and Hwnd 500 is selected, both
                            // buttons are hidden. If appList holds {Hwnd 300} or is empty, Share
                            // is offered for Hwnd 500.
                            if (appList.Count != 0 && found_temp != false)
                            {
                                unshareButton.Visible = false;
                                shareButton.Visible = false;
                            }
                            else
                            {
                                unshareButton.Visible = false;
                                // Share is offered only once a non-empty application list has
                                // been received.
                                if (this.applications != null && this.applications.Length > 0) shareButton.Visible = true;
                                else shareButton.Visible = false;
                            }
                        }
                        
                        found = false;
                        // Three states: the selected participant holds control, so Remove Control
                        // is shown; someone else holds it, so neither button is shown; nobody
                        // holds it, so Give Control is shown if participants exist.
                        foreach (Participant par in parList)
                        {
                            if (par.SenderId == this.selectedParticipantId && par.Conference == selectedParticipantConf)
                            {
                                controlButton.Visible = false;
                                uncontrolButton.Visible = true;
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            if (parList.Count != 0)
                            {
                                uncontrolButton.Visible = false;
                                controlButton.Visible = false;
                            }
                            else
                            {
                                uncontrolButton.Visible = false;
                                if (this.participants != null && this.participants.Length > 0) controlButton.Visible = true;
                                else controlButton.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        shareButton.Visible = false;
                        unshareButton.Visible = false;
                        controlButton.Visible = false;
                        uncontrolButton.Visible = false;
                        controlsPart.Visible = false;
                    }
                }
            ));
        }

        /// <summary>
        /// Applies the same button rules as Show, but does not change visibility or background and
        /// does nothing when disconnected. Unlike Show, Share is offered as soon as applications is
        /// non-null, even when it is empty.
        /// </summary>
        void ICollaborationPreview.Update(bool connected)
        {
            Invoke(new MethodInvoker(() =>
                {
                    if (connected)
                    {
                        bool found = false;
                        bool found_temp = false;
                        foreach (Application app in appList)
                        {
                            if (app.Hwnd == this.selectedApplicationHwnd && app.is_desktop == this.selectedApplicationHwndInd)
                            {
                                shareButton.Visible = false;
                                unshareButton.Visible = true;
                                found = true;
                                break;
                            }
                            if (app.Hwnd == 0) found_temp = true;
                        }
                        if (!found)
                        {
                            if (appList.Count != 0 && found_temp != false)
                            {
                                unshareButton.Visible = false;
                                shareButton.Visible = false;
                            }
                            else
                            {
                                unshareButton.Visible = false;
                                if (this.applications != null) shareButton.Visible = true;
                                else shareButton.Visible = false;
                            }
                        }

                        found = false;
                        foreach (Participant par in parList)
                        {
                            if (par.SenderId == this.selectedParticipantId && par.Conference == selectedParticipantConf)
                            {
                                controlButton.Visible = false;
                                uncontrolButton.Visible = true;
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            if (parList.Count != 0)
                            {
                                uncontrolButton.Visible = false;
                                controlButton.Visible = false;
                            }
                            else
                            {
                                uncontrolButton.Visible = false;
                                if (this.participants != null && this.participants.Length > 0) controlButton.Visible = true;
                                else controlButton.Visible = false;
                            }
                        }
                    }
                }
            ));
        }

        /// <summary>
        /// Not marshalled; it only stores the reference.
        /// </summary>
        void ICollaborationPreview.SetUser(ICollaborationPreviewUser user)
        {
            this.userPreview = user;
        }

        /// <summary>
        /// Restores the form from minimized, then turns TopMost on and off, which raises the window
        /// above others without leaving it always on top.
        /// </summary>
        void ICollaborationPreview.Activate()
        {
            Invoke(new MethodInvoker(() =>
                {
                    if (WindowState == FormWindowState.Minimized)
                    {
                        WindowState = FormWindowState.Normal;
                    }

                    Activate();
                    TopMost = true;
                    TopMost = false;
                    Focus();
                }
            ));
        }

        /// <summary>
        /// Hides the form and the participant controls. The Share and Unshare buttons keep their
        /// state for the next Show.
        /// </summary>
        void ICollaborationPreview.Hide()
        {           
            Invoke(new MethodInvoker(() =>
                {
                    Visible = false;
                    collabPanel.BackColor = Color.DarkGray;
                    controlButton.Visible = false;
                    uncontrolButton.Visible = false;
                    controlsPart.Visible = false;
                }
            ));
        }

        /// <summary>
        /// Runs the click handler on the calling thread with null arguments, which the handler
        /// ignores. Because the handler changes controls, this must be called on the form's thread.
        /// </summary>
        void ICollaborationPreview.ShareApplication()
        {
            this.shareButton_Click(null, null);
        }

        /// <summary>
        /// Like ShareApplication, this runs the handler directly on the calling thread.
        /// </summary>
        void ICollaborationPreview.UnshareApplication()
        {
            this.unshareButton_Click(null, null);
        }

        /// <summary>
        /// Uses BeginInvoke, so it returns without waiting. It empties both working lists and
        /// arrays and hides the participant controls. The selection fields and the share buttons
        /// are left as they are.
        /// </summary>
        void ICollaborationPreview.Clean()
        {
            BeginInvoke(new MethodInvoker(() =>
            {
                lock (updatingApplications)
                {
                    if (appList.Count > 0) appList.Clear();
                    sharingApplications = false;
                    this.applications = null;
                }
                lock (updatingParticipants)
                {
                    if (parList.Count > 0) parList.Clear();
                    this.participants = null;
                }
                controlButton.Visible = false;
                uncontrolButton.Visible = false;
                controlsPart.Visible = false;
            }
            ));
        }

        /// <summary>
        /// Invoke blocks the caller until the update has run on the form's thread. The same holds
        /// for the three wrappers below.
        /// </summary>
        void ICollaborationPreview.UpdateParticipants(Participant[] participants, int selectedId, int selectedConf)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                UpdateParticipants(participants, selectedId, selectedConf);
            }
             ));
        }

        void ICollaborationPreview.UpdateApplications(Application[] applications, int selectedId, int selectedInd)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                UpdateApplications(applications, selectedId, selectedInd);
            }
             ));
        }

        void ICollaborationPreview.setControlParticipant(int selectedId, int selectedConf)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                setControlParticipant(selectedId, selectedConf);
            }
             ));
        }

        void ICollaborationPreview.RefreshBitmaps()
        {
            this.Invoke(new MethodInvoker(() => 
            {
                RefreshBitmaps();
            }
             ));
        }

        /// <summary>
        /// Called from the constructor on the constructing thread. It sets the five visible texts
        /// from translation keys.
        /// </summary>
        void ICollaborationPreview.LoadLanguage()
        {
            this.shareButton.Text = this.Translator.translateString("collabShareApp");
            this.unshareButton.Text = this.Translator.translateString("collabUnshareApp");
            this.controlButton.Text = this.Translator.translateString("collabGiveControl");
            this.uncontrolButton.Text = this.Translator.translateString("collabRemoveControl");
            this.Text = this.Translator.translateString("collabAppSharing");
        }

        #endregion

        /// <summary>
        /// Linear search for the SenderId and Conference pair in participants. It returns -1 when
        /// the pair is absent or the array is null. Callers use it after reordering, so the index
        /// also fits participantSelector.
        /// </summary>
        private int GetSelectedParticipantIndex(int selectedId, int selectedConf)
        {
            if (this.participants != null)
            {
                for (int i = 0; i < this.participants.Length; i++)
                {
                    if (this.participants[i].SenderId == selectedId && this.participants[i].Conference == selectedConf) return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search over applications, matching Hwnd and is_desktop. It returns -1 when there is
        /// no match or the array is null.
        /// </summary>
        private int GetSelectedApplicationIndex(int selectedId, int selectedInd)
        {
            if (this.applications != null)
            {
                for (int i = 0; i < this.applications.Length; i++) 
                {
                    if (this.applications[i].Hwnd == selectedId && this.applications[i].is_desktop == selectedInd) return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Requests the two bitmaps for the current selection, which differ only in the last
        /// argument, 0 or 1. It does this only while a user is attached.
        /// </summary>
        private void RefreshBitmaps()
        {
            lock (updatingApplications)
            {
                if (this.userPreview != null)
                {
                    CollaborationDll.GetApplicationBitmap(this.selectedApplicationHwnd, this.selectedApplicationHwndInd, 0);
                    CollaborationDll.GetApplicationBitmap(this.selectedApplicationHwnd, this.selectedApplicationHwndInd, 1);
                }
            }
        }

        /// <summary>
        /// Rebuilds applications and applicationSelector so that shared entries come first in
        /// appList order, followed by unshared ones in their old order. It keeps the same
        /// application selected. Example: for [A,B,C] with C selected and appList [C], the result
        /// is [C,A,B] with index 0 selected.
        /// </summary>
        private void rearrange_list(bool bitmaps)
        {
            // The first pass clears every shared flag and marks the entry at the combo's current
            // index as selected. An index of -1 marks none.
            int i = 0;
            int selected_id = applicationSelector.SelectedIndex;
            int id = applicationSelector.SelectedIndex;
            applicationSelector.Items.Clear();
            foreach (Application app in this.applications)
            {
                app.shared = false;
                if (i == selected_id) app.selected = true;
                else app.selected = false;
                i++;
            }
            // i now equals applications.Length, so the new array has the same size.
            Application[] new_applications = new Application[i];
            i = 0;
            foreach (Application app_curent in appList)
            {
                // The break lets each appList entry place at most one application, and those it
                // places get shared set to true so the second pass skips them.
                foreach (Application app in this.applications)
                {
                    if (app.Hwnd == app_curent.Hwnd && app.is_desktop == app_curent.is_desktop)
                    {
                        string tempText = String.IsNullOrWhiteSpace(app.FriendlyName) ? "Unknown" : app.FriendlyName;
                        applicationSelector.Items.Add(tempText);
                        app.shared = true;
                        if (app.selected) id = i;
                        new_applications[i++] = app;
                        break;
                    }
                }
            }
            foreach (Application app in this.applications)
            {
                if (!app.shared)
                {
                    string tempText = String.IsNullOrWhiteSpace(app.FriendlyName) ? "Unknown" : app.FriendlyName;
                    applicationSelector.Items.Add(tempText);
                    if (app.selected) id = i;
                    new_applications[i++] = app;
                }
            }

            this.applications = new_applications;
            // id stays -1 only when nothing was selected. UpdateApplications clears the items
            // first, which gives exactly that case, so the fallback is entry 0.
            if (id < 0) id = 0;
            if (applicationSelector.Items.Count > 0)
            {
                // Setting SelectedIndex raises SelectedIndexChanged, which updates the selection
                // and requests bitmaps when the key pair differs.
                applicationSelector.SelectedIndex = id;
            }
            // This path reads the selection back from the combo after reordering, so it needs at
            // least one item.
            if (bitmaps)
            {
                this.selectedApplicationHwnd = this.applications[applicationSelector.SelectedIndex].Hwnd;
                this.selectedApplicationHwndInd = this.applications[applicationSelector.SelectedIndex].is_desktop;
                CollaborationDll.GetApplicationBitmap(this.selectedApplicationHwnd, this.selectedApplicationHwndInd, 0);
                CollaborationDll.GetApplicationBitmap(this.selectedApplicationHwnd, this.selectedApplicationHwndInd, 1);
            }
        }

        /// <summary>
        /// Same reordering as rearrange_list, using the Control flag in place of shared.
        /// Participants that hold control come first in parList order, and the previous selection
        /// is kept.
        /// </summary>
        private void rearrange_participant_list()
        {
            int i = 0;
            int selected_id = participantSelector.SelectedIndex;
            int id = participantSelector.SelectedIndex;
            participantSelector.Items.Clear();
            foreach (Participant par in this.participants)
            {
                par.Control = false;
                if (i == selected_id)
                {
                    par.selected = true;
                }
                else par.selected = false;
                i++;
            }
            Participant[] new_participants = new Participant[i];
            i = 0;
            foreach (Participant par_curent in parList)
            {
                foreach (Participant par in this.participants)
                {
                    if (par.SenderId == par_curent.SenderId && par.Conference == par_curent.Conference)
                    {
                        string tempText = String.IsNullOrWhiteSpace(par.SenderName) ? "Unknown" : par.SenderName;
                        participantSelector.Items.Add(tempText);
                        par.Control = true;
                        if (par.selected) id = i;
                        new_participants[i++] = par;
                        break;
                    }
                }
            }
            foreach (Participant par in this.participants)
            {
                if (!par.Control)
                {
                    string tempText = String.IsNullOrWhiteSpace(par.SenderName) ? "Unknown" : par.SenderName;
                    participantSelector.Items.Add(tempText);
                    if (par.selected) id = i;
                    new_participants[i++] = par;
                }
            }

            this.participants = new_participants;
            if (id < 0) id = 0;
            if (participantSelector.Items.Count > 0)
            {
                participantSelector.SelectedIndex = id;
            }
        }

        /// <summary>
        /// Replaces the offered participants and drops parList entries that are no longer offered.
        /// It reorders the list, picks the requested pair or the first entry, and sets the buttons.
        /// Control is only offered while at least one application is shared.
        /// </summary>
        public void UpdateParticipants(Participant[] participants, int selectedId, int selectedConf)
        {
            lock (updatingParticipants)
            {
                this.participants = participants;
                bool found;
                participantSelector.Items.Clear();
                int new_id;
                // The selection stays 0/0 when the else branch runs.
                this.selectedParticipantId = 0;
                this.selectedParticipantConf = 0;
                if (participants != null && participants.Length > 0 && appList.Count > 0)
                {
                    // Iterates over a copy because parList is changed inside the loop.
                    List<Participant> new_parList = new List<Participant>(this.parList);
                    foreach (Participant control_par in new_parList)
                    {
                        found = false;
                        foreach (Participant par in participants)
                        {
                            if (par.SenderId == control_par.SenderId && par.Conference == control_par.Conference)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            parList.RemoveAll(p => (p.SenderId == control_par.SenderId && p.Conference == control_par.Conference));
                            if (parList.Count == 0)
                            {
                                uncontrolButton.Visible = false;
                                controlButton.Visible = true;
                                // Once parList is empty there is nothing left to compare, so the
                                // loop stops.
                                break;
                            }
                        }
                    }
                    rearrange_participant_list();
                    new_id = this.GetSelectedParticipantIndex(selectedId, selectedConf);
                    // Falls back to the first entry. The branch condition guarantees at least one
                    // participant, so index 0 is valid.
                    if (new_id == -1) new_id = 0;
                    if (participantSelector.Items.Count > 0)
                    {
                        participantSelector.SelectedIndex = new_id;
                    }
                    // Assigned directly because setting SelectedIndex to the index it already has
                    // raises no event. After rearrange has set index 0, choosing new_id 0 would
                    // otherwise leave the fields unset.
                    this.selectedParticipantId = this.participants[new_id].SenderId;
                    this.selectedParticipantConf = this.participants[new_id].Conference;
                    if (parList.Count == 0)
                    {
                        controlsPart.Visible = true;
                        controlButton.Visible = true;
                        uncontrolButton.Visible = false;
                    }
                }
                else
                {
                    // Without shared applications or participants, control is taken back from
                    // every holder through userPreview, which therefore must be set whenever
                    // parList is not empty.
                    if (parList.Count > 0)
                    {
                        foreach (Participant par in parList)
                        {
                            this.userPreview.takeControlParticipant(par.SenderId, par.Conference);
                        }
                        parList.Clear();
                    }
                    // An empty array is stored as null, so Show and Update treat it as having no
                    // participants.
                    if (this.participants != null && this.participants.Length == 0) this.participants = null;
                    controlsPart.Visible = false;
                    controlButton.Visible = false;
                    uncontrolButton.Visible = false;
                }
            }
        }

        /// <summary>
        /// Replaces the offered applications, drops shared entries that disappeared, reorders,
        /// selects the requested Hwnd and is_desktop pair or the first entry, and requests its
        /// bitmaps. The third parameter is compared with is_desktop.
        /// </summary>
        public void UpdateApplications(Application[] applications, int selectedId, int selectedConf)
        {
            lock (updatingApplications)
            {
                this.applications = applications;

                applicationSelector.Items.Clear();
                int new_id;
                this.selectedApplicationHwnd = 0;
                this.selectedApplicationHwndInd = 0;
                if (applications != null && applications.Length > 0)
                {
                    bool found;
                    List<Application> new_appList = new List<Application>(this.appList);
                    // Iterates over a copy because appList is changed inside the loop.
                    foreach (Application control_app in new_appList)
                    {
                        found = false;
                        foreach (Application app in applications)
                        {
                            if (app.Hwnd == control_app.Hwnd && app.is_desktop == control_app.is_desktop)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            appList.Remove(control_app);
                            // When the last shared application disappears, Share is offered again
                            // and the sharing flag is cleared.
                            if (appList.Count == 0)
                            {
                                unshareButton.Visible = false;
                                shareButton.Visible = true;
                                sharingApplications = false;
                                break;
                            }
                        }
                    }
                    rearrange_list(false);
                    new_id = this.GetSelectedApplicationIndex(selectedId, selectedConf);
                    if (new_id == -1) new_id = 0;
                    if (applicationSelector.Items.Count > 0)
                    {
                        applicationSelector.SelectedIndex = new_id;
                    }
                    // The bitmaps are requested for the chosen entry before the selection fields
                    // are updated.
                    CollaborationDll.GetApplicationBitmap(this.applications[new_id].Hwnd,
                                                       this.applications[new_id].is_desktop, 0);
                    CollaborationDll.GetApplicationBitmap(this.applications[new_id].Hwnd,
                                                       this.applications[new_id].is_desktop, 1);
                    this.selectedApplicationHwnd = this.applications[new_id].Hwnd;
                    this.selectedApplicationHwndInd = this.applications[new_id].is_desktop;
                    // With nothing shared, Share is offered for the selection.
                    if (appList.Count == 0)
                    {
                        shareButton.Visible = true;
                        unshareButton.Visible = false;
                    }
                }
                else
                {
                    // With no applications offered, every shared entry is forgotten and both share
                    // buttons are hidden.
                    if (appList.Count > 0)
                    {
                        appList.Clear();
                    }
                    shareButton.Visible = false;
                    unshareButton.Visible = false;
                }
            }
        }

        /// <summary>
        /// Asks the user object to start sharing the selection, records it in appList and reorders
        /// it to the top. rearrange_list(true) then rereads the selection from the combo and
        /// requests its bitmaps.
        /// </summary>
        private void shareButton_Click(object sender, EventArgs e)
        {
            lock (updatingApplications)
            {
                this.userPreview.startSharingApplication(selectedApplicationHwnd, selectedApplicationHwndInd, false);
                // The entry carries an empty name; only Hwnd and is_desktop are used for matching.
                // An application already shared is not added a second time.
                Application app = new Application(selectedApplicationHwnd, "", selectedApplicationHwndInd);
                if (!this.appList.Exists(a => a.Hwnd == app.Hwnd && a.is_desktop == app.is_desktop))
                    this.appList.Add(app);
                rearrange_list(true);
                shareButton.Visible = false;
                unshareButton.Visible = true;
                sharingApplications = true;
            }
        }

        /// <summary>
        /// Stops sharing the selected application and removes every appList entry with its key
        /// pair. After the reorder the selection is read again. The flag clears only when nothing
        /// is left shared.
        /// </summary>
        private void unshareButton_Click(object sender, EventArgs e)
        {
            lock (updatingApplications)
            {
                this.userPreview.stopSharingApplication(selectedApplicationHwnd, selectedApplicationHwndInd);
                appList.RemoveAll(app => (app.Hwnd == selectedApplicationHwnd  && app.is_desktop == selectedApplicationHwndInd));
                rearrange_list(true);
                unshareButton.Visible = false;
                shareButton.Visible = true;
                if (appList.Count == 0) sharingApplications = false;
            }
        }
        /// <summary>
        /// Draws applicationSelector items, showing shared applications in red and others in black
        /// on white. It reads applications[e.Index], which relies on the order set by
        /// rearrange_list. An index of -1 means there is no item to draw.
        /// </summary>
        private void comboBox1_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0) return;

            // A new Font is created on every draw and disposed after it.
            Font font = new Font("Microsoft Sans Serif", 8);
            Brush brush = Brushes.Black;
            if (this.applications != null && this.applications.Length > e.Index)
            {
                string text = this.applications[e.Index].FriendlyName;
                if (this.applications[e.Index].shared) brush = Brushes.Red;
                e.DrawBackground();
                e.Graphics.FillRectangle(Brushes.White, e.Bounds);
                e.Graphics.DrawString(text, font, brush, e.Bounds);
                e.DrawFocusRectangle();
            }
            font.Dispose();
        }

        /// <summary>
        /// Records control given through the caller rather than the button. It replaces any
        /// existing entry for the pair, so there is one per participant. It runs only when
        /// participants are offered.
        /// </summary>
        private void setControlParticipant(int id, int conf)
        {
            lock (updatingParticipants)
            {
                if (this.participants != null && this.participants.Length > 0)
                {
                    parList.RemoveAll(p => (p.SenderId == id && p.Conference == conf));
                    Participant par = new Participant("", id, conf);
                    parList.Add(par);
                    rearrange_participant_list();
                    // Remove Control appears only if the controlling participant is the one
                    // selected; otherwise someone else holds control and both buttons hide.
                    if (id == this.selectedParticipantId && conf == this.selectedParticipantConf)
                    {
                        controlButton.Visible = false;
                        uncontrolButton.Visible = true;
                    }
                    else
                    {
                        controlButton.Visible = false;
                        uncontrolButton.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gives control to the selected participant, records it and moves it to the top of the
        /// selector.
        /// </summary>
        private void controlButton_Click(object sender, EventArgs e)
        {
            lock (updatingParticipants)
            {
                this.userPreview.giveControlParticipant(selectedParticipantId, selectedParticipantConf);
                Participant par = new Participant("", selectedParticipantId, selectedParticipantConf);               
                parList.Add(par);
                rearrange_participant_list();
                controlButton.Visible = false;
                uncontrolButton.Visible = true;
            }
        }

        /// <summary>
        /// Takes control back from the selected participant, removes all of its parList entries and
        /// offers Give Control again.
        /// </summary>
        private void uncontrolButton_Click(object sender, EventArgs e)
        {
            lock (updatingParticipants)
            {
                this.userPreview.takeControlParticipant(selectedParticipantId, selectedParticipantConf);
                parList.RemoveAll(p => (p.SenderId == selectedParticipantId && p.Conference == selectedParticipantConf));
                rearrange_participant_list();
                uncontrolButton.Visible = false;
                controlButton.Visible = true;
            }
        }

        /// <summary>
        /// When the selected key pair changes, stores it and applies the same three control-button
        /// states as Show. The selection is then reported to the user object even when the index is
        /// out of range or unchanged.
        /// </summary>
        private void participantSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selown = this.participantSelector.SelectedIndex;
            if (this.participants != null && selown >= 0 && selown < this.participants.Length)
            {
                if (this.selectedParticipantId != this.participants[selown].SenderId || this.selectedParticipantConf != this.participants[selown].Conference)
                {
                    bool found = false;
                    this.selectedParticipantId = this.participants[selown].SenderId;
                    this.selectedParticipantConf = this.participants[selown].Conference;
                    foreach (Participant par in parList)
                    {
                        if (par.SenderId == this.selectedParticipantId && par.Conference == this.selectedParticipantConf)
                        {
                            uncontrolButton.Visible = true;
                            controlButton.Visible = false;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (parList.Count != 0)
                        {
                            uncontrolButton.Visible = false;
                            controlButton.Visible = false;
                        }
                        else
                        {
                            uncontrolButton.Visible = false;
                            controlButton.Visible = true;
                        }
                    }
                }
            }
            lock (updatingParticipants)
            {
                if (this.userPreview != null)
                {
                    this.userPreview.updateParticipantId(this.selectedParticipantId, this.selectedParticipantConf);
                }
            }
        }

        /// <summary>
        /// When the selected key pair changes, stores it, refreshes the share buttons if sharing is
        /// active, and requests bitmaps and reports the id while a user is attached.
        /// </summary>
        private void applicationSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selnewApp = this.applicationSelector.SelectedIndex;
            if (this.applications != null && selnewApp >= 0 && selnewApp < this.applications.Length)
            {
                if (this.selectedApplicationHwnd != this.applications[selnewApp].Hwnd || this.selectedApplicationHwndInd != this.applications[selnewApp].is_desktop)
                {
                    this.selectedApplicationHwnd = this.applications[selnewApp].Hwnd;
                    this.selectedApplicationHwndInd = this.applications[selnewApp].is_desktop;
                    if (sharingApplications)
                    {
                        bool found = false;
                        bool found_temp = false;
                        foreach (Application app in appList)
                        {
                            if (app.Hwnd == this.selectedApplicationHwnd && app.is_desktop == this.selectedApplicationHwndInd)
                            {
                                unshareButton.Visible = true;
                                shareButton.Visible = false;
                                found = true;
                                break;
                            }
                            if (app.Hwnd == 0) found_temp = true;
                        }
                        if (!found)
                        {
                            // Besides the rules in Show, a selected Hwnd of 0 also hides both
                            // buttons while anything is shared.
                            if (appList.Count != 0 && (found_temp || this.selectedApplicationHwnd == 0))
                            {
                                unshareButton.Visible = false;
                                shareButton.Visible = false;
                            }
                            else
                            {
                                unshareButton.Visible = false;
                                shareButton.Visible = true;
                            }
                        }
                    }
                    lock (updatingApplications)
                    {
                        if (this.userPreview != null)
                        {
                            CollaborationDll.GetApplicationBitmap(this.selectedApplicationHwnd, this.selectedApplicationHwndInd, 0);
                            CollaborationDll.GetApplicationBitmap(this.selectedApplicationHwnd, this.selectedApplicationHwndInd, 1);
                            this.userPreview.updateApplicationId(this.selectedApplicationHwnd, this.selectedApplicationHwndInd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a user is attached, a user close only minimizes the form. Closes for other
        /// reasons, or after ICollaborationPreview.Close has cleared userPreview, go ahead.
        /// </summary>
        private void CollaborationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && this.userPreview != null)
            {
                this.WindowState = FormWindowState.Minimized;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Wired to both LocationChanged and SizeChanged. Restoring from minimized is detected by
        /// comparing with the remembered state, and on restore the bitmaps are requested again.
        /// </summary>
        private void CollaborationForm_LocationOrSizeChanged(object sender, EventArgs e)
        {
            //http://stackoverflow.com/questions/2533206/c-net-cant-detect-maximize-in-resize-event
            if (OldWindowState == FormWindowState.Minimized && this.WindowState == FormWindowState.Normal)
            {
                lock (updatingApplications)
                {
                    if (this.userPreview != null)
                    {
                        CollaborationDll.GetApplicationBitmap(this.selectedApplicationHwnd, this.selectedApplicationHwndInd, 0);
                        CollaborationDll.GetApplicationBitmap(this.selectedApplicationHwnd, this.selectedApplicationHwndInd, 1);
                    }
                }
            }
            // Updated on every event, so only the change from Minimized to Normal triggers the
            // refresh.
            OldWindowState = this.WindowState;
        }
    }
}
