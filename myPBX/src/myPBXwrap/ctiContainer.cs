/*
 * Declares the two sides of a bridge between a hosted web page and the desktop client: the
 * container calls the page can make, and an application interface with matching operations. Many
 * container calls have a same-purpose application counterpart, such as pelvovo_setActive and
 * SetActive, pelvovo_credentials and Credentials, or pelvovo_add_notification and AddNotification
 * with an identical parameter list. Numbered variants extend an earlier call with extra parameters
 * while the older signatures stay beside them. A parameterless, void cleanup delegate type is
 * declared as well.
 */
using CefSharp;
using pelvovo.RemoteMedia;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace myPBXwrap
{
    public delegate void dCleanupCOMServer();

    /// <summary>
    /// Methods the hosted web page calls on the desktop client; every member keeps the pelvovo_
    /// prefix, so renaming one changes the name the page sees.
    /// </summary>
    public interface ctiContainer
    {
        void pelvovo_popUp();
        void pelvovo_popDown();
        void pelvovo_setTitle(string title);
        /// <summary>
        /// Severity is free text, not an enum; ctiApplication.ShowNotification takes the same three
        /// strings.
        /// </summary>
        void pelvovo_notify(string title, string msg, string severity);
        /// <summary>
        /// Same as pelvovo_notify with a window name added as the first argument.
        /// </summary>
        void pelvovo_notify_window(string window, string title, string msg, string severity);
        /// <summary>
        /// Separate callback messages are given for the plain, accept, reject and
        /// external-application cases. The int result has the type of the id that
        /// pelvovo_update_notification and pelvovo_remove_notification take.
        /// </summary>
        int pelvovo_add_notification(string title, string text, bool autoHide, string callbackMessage, string callbackMessageAccept, string callbackMessageReject, string callbackMessageExternalApplication);
        int pelvovo_add_notification_visibility(string title, string text, string callbackMessage, string textOnline, string textPresence, string textDialog, string textIds);
        /// <summary>
        /// Inserts textNote between textPresence and textDialog in the first visibility variant's
        /// list.
        /// </summary>
        int pelvovo_add_notification_visibility2(string title, string text, string callbackMessage, string textOnline, string textPresence, string textNote, string textDialog, string textIds);
        /// <summary>
        /// Adds textOtf after textNote, then one description string for each of the six option
        /// texts in the same order; no visibility variant takes autoHide.
        /// </summary>
        int pelvovo_add_notification_visibility3(string title, string text, string callbackMessage, string textOnline, string textPresence, string textNote, string textOtf, string textDialog, string textIds, string textOnlineDescription, string textPresenceDescription, string textNoteDescription, string textOtfDescription, string textDialogDescription, string textIdsDescription);
        void pelvovo_update_notification(int id, string title, string text);
        void pelvovo_remove_notification(int id);
        void pelvovo_open_external_application(string name, string uri, string display, string conf);
        /// <summary>
        /// The 2 variants of open and trigger append international and national; otherwise open and
        /// trigger take the same four parameters.
        /// </summary>
        void pelvovo_open_external_application2(string name, string uri, string display, string conf, string international, string national);
        void pelvovo_trigger_external_application(string name, string uri, string display, string conf);
        void pelvovo_trigger_external_application2(string name, string uri, string display, string conf, string international, string national);
        string pelvovo_get_external_application_name();
        string pelvovo_getUser();
        void pelvovo_setActive(bool active);
        void pelvovo_close();
        void pelvovo_alive();
        void pelvovo_reloading();
        void pelvovo_credentials(string username, string password);
        void pelvovo_updateXml(string xml);
        void pelvovo_sessionInfo(string domain, string name, string number, string cn, string dn);
        /// <summary>
        /// Adds email to pelvovo_sessionInfo, while ctiApplication.SessionInfo takes only the
        /// domain.
        /// </summary>
        void pelvovo_sessionInfo2(string domain, string name, string number, string cn, string dn, string email);
        void pelvovo_log(string message);
        /// <summary>
        /// type is a string here, while ctiApplication.SetDevice takes a bool noRemoteVideo in that
        /// position.
        /// </summary>
        void pelvovo_device(string id, string name, string type);
        /// <summary>
        /// The three storage calls share a string id key; load returns a string and save takes one.
        /// </summary>
        string pelvovo_load_storage(string id);
        void pelvovo_save_storage(string id, string value);
        void pelvovo_delete_storage(string id);
        void pelvovo_set_search_config(string name_attr, string number_attr, string detail_attr);
        /// <summary>
        /// Returns nothing itself; ctiApplication declares SearchComplete with a string result.
        /// </summary>
        void pelvovo_search_contacts(string search_string);
        void pelvovo_normalize_number_result(string context, string number);
        void pelvovo_focus(string title);
        /// <summary>
        /// Each pelvovo_browser_ flag pairs with a method or method group above, one flag for each
        /// variant.
        /// </summary>
        bool pelvovo_browser { get; }
        /// <summary>
        /// The only capability member that is a string rather than a bool.
        /// </summary>
        string pelvovo_browser_version { get; }
        bool pelvovo_browser_redundancy { get; }
        bool pelvovo_browser_credentials { get; }
        bool pelvovo_browser_updateXml { get; }
        bool pelvovo_browser_sessionInfo { get; }
        bool pelvovo_browser_sessionInfo2 { get; }
        bool pelvovo_browser_log { get; }
        bool pelvovo_browser_notifications { get; }
        bool pelvovo_browser_notificationsVisibility { get; }
        bool pelvovo_browser_notificationsVisibility2 { get; }
        bool pelvovo_browser_notificationsVisibility3 { get; }
        bool pelvovo_browser_externalApplication { get; }
        bool pelvovo_browser_externalApplication2 { get; }
        bool pelvovo_browser_externalApplicationTrigger { get; }
        bool pelvovo_browser_externalApplicationTrigger2 { get; }
        bool pelvovo_browser_storage { get; }
        bool pelvovo_browser_search { get; }
        bool pelvovo_browser_focus { get; }
    }
    /// <summary>
    /// Besides the counterparts of container calls, it declares load start and completion, default
    /// username and password, a SupportsExternalApplication check and SearchComplete.
    /// </summary>
    public interface ctiApplication 
    {
        void LoadComplete();
        void LoadStarted();
        void SetActive(bool active);
        void Credentials(string username, string password);
        string DefaultUsername();
        string DefaultPassword();
        void SessionInfo(string domain);
        void SetDevice(string id, string name, bool noRemoteVideo);
        void ShowNotification(string title, string msg, string severity);
        void Show();
        int AddNotification(string title, string text, bool autoHide, string callbackMessage, string callbackMessageAccept, string callbackMessageReject, string callbackMessageExternalApplication);
        /// <summary>
        /// The parameter list matches pelvovo_add_notification_visibility3, the widest container
        /// variant.
        /// </summary>
        int AddNotificationVisiblity(string title, string text, string callbackMessage, string textOnline, string textPresence, string textNote, string textOtf, string textDialog, string textIds, string textOnlineDescription, string textPresenceDescription, string textNoteDescription, string textOtfDescription, string textDialogDescription, string textIdsDescription);
        void UpdateNotification(int id, string title, string text);
        void RemoveNotification(int id);
        bool SupportsExternalApplication();
        string GetExternalApplicationName();
        /// <summary>
        /// Takes the six-parameter form of the container's 2 variants; the first parameter is named
        /// number here but name in the container.
        /// </summary>
        void OpenExternalApplication(string number, string uri, string display, string conf, string international, string national);
        void TriggerExternalApplication(string number, string uri, string display, string conf, string international, string national);
        void SetSearchConfig(string name_attr, string number_attr, string detail_attr);
        void SearchContacts(string search_string);
        void SearchComplete(string result);
        void Focus(string title);
    }
}
