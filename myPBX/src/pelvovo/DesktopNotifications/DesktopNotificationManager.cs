using System;
using System.Collections.Generic;
using System.Drawing;
using pelvovo.Common;

namespace pelvovo.DesktopNotifications {
    /// <summary>
    /// Keeps the open pop-ups in the order they were added, which is their slot order in the
    /// corner, and hands their clicks to the user. Used on the UI thread.
    /// </summary>
    public class DesktopNotificationManager : IDesktopNotificationManager {
        // The windows' slot height and margin at 96 DPI: one slot steps by their sum.
        private const int NotificationMargin = 5;
        private const int NotificationSlotHeight = 80;

        private IDesktopNotificationUser User {
            get;
            set;
        }
        private ITrace Trace {
            get;
            set;
        }
        private List<DesktopNotification> Notifications {
            get;
            set;
        }
        private DektopNotificationPosition Position {
            get;
            set;
        }
        private bool Enabled {
            get;
            set;
        }
        private int LastId {
            get;
            set;
        }

        public DesktopNotificationManager(IDesktopNotificationUser user, ITrace trace) {
            User = user;
            Trace = trace;
            Notifications = new List<DesktopNotification>();
            Position = DektopNotificationPosition.BottomRight;
            Enabled = true;
            LastId = 0;
        }

        public void Callback(int id, string message) {
            Trace.Trace("DesktopNotificationManager: Callback({0}, {1})", id, message);
            try {
                User.NotificationCallback(id, message);
            }
            catch (Exception e) {
                Trace.Trace("DesktopNotificationManager: Callback failed: " + e.ToString());
            }
        }

        /// <summary>
        /// While disabled nothing is shown and 0 is returned, which no notification has.
        /// </summary>
        private int Show(Func<int, DesktopNotification> create) {
            if (!Enabled) {
                return 0;
            }
            DesktopNotification notification = create(++LastId);
            Notifications.Add(notification);
            Place();
            return notification.Id;
        }
        /// <summary>
        /// Places the notifications in their order, each taking as many slots as its height needs,
        /// so a taller one is not covered by the next and the ones after a removed one move up.
        /// </summary>
        private void Place() {
            float dpiRatio;
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) {
                dpiRatio = graphics.DpiY / 96;
            }
            double step = Math.Ceiling(NotificationSlotHeight * dpiRatio) + Math.Ceiling(NotificationMargin * dpiRatio);
            int slot = 0;
            foreach (DesktopNotification notification in Notifications) {
                notification.ShowAt(Position, slot);
                slot += Math.Max(1, (int)Math.Ceiling(notification.Height / step));
            }
        }

        void IDesktopNotificationManager.SetPosition(DektopNotificationPosition position) {
            Position = position;
            Place();
        }
        void IDesktopNotificationManager.SetEnabled(bool enabled) {
            Trace.Trace("DesktopNotificationManager: SetEnabled({0})", enabled);
            Enabled = enabled;
            if (!enabled) {
                ((IDesktopNotificationManager)this).RemoveAll();
            }
        }
        int IDesktopNotificationManager.Add(string title, string text, bool autoHide, string callbackMessage, string callbackMessageAccept, string callbackMessageReject, string callbackMessageExternalApplication) {
            return Show(id => new DesktopNotification(this, id, title, text, autoHide,
                callbackMessage, callbackMessageAccept, callbackMessageReject, callbackMessageExternalApplication, null,
                null, null, null, null, null, null,
                null, null, null, null, null, null));
        }
        /// <summary>
        /// The callback message goes in as the visibility message, so the chosen value is appended
        /// to it and the visibility window shows the notification.
        /// </summary>
        int IDesktopNotificationManager.AddVisibility(string title, string text, string callbackMessage, string textOnline, string textPresence, string textNote, string textOtf, string textDialog, string textIds, string textOnlineDescription, string textPresenceDescription, string textNoteDescription, string textOtfDescription, string textDialogDescription, string textIdsDescription) {
            return Show(id => new DesktopNotification(this, id, title, text, false,
                null, null, null, null, callbackMessage,
                textOnline, textPresence, textNote, textOtf, textDialog, textIds,
                textOnlineDescription, textPresenceDescription, textNoteDescription, textOtfDescription, textDialogDescription, textIdsDescription));
        }
        void IDesktopNotificationManager.Update(int id, string title, string text) {
            DesktopNotification notification = Notifications.Find(n => n.Id == id);
            if (notification != null) {
                notification.Title = title;
                notification.Text = text;
                notification.Updated();
            }
        }
        void IDesktopNotificationManager.Remove(int id) {
            int index = Notifications.FindIndex(n => n.Id == id);
            if (index >= 0) {
                DesktopNotification notification = Notifications[index];
                Notifications.RemoveAt(index);
                notification.Close();
                Place();
            }
        }
        void IDesktopNotificationManager.RemoveAll() {
            foreach (DesktopNotification notification in Notifications) {
                notification.Close();
            }
            Notifications.Clear();
        }
    }
}
