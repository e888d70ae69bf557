/*
 * Lets the local user pick an application window or the desktop to share, shows a thumbnail of the
 * chosen item, and picks a conference participant to hand remote control to. Backend calls arrive
 * through the ICollaborationPreview members. Most of these marshal onto the UI thread with Invoke
 * and run a private worker, which edits shared state under one of two binary semaphores: one for
 * applications, one for participants. Two hosted WPF controls hold the combos and the
 * share/unshare and control/uncontrol button pairs, and the form flips their visibility and
 * enabled state after each change. rearrange_list and rearrange_participant_list rebuild each list
 * with shared or controlling entries first, keeping the applications and participants arrays in
 * the same order as the combo items so a combo index maps straight to an array entry. Entries are
 * matched by the pair (Hwnd, is_desktop) or (SenderId, Conference) rather than by position.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows;
using System.Windows.Automation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.IO;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Drawing;
using pelvovo.RemoteMedia;
using pelvovo.Common;
using System.Diagnostics;
using Application = pelvovo.RemoteMedia.Application;

namespace myPBXwrap
{
    /// <summary>
    /// Instances are reused. A user close only minimises the window, and Show/Hide toggle
    /// visibility, so list and selection state carry over unless Hide, Clean or the unshare path
    /// resets it.
    /// </summary>
    public class ApplicationSharingForm : Form, ICollaborationPreview
    {
        /// <summary>
        /// Backend callback target. SetUser sets it and Close clears it, and thumbnail requests
        /// check it for null first. The share, unshare and control handlers call it without a
        /// check, so SetUser has to come before any button click.
        /// </summary>
        private ICollaborationPreviewUser userPreview;
        private Configuration config;
        private ITranslation Translator;
        private myAppsControl wpfAppctl;
        private myPartControl wpfPartCtl;
        /// <summary>
        /// Binary semaphores (initial and maximum count 1): this one guards the application state,
        /// the next one the participant state. A Semaphore has no owner and is not reentrant, so
        /// code that already holds one, like rearrange_list run from the click handlers, must not
        /// wait on it again. No method here waits on one while holding the other.
        /// </summary>
        private Semaphore updatingApplicationsSem = new Semaphore(1, 1);
        private Semaphore updatingParticipantsSem = new Semaphore(1, 1);
        /// <summary>
        /// Current application list. After rearrange_list it is the form's own array ordered
        /// exactly like the combo items, so combo index i refers to applications[i]. It is null
        /// before the first update and after Hide or Clean.
        /// </summary>
        private Application[] applications = null;
        /// <summary>
        /// Current participant list, ordered like the participant combo after
        /// rearrange_participant_list. UpdateParticipants turns an empty array into null.
        /// </summary>
        private Participant[] participants = null;

        /// <summary>
        /// Applications currently shared from this form, in the order sharing started. Entries are
        /// built with an empty name, so only Hwnd and is_desktop matter; rearrange_list puts these
        /// first in the combo.
        /// </summary>
        private List<Application> appList = new List<Application>();
        /// <summary>
        /// Participants given remote control, keyed by (SenderId, Conference). Names are empty
        /// here; the displayed name comes from the matching entry in participants.
        /// </summary>
        private List<Participant> partList = new List<Participant>();
        /// <summary>
        /// True while at least one share started here is active. When set, rearrange_list inserts a
        /// blank row after the shared entries. The application button logic in Show, Update and
        /// SelectedIndexChanged runs only while it is set.
        /// </summary>
        private bool sharingApplications = false;
        /// <summary>
        /// Combo index of the selected application, or -1. rearrange_list recomputes it after every
        /// rebuild because entries move.
        /// </summary>
        private int selectedApplicationInd;
        /// <summary>
        /// Together with selectedApplicationIsDesktop this identifies the selection, since a desktop
        /// and a window can share an Hwnd. A value of -1 means nothing is selected.
        /// </summary>
        private int selectedApplicationHwnd;
        /// <summary>
        /// is_desktop value of the selected application, -1 when nothing is selected; always
        /// compared together with selectedApplicationHwnd.
        /// </summary>
        private int selectedApplicationIsDesktop;
        /// <summary>
        /// Participant selection: combo index, SenderId and Conference, each -1 when nothing is
        /// selected. Id and conference are compared as a pair because the same sender can appear in
        /// more than one conference.
        /// </summary>
        private int selectedParticipantInd;
        private int selectedParticipantId;
        private int selectedParticipantConf;
        /// <summary>
        /// One-shot flag. unshareButton_Click sets it before invalidating the thumbnail panel. The
        /// next collabPanel_Paint consumes it, drawing pBitmap over the old thumbnail and clearing
        /// the flag.
        /// </summary>
        private bool clean_bitmap = false;
        /// <summary>
        /// Snapshot of the thumbnail panel taken on its first bordered paint and never refreshed
        /// afterwards; used to blank the panel when clean_bitmap is set.
        /// </summary>
        private Bitmap pBitmap;
        private ITrace Trace { get; set; }

        /// <summary> original form_w x form_h size before scaled </summary>
        private int form_w = 380, form_h = 356;
        /// <summary>
        /// Heading labels above the application and participant lists; their texts come from
        /// LoadLanguage.
        /// </summary>
        private System.Windows.Forms.Label appTextBox;
        private System.Windows.Forms.Label partTextBox;

        /// <summary>
        /// Creats a new ApplicationSharingForm form with a thumbnail of the currently sharing application/desktop and a list  of all available applications/desktop and participants.
        /// The application/desktop/participant can be changed by selecting her/him in the list.
        /// If the webcam/desktop/application/participant is being shared a button below the list allows the user to stop the sharing.
        /// If no webcam/desktop/application/participant is being shared a button below the list allows the user to start to share it.
        /// </summary>
        /// <param name="config">contains the current configuration</param>
        /// <param name="translator">the interface to the translation system</param>
        public ApplicationSharingForm(Configuration config, ITranslation translator, ITrace trace)
        {
            // InitializeComponent must run first. It creates the labels and the thumbnail panel
            // that the layout code and LoadLanguage use, and sets ClientSize to the 380x356
            // reference size.
            InitializeComponent();
            Trace = trace;
            this.Translator = translator;
            this.config = config;
            this.userPreview = null;
            this.applications = null;
            selectedApplicationInd = -1;
            selectedParticipantInd = -1;

            // Design-time size and positions of the two ElementHosts at the reference size. They
            // are scaled up proportionally only when the client area is larger. Multiplying before
            // dividing keeps integer truncation to under one pixel; a smaller client area keeps
            // these values.
            int app_width = 350;
            int app_height = 25;
            int app_box_x = 15;
            int app_box_y_app = 31;
            int app_box_y_part = 321;
            System.Windows.Forms.Integration.ElementHost appListHost, participantListHost;

            // Example: a client width of 570 gives app_width 350*570/380 = 525 and app_box_x
            // 15*570/380 = 22 (22.5 truncated).
            if (ClientSize.Width > form_w)
            {
                app_width = app_width * ClientSize.Width / form_w;
                app_box_x = app_box_x * ClientSize.Width / form_w;
            }
            // Example: a client height of 534 gives host height 25*534/356 = 37, the application
            // host y 31*534/356 = 46 and the participant host y 321*534/356 = 481.
            if (ClientSize.Height > form_h)
            {
                app_height = app_height * ClientSize.Height / form_h;
                app_box_y_app = app_box_y_app * ClientSize.Height / form_h;
                app_box_y_part = app_box_y_part * ClientSize.Height / form_h;
            }
            // create the Application List WPF control
            appListHost = new System.Windows.Forms.Integration.ElementHost();
            appListHost.Size = new System.Drawing.Size(app_width, app_height);
            appListHost.Location = new System.Drawing.Point(app_box_x, app_box_y_app);
            // Both WPF controls get the trace and this form. The form then reaches their combos
            // and buttons directly through their public members.
            wpfAppctl = new myAppsControl(trace, this);
            appListHost.Child = wpfAppctl;

            this.Controls.Add(appListHost);

            // create the Participant List WPF control
            participantListHost = new System.Windows.Forms.Integration.ElementHost();
            participantListHost.Size = new System.Drawing.Size(app_width, app_height);
            participantListHost.Location = new System.Drawing.Point(app_box_x, app_box_y_part);
            wpfPartCtl = new myPartControl(trace, this);
            participantListHost.Child = wpfPartCtl;

            this.Controls.Add(participantListHost);

            // get the handle, so the ElementHost WPF control can interact
            this.Visible = true;
            // Invoke, BeginInvoke and the hosted WPF children need a window handle. Setting
            // Visible creates it, this loop polls every 10 ms until IsHandleCreated is true, and
            // the form is hidden again so it only appears when Show is called.
            while(!this.IsHandleCreated)
            {
                System.Threading.Thread.Sleep(10);
            }
            this.Visible = false;

            // change the style of the button to control the application selected
            wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
            wpfPartCtl.myControlButton.IsEnabled = false;
            wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
            wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
            wpfPartCtl.myUncontrolButton.IsEnabled = true;
            wpfPartCtl.myUncontrolButton.Foreground = System.Windows.Media.Brushes.White;

            // change the style of the button to share the application selected
            wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
            wpfAppctl.myShareButton.IsEnabled = false;
            wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
            wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
            wpfAppctl.myUnshareButton.IsEnabled = true;
            wpfAppctl.myUnshareButton.Foreground = System.Windows.Media.Brushes.White;

            ((ICollaborationPreview)this).LoadLanguage();

            // Every selection field is set to -1 once the UI is built. -1 means nothing is
            // selected because Hwnd 0 is a real value used for desktop entries, so leaving the
            // default 0 could match one.
            selectedApplicationInd = -1;
            selectedApplicationHwnd = -1;
            selectedApplicationIsDesktop = -1;
            selectedParticipantInd = -1;
            selectedParticipantId = -1;
            selectedParticipantConf = -1;
        }

        /// <summary>
        /// Called to get the window handles of the thumbnail preview.
        /// </summary>
        /// <param name="previewHandle">handle of the preview window.</param>
        /// <param name="collabHandle0">handle of the smaller thumbnails. Default is 0 and therefore not used.</param>
        /// <param name="collabHandle1">handle of the larger thumbnail</param>
        void ICollaborationPreview.GetHandles(out IntPtr previewHandle, out IntPtr collabHandle0, out IntPtr collabHandle1)
        {
            // The form's own handle is the preview window and the thumbnail panel is the only
            // rendering target; the small-thumbnail handle is always reported as zero.
            previewHandle = Handle;
            collabHandle0 = IntPtr.Zero;
            collabHandle1 = this.collabThumbPanel.Handle;
        }

        /// <summary>
        /// Closes the thumbnail preview window.
        /// </summary>
        void ICollaborationPreview.Close()
        {
            // Runs synchronously on the UI thread. userPreview is cleared before closing, so
            // thumbnail requests made afterwards skip the backend.
            Invoke(new MethodInvoker(delegate
            {
                userPreview = null;
                Close();
            }));
        }

        /// <summary>
        /// Shows  the thumbnail preview window.
        /// </summary>
        /// <param name="connected">indicates if preview is showing camera.</param>
        void ICollaborationPreview.Show(Boolean connected)
        {
            // Makes the form visible with a dark grey thumbnail background, then sets both button
            // pairs. When connected it applies the same rules as ICollaborationPreview.Update.
            // When not connected, Share and Control are shown disabled and grey and their
            // counterparts collapsed.
            Invoke(new MethodInvoker(delegate
            {
                bool control_app = false, desk_app = false;
                collabThumbPanel.BackColor = System.Drawing.Color.DarkGray;
                Visible = true;

                if(connected)
                {
                    // Application buttons are recomputed only when the combo has a selection and a
                    // share is active. Unshare appears when the selected (Hwnd, is_desktop) pair
                    // is in appList.
                    if ((wpfAppctl.myCombo.SelectedIndex != -1) && sharingApplications)
                    {
                        // desk_app records whether a shared entry with Hwnd 0 was seen before the
                        // loop reached a match. With no match, every shared entry is checked.
                        foreach (Application app in appList)
                        {
                            if (app.Hwnd == selectedApplicationHwnd && app.is_desktop == selectedApplicationIsDesktop)
                            {
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Visible;
                                control_app = true;
                                break;
                            }
                            else if (app.Hwnd == 0)
                            {
                                desk_app = true;
                            }
                        }
                        if (!control_app)
                        {
                            // Selected item not shared: while a Hwnd-0 entry is shared, Share
                            // stays greyed for anything else. Otherwise Share is enabled only once
                            // an application list has been received.
                            if ((appList.Count != 0) && (desk_app != false))
                            {
                                wpfAppctl.myShareButton.IsEnabled = false;
                                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                                if (applications != null)
                                {
                                    wpfAppctl.myShareButton.IsEnabled = true;
                                    wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.White;
                                }
                                else
                                {
                                    wpfAppctl.myShareButton.IsEnabled = false;
                                    wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                                }
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                    // Refresh the buttons for the participant
                    // Add the control and uncontrol state
                    if (wpfPartCtl.myCombo.SelectedIndex != -1)
                    {
                        // control_app is reused for the participant check. Uncontrol appears when
                        // the selected (SenderId, Conference) pair is in partList. Otherwise
                        // Control is greyed while any participant holds control, and enabled only
                        // when nobody does and the participants array has entries.
                        control_app = false;
                        foreach (Participant part in partList)
                        {
                            if (part.SenderId == selectedParticipantId && part.Conference == selectedParticipantConf)
                            {
                                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Visible;
                                control_app = true;
                                break;
                            }
                        }
                        if (!control_app)
                        {
                            if (partList.Count != 0)
                            {
                                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfPartCtl.myControlButton.IsEnabled = false;
                                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                                if (participants != null && participants.Length > 0)
                                {
                                    wpfPartCtl.myControlButton.IsEnabled = true;
                                    wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.White;
                                }
                                else
                                {
                                    wpfPartCtl.myControlButton.IsEnabled = false;
                                    wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                                }
                                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                else    // it is not connected so the buttons must be turned off
                {
                    wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                    wpfAppctl.myShareButton.IsEnabled = false;
                    wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                    wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;

                    wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                    wpfPartCtl.myControlButton.IsEnabled = false;
                    wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                    wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }));

        }

        /// <summary>
        /// Called when the state of the preview changed. Decides which button (share or unshare/ control or uncontrol) to show.
        /// </summary>
        /// <param name="connected">indicates if preview is showing/sharing the webcam.</param>
        void ICollaborationPreview.Update(Boolean connected)
        {
            // Same button rules as Show, but it neither shows the form nor resets the thumbnail
            // background, and when not connected it leaves every button as it is.
            Trace.Trace("Update Applications, ICollaborationPreview.Update");
            Invoke(new MethodInvoker(delegate
            {
                if (connected)
                {
                    bool control_app = false, desk_app = false;
                    if ((wpfAppctl.myCombo.SelectedIndex != -1) && sharingApplications)
                    {
                        foreach(Application app in appList)
                        {
                            if (app.Hwnd == selectedApplicationHwnd && app.is_desktop == selectedApplicationIsDesktop)
                            {
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Visible;
                                control_app = true;
                                break;
                            }
                            else if(app.Hwnd == 0)
                            {
                                desk_app = true;
                            }
                        }
                        if (!control_app)
                        {
                            // Same Hwnd-0 rule as in Show: sharing the desktop greys Share for
                            // every other selection.
                            if ((appList.Count != 0) && (desk_app != false))
                            {
                                wpfAppctl.myShareButton.IsEnabled = false;
                                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                                if (applications != null)
                                {
                                    wpfAppctl.myShareButton.IsEnabled = true;
                                    wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.White;
                                }
                                else
                                {
                                    wpfAppctl.myShareButton.IsEnabled = false;
                                    wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                                }
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                    // Refresh the buttons for the participant
                    // Add the control and uncontrol state
                    if (wpfPartCtl.myCombo.SelectedIndex != -1)
                    {
                        control_app = false;
                        foreach (Participant part in partList)
                        {
                            if (part.SenderId == selectedParticipantId && part.Conference == selectedParticipantConf)
                            {
                                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Visible;
                                control_app = true;
                                break;
                            }
                        }
                        if (!control_app)
                        {
                            if (partList.Count != 0)
                            {
                                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfPartCtl.myControlButton.IsEnabled = false;
                                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                                if (participants != null && participants.Length > 0)
                                {
                                    wpfPartCtl.myControlButton.IsEnabled = true;
                                    wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.White;
                                }
                                else
                                {
                                    wpfPartCtl.myControlButton.IsEnabled = false;
                                    wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                                }
                                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                return;
            }));
        }

        /// <summary>
        /// Sets the user to interact with the backend.
        /// </summary>
        /// <param name="user">the interface to the user.</param>
        void ICollaborationPreview.SetUser(ICollaborationPreviewUser user)
        {
            userPreview = user;
        }

        /// <summary>
        /// Refreshes the UI of the thumbnail preview form.
        /// </summary>
        void ICollaborationPreview.Refresh()
        {
            // Calls Form.Refresh directly, without marshalling onto the UI thread as most members
            // here do.
            Refresh();
        }

        /// <summary>
        /// Activates  the thumbnail preview window.
        /// </summary>
        void ICollaborationPreview.Activate()
        {
            // Restores a minimised window and activates it. Setting TopMost on and then off raises
            // the window above others without leaving it topmost.
            Invoke(new MethodInvoker(delegate
            {
                if (this.WindowState == FormWindowState.Minimized)
                {
                    this.WindowState = FormWindowState.Normal;
                }
                Activate();
                TopMost = true;
                TopMost = false;
                Focus();
                return;
            }));
        }

        /// <summary>
        /// Hides the thumbnail preview window.
        /// </summary>
        void ICollaborationPreview.Hide()
        {
            // Hides the window and empties both lists so the next Show starts blank. The combos
            // get new empty item collections, the prompt text box becomes visible again, the
            // selection is cleared and both button pairs collapse. sharingApplications and the
            // stored selection fields are left unchanged; Clean resets those.
            Invoke(new MethodInvoker(delegate
            {
                Visible = false;
                collabThumbPanel.BackColor = System.Drawing.Color.DarkGray;

                updatingApplicationsSem.WaitOne();
                // be sure to update the lists so when we call for showing better for -complete situation-
                wpfAppctl.myCombo.ItemsSource = new ObservableCollection<myItemData>();
                appList.Clear();
                applications = null;
                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Collapsed;
                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                // PART_EditableTextBox is the combo template's text box that carries the
                // translated prompt; making it visible shows the prompt while nothing is selected.
                var tb = wpfAppctl.myCombo.Template.FindName("PART_EditableTextBox", wpfAppctl.myCombo) as System.Windows.Controls.TextBox;
                tb.Visibility = System.Windows.Visibility.Visible;
                wpfAppctl.myCombo.SelectedIndex = -1;
                updatingApplicationsSem.Release();

                updatingParticipantsSem.WaitOne();
                // be sure to update the lists so when we call for showing better for -complete situation-
                wpfPartCtl.myCombo.ItemsSource = new ObservableCollection<myPartData>();
                partList.Clear();
                participants = null;
                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Collapsed;
                tb = wpfPartCtl.myCombo.Template.FindName("PART_EditableTextBox", wpfPartCtl.myCombo) as System.Windows.Controls.TextBox;
                tb.Visibility = System.Windows.Visibility.Visible;
                wpfPartCtl.myCombo.SelectedIndex = -1;
                updatingParticipantsSem.Release();

            }));
        }

        /// <summary>
        /// Invalidates the thumbnail image (black screen).
        /// </summary>
        void ICollaborationPreview.Clean()
        {
            // Queued with BeginInvoke, so the caller returns before the reset runs. It clears the
            // shared and controlled lists, both arrays and all selection fields, ends sharing and
            // collapses both button pairs. The combo items and the thumbnail panel are not touched
            // here.
            BeginInvoke(new MethodInvoker(delegate
            {
                // stop sharing all the applications/desktops
                updatingApplicationsSem.WaitOne();
                if (appList.Count > 0) appList.Clear();
                sharingApplications = false;
                applications = null;
                selectedApplicationInd = -1;
                selectedApplicationHwnd = -1;
                selectedApplicationIsDesktop = -1;
                updatingApplicationsSem.Release();
                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Collapsed;
                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;

                updatingParticipantsSem.WaitOne();
                // give back control to the user
                if (partList.Count > 0) partList.Clear();
                participants = null;
                selectedParticipantInd = -1;
                selectedParticipantId = -1;
                selectedParticipantConf = -1;
                updatingParticipantsSem.Release();
                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Collapsed;
                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }));
        }

        /// <summary>
        /// Updates the list of available participants.
        /// </summary>
        /// <param name="participants">the participants that are currently available.</param>
        /// <param name="selectedIndex">the participant that is currently selected.</param>
        void ICollaborationPreview.UpdateParticipants(Participant[] participants, int selectedIndex, int selectedId, int selectedConf)
        {
            // Blocks the calling thread until the UI thread has rebuilt the participant list.
            Invoke(new MethodInvoker(delegate
         {
             UpdateParticipants(participants, selectedIndex, selectedId, selectedConf);
             return;
         }));
        }

        /// <summary>
        /// Updates the list of available applications. There are functions to update the participant remote controls, we have to differentiate them.
        /// </summary>
        /// <param name="applications">the applications that are currently shared.</param>
        /// <param name="selectedIndex">the applications that are currently selected.</param>
        void ICollaborationPreview.UpdateApplications(Application[] applications, int selectedIndex, int selectedId, int selectedInd)
        {
            // Blocks the calling thread until the UI thread has pruned the shared list and rebuilt
            // the application combo; the selection arguments are passed straight through.
            Invoke(new MethodInvoker(delegate
            {
                UpdateApplications(applications, selectedIndex, selectedId, selectedInd);
                return;
            }));
        }

        /// <summary>
        /// Change the control from the participant selected.
        /// </summary>
        /// <param name="selectedId">the uid from the participant selected.</param>
        /// <param name="selectedConf">the uid from the conference participating.</param>
        void ICollaborationPreview.setControlParticipant(int selectedId, int selectedConf)
        {
            // Lets the backend record that the (selectedId, selectedConf) participant holds
            // control, applied on the UI thread.
            Invoke(new MethodInvoker(delegate
            {
                setControlParticipant(selectedId, selectedConf);
                return;
            }));
        }

        /// <summary>
        /// Refreshes the bitmaps available in the list of applications.
        /// </summary>
        void ICollaborationPreview.RefreshBitmaps()
        {
            Invoke(new MethodInvoker(delegate
            {
                RefreshBitmaps();
                return;
            }));
        }

        /// <summary>
        /// Asks the backend to give the remote control to the selected participant.
        /// </summary>
        void ICollaborationPreview.controlButton_Click()
        {
            Invoke(new MethodInvoker(delegate
            {
                controlButton_Click();
                return;
            }));
        }

        /// <summary>
        /// Asks the backend to take the remote control back from the selected participant.
        /// </summary>
        void ICollaborationPreview.uncontrolButton_Click()
        {
            Invoke(new MethodInvoker(delegate
            {
                uncontrolButton_Click();
                return;
            }));
        }

        /// <summary>
        /// Asks the backend to start sharing the selected application/desktop.
        /// </summary>
        void ICollaborationPreview.shareButton_Click()
        {
            // Each click wrapper runs its handler synchronously on the UI thread, so the handler's
            // semaphore waits and backend calls happen there while the caller waits.
            Invoke(new MethodInvoker(delegate
            {
                shareButton_Click();
                return;
            }));
        }

        /// <summary>
        /// Asks the backend to start sharing the desktop for testing purposes.
        /// </summary>
        void ICollaborationPreview.testShareButton_Click()
        {
            Invoke(new MethodInvoker(delegate
            {
                testShareButton_Click();
                return;
            }));
        }

        /// <summary>
        /// Asks the backend to stop sharing the selected application/desktop.
        /// </summary>
        void ICollaborationPreview.unshareButton_Click()
        {
            Invoke(new MethodInvoker(delegate
            {
                unshareButton_Click();
                return;
            }));
        }

        /// <summary>
        /// Loads the text of the preview from translations.
        /// </summary>
        void ICollaborationPreview.LoadLanguage()
        {
            // Runs on the caller's thread without Invoke. Each combo's prompt is written into its
            // template's editable text box, which Hide and the rebuild methods make visible
            // whenever nothing is selected.
            wpfAppctl.myShareButton.Content = Translator.translateString("collabShareApp");
            wpfAppctl.myUnshareButton.Content = Translator.translateString("collabUnshareApp");
            wpfPartCtl.myControlButton.Content = Translator.translateString("collabGiveControl");
            wpfPartCtl.myUncontrolButton.Content = Translator.translateString("collabRemoveControl");
            this.Text = Translator.translateString("collabAppSharing");
            appTextBox.Text = Translator.translateString("collabShareAppMenu");
            var tb = wpfAppctl.myCombo.Template.FindName("PART_EditableTextBox", wpfAppctl.myCombo) as System.Windows.Controls.TextBox;
            tb.Text = Translator.translateString("collabShareDropdown");
            partTextBox.Text = Translator.translateString("collabLabelParticipant");
            tb = wpfPartCtl.myCombo.Template.FindName("PART_EditableTextBox", wpfPartCtl.myCombo) as System.Windows.Controls.TextBox;
            tb.Text = Translator.translateString("collabSelectParticipant");
        }

        /// <summary>
        /// Change the selection index in the combo.
        /// </summary>
        void ICollaborationPreview.SelectedIndexChanged(int index, int type)
        {
            // Type 0 goes to the application handler; any other value is treated as a participant
            // selection.
            if (type == 0)      // Application
            {
                SelectedIndexChanged(index);
            }
            else        // Participant
            {
                SelectedIndexChangedPart(index);
            }
        }

        /// <summary>
        /// Called when the close button is pressed. Minimizes the window instead of closing it.
        /// </summary>
        private void applicationSharing_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes started by the user become a minimise; other close reasons, such as
            // system shutdown or Application.Exit, let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// Draws the border of the thumbnail panel and redraws the saved bitmap when the thumbnail has to be cleaned.
        /// </summary>
        private void collabPanel_Paint(object sender, PaintEventArgs e)
        {
            // The outline is drawn at (1,1), since halfBorderWidth is 3/2 = 1 in integer division,
            // and sized client size minus 3. For example, a 348x228 client area gives a 345x225
            // rectangle, keeping the 3-pixel white pen inside the panel.
            if (collabThumbPanel.BorderStyle == BorderStyle.FixedSingle)
            {
                int borderWidth = 3;
                int halfBorderWidth = borderWidth / 2;
                using (System.Drawing.Pen borderPen = new System.Drawing.Pen(System.Drawing.Color.White, borderWidth))
                {
                    e.Graphics.DrawRectangle(borderPen, new Rectangle(halfBorderWidth, halfBorderWidth, collabThumbPanel.ClientSize.Width - borderWidth, collabThumbPanel.ClientSize.Height - borderWidth));
                }
                // The snapshot is taken once, by rendering the panel into a bitmap of its client
                // size; later paints reuse it, so it always shows the panel as it first looked.
                if (pBitmap == null)
                {
                    pBitmap = new Bitmap(collabThumbPanel.ClientSize.Width, collabThumbPanel.ClientSize.Height);
                    collabThumbPanel.DrawToBitmap(pBitmap, collabThumbPanel.ClientRectangle);
                }
            }
            // The flag is cleared even when no snapshot exists, so each blanking request affects
            // at most one paint.
            if (clean_bitmap)
            {
                if (pBitmap != null)
                {
                    // Drawn from the panel's top-left corner, so it covers the stale thumbnail.
                    e.Graphics.DrawImage(pBitmap, 0, 0);
                }
                clean_bitmap = false;
            }
        }
        #region Applications
        /// <summary>
        /// Sends the appropiate CollaborationMessage messages to the backend when selection changes in the list.
        /// </summary>
        private void SelectedIndexChanged(int index)
        {
            // Ignores indexes outside applications and a reselection of the same (Hwnd,
            // is_desktop) pair, so picking the current entry again sends no new thumbnail request.
            Trace.Trace("SelectedIndexChanged " + index + " ind=" + selectedApplicationInd + " apps="+(applications != null ? applications.Length : 0)+" sel="+selectedApplicationHwnd+" cnt="+appList.Count+" sharing="+sharingApplications);
            if ((applications != null) && (index >= 0) && (index < applications.Length))
            {
                if ((selectedApplicationHwnd != applications[index].Hwnd) || (selectedApplicationIsDesktop != applications[index].is_desktop))
                {
                    Trace.Trace("Update values! " + index + " ="+applications[index].Hwnd+" indConf="+applications[index].is_desktop);
                    selectedApplicationHwnd = applications[index].Hwnd;
                    selectedApplicationIsDesktop = applications[index].is_desktop;
                    selectedApplicationInd = index;
                    // Example: sharing the desktop (Hwnd 0) and selecting a window with Hwnd 1234
                    // finds no match but sets desk_available, so Share is greyed. Sharing Hwnd
                    // 1234 and selecting the desktop is greyed by the Hwnd-0 test. Sharing 1234
                    // and selecting 5678 enables Share.
                    if (sharingApplications)
                    {
                        bool app_available = false, desk_available = false;
                        foreach (Application app in appList)
                        {
                            if (app.Hwnd == selectedApplicationHwnd && app.is_desktop == selectedApplicationIsDesktop)
                            {
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Visible;
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Collapsed;
                                app_available = true;
                                break;
                            }
                            else if(app.Hwnd == 0)
                            {
                                desk_available = true;
                            }
                        }
                        if (!app_available)
                        {
                            if ((appList.Count != 0) && (desk_available || (selectedApplicationHwnd == 0)))
                            {
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfAppctl.myShareButton.IsEnabled = false;
                                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfAppctl.myShareButton.IsEnabled = true;
                                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.White;
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                    // Waits at most 50 ms for the application semaphore and skips the thumbnail
                    // request if it is still held; the selection fields above are updated either
                    // way. The scale factors are client size over reference size, e.g. 570/380 =
                    // 1.5.
                    if (updatingApplicationsSem.WaitOne(50))
                    {
                        if (userPreview != null)
                        {
                            CollaborationDll.GetApplicationBitmap(selectedApplicationHwnd, selectedApplicationIsDesktop, 0, (float)ClientSize.Width / form_w, (float)ClientSize.Height / form_h);
                        }
                        updatingApplicationsSem.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the bitmaps available in the list of applications.
        /// </summary>
        private void RefreshBitmaps()
        {
            // Unlike SelectedIndexChanged, this waits without a timeout. It requests the stored
            // selection's thumbnail and does nothing when no backend user is set or the combo has
            // no selection.
            Trace.Trace("RefreshBitmaps");
            updatingApplicationsSem.WaitOne();
            if ((userPreview != null) && (wpfAppctl.myCombo.SelectedIndex != -1))
            {
                CollaborationDll.GetApplicationBitmap(selectedApplicationHwnd, selectedApplicationIsDesktop, 0, (float)ClientSize.Width / form_w, (float)ClientSize.Height / form_h);
            }
            updatingApplicationsSem.Release();
        }

        /// <summary>Auxiliar function to rearrange the list of applications when the index has to be in a different position.</summary>
        /// <param name="bitmaps">tell if we have to refresch the bitmaps.</param>
        private void rearrange_list(bool bitmaps)
        {
            // Rebuilds the combo items and applications in display order. Shared entries come
            // first, in appList order, with the #fdb901 background and black text. One blank row
            // follows while sharingApplications is set, then the rest with transparent background
            // and white text. The shared and selected flags on each Application are scratch marks
            // for this pass, and every caller holds updatingApplicationsSem while it runs.
            bool selected_available = false;
            wpfAppctl.myCombo.ItemsSource = new ObservableCollection<myItemData>();
            int cnt = 0;

            // First pass: counts entries for the new array size, marks the one matching the
            // current selection and clears shared. Rows named empty_app with Hwnd 0 from an
            // earlier rebuild are skipped so the blank row is not carried over twice.
            foreach (Application app in applications)
            {
                if(!(app.FriendlyName == "empty_app" && app.Hwnd == 0))
                {
                    if (app != null)
                    {
                        app.shared = false;
                        if (app.Hwnd == selectedApplicationHwnd && app.is_desktop == selectedApplicationIsDesktop)
                        {
                            app.selected = true;
                            selected_available = true;
                        }
                        else
                        {
                            app.selected = false;
                        }
                    }
                    cnt++;
                }
            }
            // Room for the blank row. Example: applications A(10), B(20), C(30), appList [C],
            // sharing active and B selected gives 3 + 1 = 4 slots.
            if (sharingApplications) cnt++;
            // The selection fields are cleared here and set again below from whichever entry was
            // marked selected, at its new position.
            selectedApplicationInd = -1;
            selectedApplicationHwnd = -1;
            selectedApplicationIsDesktop = -1;
            if (!selected_available)
            {
                wpfAppctl.myCombo.SelectedIndex = -1;
                var tb = wpfAppctl.myCombo.Template.FindName("PART_EditableTextBox", wpfAppctl.myCombo) as System.Windows.Controls.TextBox;
                tb.Visibility = System.Windows.Visibility.Visible;
                wpfAppctl.myShareButton.IsEnabled = false;
                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            // retrieve them from the new stream of applications
            Application[] appsArray = new Application[cnt];

            // Second pass: each shared entry is looked up in the new list by (Hwnd, is_desktop),
            // and a shared entry with no match adds nothing. In the example C lands at index 0.
            cnt = 0;
            foreach (Application share in appList)
            {
                foreach (Application app in applications)
                {
                    if (app.Hwnd == share.Hwnd && app.is_desktop == share.is_desktop)
                    {
                        string friendlyName = string.IsNullOrWhiteSpace(app.FriendlyName) ? "Unknown" : app.FriendlyName;
                        SolidColorBrush bApp = (SolidColorBrush)new BrushConverter().ConvertFromString("#fdb901");
                        SolidColorBrush fApp = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                        // The item's image file is looked up in the temp folder by Hwnd, e.g.
                        // 1234.png. A missing file leaves the item without an image, and a load
                        // failure is only traced.
                        string pathBitmap = Path.Combine(Path.GetTempPath(), app.Hwnd.ToString() + ".png");

                        myItemData data = new myItemData { App = friendlyName, BApp = bApp, FApp = fApp };
                        if (System.IO.File.Exists(pathBitmap))
                        {
                            try
                            {
                                data.set_image(pathBitmap);
                            }
                            catch (Exception e)
                            {
                                Trace.Trace("set image failed for " + pathBitmap + " exception = " + e.ToString());
                            }
                        }
                        (wpfAppctl.myCombo.ItemsSource as ObservableCollection<myItemData>).Add(data);
                        app.shared = true;
                        if (app.selected)
                        {
                            selectedApplicationInd = cnt;
                            selectedApplicationHwnd = app.Hwnd;
                            selectedApplicationIsDesktop = app.is_desktop;
                        }
                        appsArray[cnt++] = app;
                        break;
                    }
                }
            }
            // The blank row takes the next index, 1 in the example. Its empty_app name with Hwnd 0
            // lets the next rebuild recognise and skip it.
            if (sharingApplications)
            {
                myItemData data = new myItemData { App = "" };
                (wpfAppctl.myCombo.ItemsSource as ObservableCollection<myItemData>).Add(data);
                Application app = new Application(0, "empty_app", 0);
                app.shared = false;
                app.selected = false;
                appsArray[cnt++] = app;
            }
            // Third pass: every entry not marked shared is appended. In the example A gets index 2
            // and B index 3, so selectedApplicationInd becomes 3 and applications ends as [C,
            // blank, A, B].
            foreach (Application app in applications)
            {
                if (!(app.FriendlyName == "empty_app" && app.Hwnd == 0))
                {
                    if (!app.shared)
                    {
                        string friendlyName = string.IsNullOrWhiteSpace(app.FriendlyName) ? "Unknown" : app.FriendlyName;
                        SolidColorBrush bApp = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                        SolidColorBrush fApp = (SolidColorBrush)new BrushConverter().ConvertFromString("white");
                        string pathBitmap = Path.Combine(Path.GetTempPath(), app.Hwnd.ToString() + ".png");

                        myItemData data = new myItemData { App = friendlyName, BApp = bApp, FApp = fApp };
                        if (System.IO.File.Exists(pathBitmap))
                        {
                            try
                            {
                                data.set_image(pathBitmap);
                            }
                            catch (Exception e)
                            {
                                Trace.Trace("set image failed for " + pathBitmap + " exception = " + e.ToString());
                            }
                        }
                        (wpfAppctl.myCombo.ItemsSource as ObservableCollection<myItemData>).Add(data);
                        if (app.selected)
                        {
                            selectedApplicationInd = cnt;
                            selectedApplicationHwnd = app.Hwnd;
                            selectedApplicationIsDesktop = app.is_desktop;
                        }
                        appsArray[cnt++] = app;
                    }
                }
            }
            // remote media module is free to dispose the applications array, that's why we are copying it since the userPreview.UpdateApplications is an asynch call and doesnt wait for the Collabtation buf to hold all the parameters.
            applications = appsArray;
            // If the selected entry moved, the combo follows it. A thumbnail is requested only
            // when bitmaps is true, as from UpdateApplications; the click handlers pass false.
            if (selectedApplicationInd != -1)
            {
                if (wpfAppctl.myCombo.SelectedIndex != selectedApplicationInd)
                {
                    if(wpfAppctl.myCombo.Items.Count > 0)
                    {
                        wpfAppctl.myCombo.SelectedIndex = selectedApplicationInd;
                    }
                    if (bitmaps)
                    {
                        CollaborationDll.GetApplicationBitmap(selectedApplicationHwnd, selectedApplicationIsDesktop, 0, (float)ClientSize.Width / form_w, (float)ClientSize.Height / form_h);
                    }
                }
            }
            else if ((selectedApplicationInd == -1) && (wpfAppctl.myCombo.SelectedIndex == -1) && appList.Count > 0)
            {
                // Nothing selected but something shared: the combo moves to index 0, the first
                // shared entry, and with bitmaps its thumbnail is requested from applications[0].
                selectedApplicationInd = -1;
                selectedApplicationHwnd = -1;
                selectedApplicationIsDesktop = -1;
                if (wpfAppctl.myCombo.Items.Count > 0)
                {
                    Trace.Trace("rearrange_list set index");
                    wpfAppctl.myCombo.SelectedIndex = 0;
                }
                if (bitmaps)
                {
                    Trace.Trace("rearrange_list set index bitmaps");
                    CollaborationDll.GetApplicationBitmap(applications[0].Hwnd, applications[0].is_desktop, 0, (float)ClientSize.Width / form_w, (float)ClientSize.Height / form_h);
                }
            }
        }

        /// <summary>
        /// Sends the appropiate CollaborationMessage messages to the backend when update list command is received.
        /// </summary>
        public void UpdateApplications(Application[] applications, int selectedIndex, int selectedId, int selectedConf)
        {
            // Holds updatingApplicationsSem for the whole update. The incoming array is stored
            // first and, when it has entries, replaced by rearrange_list's own array.
            updatingApplicationsSem.WaitOne();

            this.applications = applications;
            Trace.Trace("UpdateApplications " + (applications != null ? applications.Length : 0) + " apps=" + appList.Count + " Index="+wpfAppctl.myCombo.SelectedIndex+ " app="+selectedApplicationHwnd + " appConf="+selectedApplicationIsDesktop);
            if (applications != null && applications.Length > 0)
            {
                // appList is walked through a copy because entries are removed inside the loop.
                // Shared entries missing from the new list are dropped; when the last one goes,
                // sharing ends, Share is enabled only if the combo still has a selection, and the
                // loop stops.
                List<Application> sharedCopy = new List<Application>(appList);
                foreach (Application sharedApp in sharedCopy)
                {
                    bool stillListed = false;
                    foreach (Application app in applications)
                    {
                        if (app.Hwnd == sharedApp.Hwnd && app.is_desktop == sharedApp.is_desktop)
                        {
                            stillListed = true;
                            break;
                        }
                    }
                    if (!stillListed)
                    {
                        appList.Remove(sharedApp);
                        if(appList.Count == 0)
                        {
                            wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                            if (wpfAppctl.myCombo.SelectedIndex != -1)
                            {
                                wpfAppctl.myShareButton.IsEnabled = true;
                                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.White;
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                wpfAppctl.myShareButton.IsEnabled = false;
                                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                            }
                            sharingApplications = false;
                            break;
                        }

                    }
                }
                // find out if any of the applications we are sharing has quit (could happen if we push "Stop sharing" and the app itself quits at the same time
                // may be we should not remove this application from the list since the GetApplicationBitmap may fail!! RtcMedia.cpp Revision 3743
                rearrange_list(true);
            }
            else
            {
                // A null or empty list clears appList and greys Share. The stored array, the combo
                // items and sharingApplications stay as they are.
                if (appList.Count > 0)
                {
                    appList.Clear();
                }
                wpfAppctl.myShareButton.IsEnabled = false;
                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
            }

            updatingApplicationsSem.Release();
        }
        #endregion
        #region Participants
        /// <summary>
        /// Sends the appropiate CollaborationMessage messages to the backend when selection changes in the list of Participants.
        /// </summary>
        private void SelectedIndexChangedPart(int index)
        {
            // Same guard as the application handler: out-of-range indexes and the already selected
            // (SenderId, Conference) pair are ignored. No backend call is made here; only the
            // button pair changes.
            Trace.Trace("SelectedIndexChangedPart " + index + " ind=" + selectedParticipantInd + " apps=" + (participants != null ? participants.Length : 0) + " sel=" + selectedParticipantId);
            if ((participants != null) && (index >= 0) && (index < participants.Length))
            {
                if ((selectedParticipantId != participants[index].SenderId) || (selectedParticipantConf != participants[index].Conference))
                {
                    Trace.Trace("Update participant values! " + index + " =" +participants[index].SenderId+ " indConf="+participants[index].Conference);
                    bool control_app = false;
                    selectedParticipantId = participants[index].SenderId;
                    selectedParticipantConf = participants[index].Conference;
                    selectedParticipantInd = index;

                    // Rule: a participant who holds control gets Uncontrol, or a greyed Control if
                    // the combo lost its selection. Anyone else gets a greyed Control while some
                    // participant holds control. Control is enabled only when nobody holds control
                    // and the combo has a selection.
                    foreach (Participant part in partList)
                    {
                        if (part.SenderId == selectedParticipantId && part.Conference == selectedParticipantConf)
                        {
                            if (wpfPartCtl.myCombo.SelectedIndex != -1)
                            {
                                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                                wpfPartCtl.myControlButton.IsEnabled = false;
                                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                            }
                            control_app = true;
                            break;
                        }
                    }
                    if (!control_app)
                    {
                        if (partList.Count != 0)
                        {
                            wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                            wpfPartCtl.myControlButton.IsEnabled = false;
                            wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                            wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                            if (wpfPartCtl.myCombo.SelectedIndex != -1)
                            {
                                wpfPartCtl.myControlButton.IsEnabled = true;
                                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.White;
                            }
                            else
                            {
                                wpfPartCtl.myControlButton.IsEnabled = false;
                                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                            }
                            wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
            }
            Trace.Trace("SelectedIndexChangedPart " + index );
        }

        /// <summary>Auxiliar function to rearrange the list of Participants when the index has to be in a different position.</summary>
        private void rearrange_participant_list()
        {
            // Participant counterpart of rearrange_list, without a blank row or thumbnails:
            // controlling participants come first in partList order with the #fdb901 background,
            // then everyone else. Example: participants [P1, P2, P3] with partList [P3] and P2
            // selected become [P3, P1, P2] with selectedParticipantInd 2.
            int cnt = 0;
            bool selected_available = false;

            wpfPartCtl.myCombo.ItemsSource = new ObservableCollection<myPartData>();
            foreach(Participant part in participants)
            {
                // Control and selected are scratch flags for this rebuild. The new array has one
                // slot per participant because every participant lands in exactly one of the two
                // passes below.
                part.Control = false;
                if(part.SenderId == selectedParticipantId && part.Conference == selectedParticipantConf)
                {
                    part.selected = true;
                    selected_available = true;
                }
                else
                {
                    part.selected = false;
                }
                cnt++;
            }
            selectedParticipantInd = -1;
            selectedParticipantId = -1;
            selectedParticipantConf = -1;

            if (!selected_available)
            {
                wpfPartCtl.myCombo.SelectedIndex = -1;
                var tb = wpfPartCtl.myCombo.Template.FindName("PART_EditableTextBox", wpfPartCtl.myCombo) as System.Windows.Controls.TextBox;
                tb.Visibility = System.Windows.Visibility.Visible;
                wpfPartCtl.myControlButton.IsEnabled = false;
                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            // retrieve them from the new stream of applications
            Participant[] participantArray = new Participant[cnt];

            cnt = 0;
            foreach (Participant control in partList)
            {
                foreach (Participant part in participants)
                {
                    if (part.SenderId == control.SenderId && part.Conference == control.Conference)
                    {
                        string SenderName = string.IsNullOrWhiteSpace(part.SenderName) ? "Unknown" : part.SenderName;
                        SolidColorBrush bPart = (SolidColorBrush)new BrushConverter().ConvertFromString("#fdb901");
                        SolidColorBrush fPart = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");

                        myPartData data = new myPartData { Part = SenderName, BPart = bPart, FPart = fPart};
                        (wpfPartCtl.myCombo.ItemsSource as ObservableCollection<myPartData>).Add(data);
                        part.Control = true;
                        if (part.selected)
                        {
                            selectedParticipantInd = cnt;
                            selectedParticipantId = part.SenderId;
                            selectedParticipantConf = part.Conference;
                        }
                        participantArray[cnt++] = part;
                        break;
                    }
                }
            }
            foreach (Participant part in participants)
            {
                if (part.Control == false)
                {
                    string SenderName = string.IsNullOrWhiteSpace(part.SenderName) ? "Unknown" : part.SenderName;
                    SolidColorBrush bPart = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                    SolidColorBrush fPart = (SolidColorBrush)new BrushConverter().ConvertFromString("white");

                    myPartData data = new myPartData { Part = SenderName, BPart = bPart, FPart = fPart };
                    (wpfPartCtl.myCombo.ItemsSource as ObservableCollection<myPartData>).Add(data);
                    if (part.selected)
                    {
                        selectedParticipantInd = cnt;
                        selectedParticipantId = part.SenderId;
                        selectedParticipantConf = part.Conference;
                    }
                    participantArray[cnt++] = part;
                }
            }

            // remote media module is free to dispose the applications array, that's why we are copying it since the userPreview.UpdateApplications is an asynch call and doesnt wait for the Collabtation buf to hold all the parameters.
            participants = participantArray;
            // Restores the combo to the moved selection. With nothing selected but someone in
            // control, it selects index 0, the first controlling participant.
            if (selectedParticipantInd != -1)
            {
                if (wpfPartCtl.myCombo.SelectedIndex != selectedParticipantInd)
                {
                    if (wpfPartCtl.myCombo.Items.Count > 0)
                    {
                        Trace.Trace("rearrange_list set index");
                        wpfPartCtl.myCombo.SelectedIndex = selectedParticipantInd;
                    }
                }
            }
            else if ((selectedParticipantInd == -1) && (wpfPartCtl.myCombo.SelectedIndex == -1) && partList.Count > 0)
            {
                selectedParticipantInd = -1;
                selectedParticipantId = -1;
                selectedParticipantConf = -1;
                if (wpfPartCtl.myCombo.Items.Count > 0)
                {
                    Trace.Trace("rearrange_list set index");
                    wpfPartCtl.myCombo.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Sends the appropiate CollaborationMessage messages to the backend when update list command is received.
        /// </summary>
        public void UpdateParticipants(Participant[] participants, int selectedIndex, int selectedId, int selectedConf)
        {
            // Holds updatingParticipantsSem throughout. The participant list is usable only while
            // this form shares at least one application, so a non-empty appList is required for
            // the rebuild branch.
            updatingParticipantsSem.WaitOne();

            this.participants = participants;
            // there are partcipants so we can rearrange the combo for control
            if ((participants != null) && (participants.Length > 0) && (appList.Count > 0))
            {
                // I have to check for every participant in the partList if there is not anymore, first I make a copy of the partList that I'm going to remove 
                // and check for any participant available
                List<Participant> control_lst = new List<Participant>(partList);
                // Controllers no longer present in the new list are removed. When none remain,
                // Control is enabled only if a participant is selected, and the loop stops.
                foreach (Participant control_part in control_lst)
                {
                    bool part_available = false;
                    foreach (Participant part in participants)
                    {
                        // I'm going to check for the user id and the conference since a user can join more than once
                        if (part.SenderId == control_part.SenderId && part.Conference == control_part.Conference)
                        {
                            part_available = true;
                            break;
                        }
                    }
                    if (!part_available)
                    {
                        partList.RemoveAll(p => p.SenderId == control_part.SenderId && p.Conference == control_part.Conference);
                        if (partList.Count == 0)
                        {
                            wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                            if (wpfPartCtl.myCombo.SelectedIndex != -1)
                            {
                                wpfPartCtl.myControlButton.IsEnabled = true;
                                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.White;
                            }
                            else
                            {
                                wpfPartCtl.myControlButton.IsEnabled = false;
                                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                            }
                            wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                    }
                }
                // The combo is re-enabled with white text before the rebuild, undoing the greyed
                // state set by the branch below or by unshareButton_Click.
                var tb = wpfPartCtl.myCombo.Template.FindName("PART_EditableTextBox", wpfPartCtl.myCombo) as System.Windows.Controls.TextBox;
                tb.Foreground = System.Windows.Media.Brushes.White;
                wpfPartCtl.myCombo.IsEnabled = true;
                wpfPartCtl.myCombo.Foreground = System.Windows.Media.Brushes.White;
                // find out if any of the applications we are sharing has quit (could happen if we push "Stop sharing" and the app itself quits at the same time
                rearrange_participant_list();
            }
            else
            {
                // No participants or nothing shared: control is taken back through the backend
                // from every controlling participant before partList is cleared. The combo is then
                // disabled and greyed with its prompt shown.
                wpfPartCtl.myCombo.ItemsSource = new ObservableCollection<myPartData>();
                if (partList.Count > 0)
                {
                    foreach (Participant control_part in partList)
                    {
                        userPreview.takeControlParticipant(control_part.SenderId, control_part.Conference);
                    }
                    partList.Clear();
                }
                // An empty array is stored as null, so a non-null participants elsewhere normally
                // means at least one entry.
                if ((this.participants != null) && (this.participants.Length == 0)) this.participants = null;
                var tb = wpfPartCtl.myCombo.Template.FindName("PART_EditableTextBox", wpfPartCtl.myCombo) as System.Windows.Controls.TextBox;
                tb.Visibility = System.Windows.Visibility.Visible;
                tb.Foreground = System.Windows.Media.Brushes.Gray;
                wpfPartCtl.myCombo.IsEnabled = false;
                wpfPartCtl.myControlButton.IsEnabled = false;
                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                wpfPartCtl.myCombo.SelectedIndex = -1;
            }
            updatingParticipantsSem.Release();
        }

        /// <summary>
        /// Change the control from the participant selected.
        /// </summary>
        /// <param name="id">the uid from the participant selected.</param>
        /// <param name="conf">the uid from the conference participating.</param>
        private void setControlParticipant(int id, int conf)
        {
            // Backend-driven grant of control, ignored when no participants are known. Any entry
            // with the same pair is removed before appending, so repeated calls leave one entry,
            // which the rebuild moves to the top.
            Participant part;
            updatingParticipantsSem.WaitOne();
            if ((participants != null) && (participants.Length > 0))
            {
                partList.RemoveAll(p => p.SenderId == id && p.Conference == conf);
                part = new Participant("", id, conf);
                partList.Add(part);

                // find out if any of the applications we are sharing has quit (could happen if we push "Stop sharing" and the app itself quits at the same time
                rearrange_participant_list();

                // modify the share/unshare button
                if (selectedParticipantId == id && selectedParticipantConf == conf)
                {
                    wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Collapsed;
                    wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                    wpfPartCtl.myControlButton.IsEnabled = false;
                    wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                    wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                }
            }
            updatingParticipantsSem.Release();

        }
        #endregion
        #region Common
        /// <summary>
        /// Checks for the desktop in the list of applications and start sharing for testing purposes.
        /// </summary>
        private void testShareButton_Click()
        {
            // Picks the first combo item whose text contains "Desktop (", else the first item, and
            // returns when the combo is empty. Example: items [Mail, Desktop (1)] leave cnt at 1
            // and select index 1; three items without a match leave cnt at 2 and select index 0.
            Trace.Trace("test shareButton_Click " + wpfAppctl.myCombo.SelectedIndex + " Apps="+wpfAppctl.myCombo.Items.Count);
            int cnt = -1, type = 0;
            foreach (myItemData app in wpfAppctl.myCombo.Items)
            {
                if(app.App.IndexOf("Desktop (") != -1)
                {
                    cnt++;
                    type = 1;
                    break;
                }
                cnt++;
            }
            if (type == 1)
            {
                wpfAppctl.myCombo.SelectedIndex = cnt;
            }
            else if(cnt >= 0)
            {
                wpfAppctl.myCombo.SelectedIndex = 0;
            }
            else
            {
                return;
            }

            Trace.Trace("shareButton_Click " + wpfAppctl.myCombo.SelectedIndex);
            // The share request uses the selection fields, not the combo index. Unlike
            // shareButton_Click, the entry is added to appList only if its pair is not already
            // there.
            updatingApplicationsSem.WaitOne();

            userPreview.startSharingApplication(selectedApplicationHwnd, selectedApplicationIsDesktop, false);

            // always insert at the end, once
            Application sharedApp = new Application(selectedApplicationHwnd, "", selectedApplicationIsDesktop);
            if (!appList.Exists(a => a.Hwnd == sharedApp.Hwnd && a.is_desktop == sharedApp.is_desktop))
                appList.Add(sharedApp);
            sharingApplications = true;
            rearrange_list(false);
            updatingApplicationsSem.Release();
            Trace.Trace("shareButton_Click End");
        }

        /// <summary>
        /// Sends the appropiate CollaborationMessage messages to the backend when the selected application/desktop has to be shared.
        /// </summary>
        private void shareButton_Click()
        {
            // Asks the backend first, then appends the selection to appList and rebuilds without a
            // thumbnail request. The new entry joins the shared group at the top, after any
            // earlier ones.
            Trace.Trace("shareButton_Click " + wpfAppctl.myCombo.SelectedIndex);
            updatingApplicationsSem.WaitOne();

            userPreview.startSharingApplication(selectedApplicationHwnd, selectedApplicationIsDesktop, false);

            // always insert at the end
            Application app = new Application(selectedApplicationHwnd, "", selectedApplicationIsDesktop);
            appList.Add(app);
            sharingApplications = true;
            rearrange_list(false);
            updatingApplicationsSem.Release();
            Trace.Trace("shareButton_Click End");
        }

        /// <summary>
        /// Sends the appropiate CollaborationMessage messages to the backend when the application selected has to stop share, finds teh right application/desktop for this.
        /// </summary>
        private void unshareButton_Click()
        {
            // Stops the backend share, then removes every appList entry with the selected pair, so
            // duplicates go together, and ends sharing when none remain.
            Trace.Trace("unshareButton_Click " + wpfAppctl.myCombo.SelectedIndex);

            updatingApplicationsSem.WaitOne();

            userPreview.stopSharingApplication(selectedApplicationHwnd, selectedApplicationIsDesktop);

            appList.RemoveAll(app => app.Hwnd == selectedApplicationHwnd && app.is_desktop == selectedApplicationIsDesktop);
            if (appList.Count == 0)
            {
                sharingApplications = false;
            }
            // rearrange the app list
            rearrange_list(false);

            // this is the last one we have to choose another application or create the empty_app
            // rearrange_list did it in the end
            if (appList.Count == 0)
            {
                // Nothing shared any more: the selection is cleared, Share is greyed, and the
                // thumbnail is blanked on the next paint through clean_bitmap.
                selectedApplicationInd = -1;
                selectedApplicationHwnd = -1;
                selectedApplicationIsDesktop = -1;
                wpfAppctl.myCombo.SelectedIndex = -1;
                var tb = wpfAppctl.myCombo.Template.FindName("PART_EditableTextBox", wpfAppctl.myCombo) as System.Windows.Controls.TextBox;
                tb.Visibility = System.Windows.Visibility.Visible;
                wpfAppctl.myShareButton.IsEnabled = false;
                wpfAppctl.myShareButton.Foreground = System.Windows.Media.Brushes.Gray;
                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Visible;
                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Collapsed;
                clean_bitmap = true;
                collabThumbPanel.Invalidate();
            }
            else
            {
                // Still sharing: rearrange_list put shared entries first, so index 0 is a shared
                // application and Unshare is shown for it. Its thumbnail is requested, or the
                // panel is blanked when no backend user is set.
                selectedApplicationInd = 0;
                selectedApplicationHwnd = applications[0].Hwnd;
                selectedApplicationIsDesktop = applications[0].is_desktop;
                wpfAppctl.myCombo.SelectedIndex = 0;
                wpfAppctl.myShareButton.Visibility = System.Windows.Visibility.Collapsed;
                wpfAppctl.myUnshareButton.Visibility = System.Windows.Visibility.Visible;
                if (userPreview != null)
                {
                    CollaborationDll.GetApplicationBitmap(selectedApplicationHwnd, selectedApplicationIsDesktop, 0, (float)ClientSize.Width / form_w, (float)ClientSize.Height / form_h);
                }
                else
                {
                    clean_bitmap = true;
                    collabThumbPanel.Invalidate();
                }
            }

            updatingApplicationsSem.Release();
            Trace.Trace("unshareButton_Click End");

            // if there are no applications clean the participants too
            if(appList.Count == 0)
            {
                // Participant cleanup happens only after the application semaphore is released, so
                // the two semaphores are never held together. The combo is greyed and emptied as
                // in the no-participant branch of UpdateParticipants.
                updatingParticipantsSem.WaitOne();

                wpfPartCtl.myCombo.ItemsSource = new ObservableCollection<myPartData>();
                partList.Clear();
                participants = null;
                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
                wpfPartCtl.myCombo.IsEnabled = false;
                wpfPartCtl.myControlButton.IsEnabled = false;
                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                var tb = wpfPartCtl.myCombo.Template.FindName("PART_EditableTextBox", wpfPartCtl.myCombo) as System.Windows.Controls.TextBox;
                tb.Visibility = System.Windows.Visibility.Visible;
                tb.Foreground = System.Windows.Media.Brushes.Gray;
                wpfPartCtl.myCombo.SelectedIndex = -1;
                selectedParticipantInd = -1;
                selectedParticipantId = -1;
                selectedParticipantConf = -1;

                updatingParticipantsSem.Release();
                Trace.Trace("unshareButton_Click Participant End");
            }
        }

        /// <summary>
        /// Sends the appropiate CollaborationMessage messages to the backend when the participant selected has to get the remote control, finds the right participant for this.
        /// </summary>
        private void controlButton_Click()
        {
            // Grants control to the selected participant through the backend, appends them to
            // partList and rebuilds, which moves them to the top while keeping them selected.
            Trace.Trace("controlButton_Click " + wpfPartCtl.myCombo.SelectedIndex);

            updatingParticipantsSem.WaitOne();

            userPreview.giveControlParticipant(selectedParticipantId, selectedParticipantConf);
            // always insert at the end
            Participant par = new Participant("", selectedParticipantId, selectedParticipantConf);
            partList.Add(par);
            rearrange_participant_list();

            updatingParticipantsSem.Release();
            Trace.Trace("controlButton_Click End");
        }

        /// <summary>
        /// Sends the appropiate CollaborationMessage messages to the backend when the participant selected has to stop have the remote control, finds the right participant for this...
        /// </summary>
        private void uncontrolButton_Click()
        {
            // Takes control back through the backend, removes every matching partList entry and
            // rebuilds. With others still in control, the combo selects index 0, the first
            // controlling participant after the rebuild, and shows Uncontrol.
            Trace.Trace("uncontrolButton_Click " + wpfPartCtl.myCombo.SelectedIndex);

            updatingParticipantsSem.WaitOne();

            userPreview.takeControlParticipant(selectedParticipantId, selectedParticipantConf);
            partList.RemoveAll(p => p.SenderId == selectedParticipantId && p.Conference == selectedParticipantConf);
            rearrange_participant_list();
            wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
            if (partList.Count == 0)
            {
                Trace.Trace("uncontrolButton_Click empty list!");
                selectedParticipantInd = -1;
                selectedParticipantId = -1;
                selectedParticipantConf = -1;
                wpfPartCtl.myCombo.SelectedIndex = -1;
                var tb = wpfPartCtl.myCombo.Template.FindName("PART_EditableTextBox", wpfPartCtl.myCombo) as System.Windows.Controls.TextBox;
                tb.Visibility = System.Windows.Visibility.Visible;
                wpfPartCtl.myControlButton.IsEnabled = false;
                wpfPartCtl.myControlButton.Foreground = System.Windows.Media.Brushes.Gray;
                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Visible;
                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                selectedParticipantInd = 0;
                selectedParticipantId = participants[0].SenderId;
                selectedParticipantConf = participants[0].Conference;
                wpfPartCtl.myCombo.SelectedIndex = 0;
                wpfPartCtl.myControlButton.Visibility = System.Windows.Visibility.Collapsed;
                wpfPartCtl.myUncontrolButton.Visibility = System.Windows.Visibility.Visible;
            }

            updatingParticipantsSem.Release();
            Trace.Trace("uncontrolButton_Click End");
        }
        #endregion
        /// <summary>
        /// Disposes the designer component container when called from Dispose(), then the base
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Panel whose handle GetHandles reports as the thumbnail target; its Paint handler draws
        /// the border and the blanking snapshot.
        /// </summary>
        private System.Windows.Forms.Panel collabThumbPanel;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Designer layout at the 380x356 reference size: heading labels at y 10 and 300, and the
        /// 350x230 thumbnail panel at (15, 65). The constructor adds the hosts between them.
        /// LoadLanguage overwrites the label texts and the window title set here, and FormClosing
        /// is hooked so user closes minimise.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebcamForm));
            collabThumbPanel = new System.Windows.Forms.Panel();
            appTextBox = new System.Windows.Forms.Label();
            partTextBox = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // appTextBox
            // 
            appTextBox.Location = new System.Drawing.Point(15, 10);
            appTextBox.Name = "appTextBox";
            appTextBox.Size = new System.Drawing.Size(350, 20);
            appTextBox.BackgroundImage = Properties.ResourcesIcons.mypbx10_background;
            appTextBox.TabIndex = 0;
            appTextBox.ForeColor = System.Drawing.Color.White;
            appTextBox.Text = "Das möchte ich teilen...";
            appTextBox.BorderStyle = BorderStyle.None;
            // 
            // collabThumbPanel
            // 
            collabThumbPanel.Location = new System.Drawing.Point(15, 65);
            collabThumbPanel.Name = "collabThumbPanel";
            collabThumbPanel.Size = new System.Drawing.Size(350, 230);
            collabThumbPanel.BackgroundImage = Properties.ResourcesIcons.mypbx10_background;
            collabThumbPanel.TabIndex = 1;
            collabThumbPanel.BorderStyle = BorderStyle.FixedSingle;
            collabThumbPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.collabPanel_Paint);
            // 
            // partTextBox
            // 
            partTextBox.Location = new System.Drawing.Point(15, 300);
            partTextBox.Name = "partTextBox";
            partTextBox.Size = new System.Drawing.Size(350, 20);
            partTextBox.BackgroundImage = Properties.ResourcesIcons.mypbx10_background;
            partTextBox.TabIndex = 2;
            partTextBox.ForeColor = System.Drawing.Color.White;
            partTextBox.Text = "Steuerung übergeben an...";
            partTextBox.BorderStyle = BorderStyle.None;
            // 
            // ApplicationSharingForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Black;
            BackgroundImage = Properties.ResourcesIcons.mypbx10_background;
            ClientSize = new System.Drawing.Size(380, 356);
            Controls.Add(appTextBox);
            Controls.Add(collabThumbPanel);
            Controls.Add(partTextBox);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = true;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Name = "ApplicationSharingForm";
            Text = "Application Sharing";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(applicationSharing_FormClosing);
            ResumeLayout(false);
        }

        #endregion

    }
}
