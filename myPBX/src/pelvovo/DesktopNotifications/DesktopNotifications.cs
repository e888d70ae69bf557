/*
 * Declares the contracts for desktop notification popups: a manager that creates, updates and
 * removes notifications and sets their corner and on/off state, a user that receives callback
 * messages for a given id, and an internal window that can be refreshed, shown at a corner
 * position and slot, or closed.
 */
namespace pelvovo.DesktopNotifications
{
	public enum DektopNotificationPosition
	{
		TopLeft,
		TopRight,
		BottomRight,
		BottomLeft
	}

    public interface IDesktopNotificationManager
    {
        void SetPosition(DektopNotificationPosition position);
        void SetEnabled(bool enabled);
        /// <summary>
        /// Returns an int id, the key that Update and Remove later take to address this
        /// notification.
        /// </summary>
        int Add(string title, string text, bool autoHide, string callbackMessage, string callbackMessageAccept, string callbackMessageReject, string callbackMessageExternalApplication);
        int AddVisibility(string title, string text, string callbackMessage, string textOnline, string textPresence, string textNote, string textOtf, string textDialog, string textIds, string textOnlineDescription, string textPresenceDescription, string textNoteDescription, string textOtfDescription, string textDialogDescription, string textIdsDescription);
        void Update(int id, string title, string text);
        void Remove(int id);
        void RemoveAll();
    }

    public interface IDesktopNotificationUser
    {
        void NotificationCallback(int id, string message);
    }

    interface IDesktopNotificationWindow
    {
        void Updated();
        void ShowAt(DektopNotificationPosition position, int slot);
        void Close();
    }
}
