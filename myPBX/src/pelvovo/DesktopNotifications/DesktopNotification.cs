/*
 * Holds one notification's display strings and callback messages, and picks the window type that
 * shows it. The constructor copies every argument and then creates a call window if an accept
 * message is present, otherwise a visibility window if a visibility message is present, otherwise
 * a plain text window. Updated, ShowAt and Close pass through to that window only while it exists.
 * After Close drops it, those calls do nothing and Height reports 0. Each Callback method sends
 * the notification's Id with the matching message to the manager, and Cancel asks the manager to
 * remove the notification by Id.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace pelvovo.DesktopNotifications {
    public class DesktopNotification {
        private const int AutoHideInterval = 10000;

        public int Id {
            get;
            private set;
        }
        public string Title {
            get;
            set;
        }
        public string Text {
            get;
            set;
        }
        public bool AutoHide {
            get;
            set;
        }
        /// <summary>
        /// Each Can… flag is true whenever its message is non-null, so an empty string still counts
        /// as present.
        /// </summary>
        public bool CanAccept {
            get {
                return CallbackMessageAccept != null;
            }
        }
        public bool CanReject {
            get {
                return CallbackMessageReject != null;
            }
        }
        public bool CanOpenExternalApplication {
            get {
                return CallbackMessageExternalApplication != null;
            }
        }
        public bool CanSetVisibility {
            get {
                return CallbackMessageVisibility != null;
            }
        }
        /// <summary>
        /// The visibility flags build on each other. With a visibility message and TextNote set but
        /// TextOtf null, CanSetVisibility2 is true and CanSetVisibility3 is false.
        /// </summary>
        public bool CanSetVisibility2 {
            get {
                return CanSetVisibility && TextNote != null;
            }
        }
        public bool CanSetVisibility3 {
            get {
                return CanSetVisibility2 && TextOtf != null;
            }
        }
        public string TextOnline {
            get;
            set;
        }
        public string TextPresence {
            get;
            set;
        }
        public string TextNote {
            get;
            set;
        }
        public string TextOtf {
            get;
            set;
        }
        public string TextDialog {
            get;
            set;
        }
        public string TextIds {
            get;
            set;
        }
        public string TextOnlineDescription {
            get;
            set;
        }
        public string TextPresenceDescription {
            get;
            set;
        }
        public string TextNoteDescription {
            get;
            set;
        }
        public string TextOtfDescription {
            get;
            set;
        }
        public string TextDialogDescription {
            get;
            set;
        }
        public string TextIdsDescription {
            get;
            set;
        }

        private string CallbackMessage {
            get;
            set;
        }
        private string CallbackMessageAccept {
            get;
            set;
        }
        private string CallbackMessageReject {
            get;
            set;
        }
        private string CallbackMessageExternalApplication {
            get;
            set;
        }
        private string CallbackMessageVisibility {
            get;
            set;
        }
        private DesktopNotificationManager Manager {
            get;
            set;
        }
        private IDesktopNotificationWindow Window {
            get;
            set;
        }

        public DesktopNotification(DesktopNotificationManager manager, int id,
            string title, string text, bool autoHide,
            string callbackMessage, string callbackMessageAccept, string callbackMessageReject, string callbackMessageExternalApplication, string callbackMessageVisibility,
            string textOnline, string textPresence, string textNote, string textOtf, string textDialog, string textIds,
            string textOnlineDescription, string textPresenceDescription, string textNoteDescription, string textOtfDescription, string textDialogDescription, string textIdsDescription) {
            // All values must be assigned before the window is created below, because a window
            // constructor such as DesktopNotificationWindowText's calls Updated and reads Title
            // and Text right away.
            Manager = manager;

            Id = id;
            Title = title;
            Text = text;
            AutoHide = autoHide;

            CallbackMessage = callbackMessage;
            CallbackMessageAccept = callbackMessageAccept;
            CallbackMessageReject = callbackMessageReject;
            CallbackMessageExternalApplication = callbackMessageExternalApplication;
            CallbackMessageVisibility = callbackMessageVisibility;

            TextOnline = textOnline;
            TextPresence = textPresence;
            TextNote = textNote;
            TextOtf = textOtf;
            TextDialog = textDialog;
            TextIds = textIds;

            TextOnlineDescription = textOnlineDescription;
            TextPresenceDescription = textPresenceDescription;
            TextNoteDescription = textNoteDescription;
            TextOtfDescription = textOtfDescription;
            TextDialogDescription = textDialogDescription;
            TextIdsDescription = textIdsDescription;

            // Accept takes priority: a notification with both an accept and a visibility message
            // gets the call window.
            if (CanAccept) {
                Window = new DesktopNotificationWindowCall(this);
            }
            else if (CanSetVisibility) {
                Window = new DesktopNotificationWindowVisibility(this);
            }
            else {
                Window = new DesktopNotificationWindowText(this);
            }
        }

        public void Updated() {
            if (Window != null) {
                Window.Updated();
            }
        }
        /// <summary>
        /// Setting Window to null makes a second Close a no-op and stops later Updated and ShowAt
        /// calls from reaching a closed form.
        /// </summary>
        public void Close() {
            if (Window != null) {
                Window.Close();
                Window = null;
            }
        }
        /// <summary>
        /// The window's height in pixels, 0 once it is closed.
        /// </summary>
        public int Height {
            // The cast assumes every window implementation derives from Form, as
            // DesktopNotificationWindowText does. Any other implementation would throw
            // InvalidCastException here.
            get { return Window != null ? ((Form)Window).Height : 0; }
        }
        public void ShowAt(DektopNotificationPosition position, int slot) {
            if (Window != null) {
                Window.ShowAt(position, slot);
            }
        }

        /// <summary>
        /// Sends the general message, used when the body of the notification is clicked.
        /// </summary>
        public void Callback() {
            Manager.Callback(Id, CallbackMessage);
        }
        public void CallbackAccept() {
            Manager.Callback(Id, CallbackMessageAccept);
        }
        public void CallbackReject() {
            Manager.Callback(Id, CallbackMessageReject);
        }
        public void CallbackExternalApplication() {
            Manager.Callback(Id, CallbackMessageExternalApplication);
        }
        /// <summary>
        /// The value is appended after one space. For example, message "vis" and value "away" send
        /// "vis away". A null message concatenates as empty, giving " away".
        /// </summary>
        public void CallbackVisibility(string value) {
            Manager.Callback(Id, CallbackMessageVisibility + " " + value);
        }
        /// <summary>
        /// Removal goes through the manager's IDesktopNotificationManager.Remove using this
        /// notification's Id. The auto-hide timer and the close button of the text window both end
        /// up here.
        /// </summary>
        public void Cancel() {
            ((IDesktopNotificationManager)Manager).Remove(Id);
        }
    }
}
