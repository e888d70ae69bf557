/*
 * Exposes a COM-visible set of pelvovo_* methods and properties that forward calls to the hosting
 * WinForms application, its storage and its office integration. Nearly every method wraps its work
 * in parent.Invoke, so the call runs on the form's UI thread and the caller blocks until it
 * finishes. Methods that return a value write it into a local captured by the delegate and return
 * it after Invoke comes back. The pelvovo_browser_* properties report which features this
 * container supports: most are constant true, and the external-application ones ask the
 * application on each read. The only state kept here is the last title set.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using pelvovo;
using pelvovo.OfficeIntegration;

using pelvovo.DomStorage;
using pelvovo.Common;
using System.Security.Permissions;

namespace myPBXwrap
{
    /// <summary>
    /// ComVisible(true) makes the public members reachable by COM clients, and the PermissionSet
    /// attribute demands full trust from callers under code access security.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ctiWinFormContainer : ctiContainer
    {
        /// <summary>
        /// Used as the Invoke target, so forwarded work always runs on the thread that created this
        /// form, and pelvovo_setTitle also writes its caption.
        /// </summary>
        private Form parent;
        /// <summary>
        /// Receives most forwarded calls: notifications, external applications, load state,
        /// credentials, device, search and focus.
        /// </summary>
        private ctiApplication parentApplication;
        /// <summary>
        /// Created by the constructor rather than passed in, so each container has its own
        /// instance; it handles XML update results and normalized-number results.
        /// </summary>
        private MyPBXOfficeIntegration office;
        /// <summary>
        /// Key/value persistence reached only through the three storage methods, and always on the
        /// UI thread.
        /// </summary>
        private IDomStorage storage;
        private ITrace trace;
        /// <summary>
        /// This holds the last title set by the page; "??" remains until pelvovo_setTitle is
        /// called.
        /// </summary>
        private string title = "??";
        /// <summary>
        /// Stores the collaborators without checking them; a null parent or trace makes the first
        /// forwarded call throw NullReferenceException.
        /// </summary>
        public ctiWinFormContainer(Form parent, ctiApplication parentApplication, IDomStorage storage, ITrace trace)
        {
            this.parent = parent;
            this.parentApplication = parentApplication;
            this.storage = storage;
            this.trace = trace;
            this.office = new MyPBXOfficeIntegration();
        }

        // GUI

        public void pelvovo_popUp()
        {
            // Control.Invoke is synchronous: it marshals the delegate to the form's UI thread and
            // waits, and an exception thrown inside comes back to the caller. If the form's handle
            // has not been created yet, Invoke throws InvalidOperationException.
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_popUp()");
                parentApplication.Show();
            });
        }

        public void pelvovo_popDown()
        {
            // Only traces; no window is hidden or changed.
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_popDown()");
            });
        }

        public void pelvovo_setTitle(String title)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_setTitle({0})", title);
                // The caption and the cached field are updated together so the field matches what
                // the page last requested.
                parent.Text = title;
                this.title = title;
            });
        }

        public void pelvovo_notify(string title, string msg, string severity)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_notify({0}, {1}, {2})", title, msg, severity);
                parentApplication.ShowNotification(title, msg, severity);
            });
        }

        public void pelvovo_notify_window(string window, string title, string msg, string severity)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                // The delegate already runs on the UI thread, so pelvovo_notify's own Invoke runs
                // inline instead of queuing and deadlocking.
                trace.Trace("myPBX: pelvovo_notify_window({0}, {1}, {2}, {3})", window, title, msg, severity);
                // This runs on the UI thread already, so the nested Invoke in pelvovo_notify
                // executes inline. The window argument is only traced and does not affect the
                // notification.
                this.pelvovo_notify(title, msg, severity);
            });
        }

        public int pelvovo_add_notification(string title, string text, bool autoHide, string callbackMessage, string callbackMessageAccept, string callbackMessageReject, string callbackMessageExternalApplication)
        {
            // Assigned inside the delegate; because Invoke waits for the delegate, id holds the
            // application's value by the time it is returned.
            int id = 0;
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_add_notification({0}, {1}, {2}, {3}, {4}, {5}, {6})", title, text, autoHide, callbackMessage, callbackMessageAccept, callbackMessageReject, callbackMessageExternalApplication);
                id = parentApplication.AddNotification(title, text, autoHide, callbackMessage, callbackMessageAccept, callbackMessageReject, callbackMessageExternalApplication);
                trace.Trace("myPBX: pelvovo_add_notification id={0}", id);
            });
            return id;
        }
        public int pelvovo_add_notification_visibility(string title, string text, string callbackMessage, string textOnline, string textPresence, string textDialog, string textIds)
        {
            int id = 0;
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_add_notification_visibility({0}, {1}, {2})", title, text, callbackMessage);
                // Positional mapping into the fifteen-argument overload: only online, presence,
                // dialog and ids texts are passed; note, otf and all six descriptions go as null.
                id = parentApplication.AddNotificationVisiblity(title, text, callbackMessage, textOnline, textPresence, null, null, textDialog, textIds, null, null, null, null, null, null);
                trace.Trace("myPBX: pelvovo_add_notification id={0}", id);
            });
            return id;
        }
        public int pelvovo_add_notification_visibility2(string title, string text, string callbackMessage, string textOnline, string textPresence, string textNote, string textDialog, string textIds)
        {
            int id = 0;
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_add_notification_visibility2({0}, {1}, {2})", title, text, callbackMessage);
                // Same as the first variant but also passes textNote; otf and the descriptions
                // stay null.
                id = parentApplication.AddNotificationVisiblity(title, text, callbackMessage, textOnline, textPresence, textNote, null, textDialog, textIds, null, null, null, null, null, null);
                trace.Trace("myPBX: pelvovo_add_notification id={0}", id);
            });
            return id;
        }
        public int pelvovo_add_notification_visibility3(string title, string text, string callbackMessage, string textOnline, string textPresence, string textNote, string textOtf, string textDialog, string textIds, string textOnlineDescription, string textPresenceDescription, string textNoteDescription, string textOtfDescription, string textDialogDescription, string textIdsDescription)
        {
            int id = 0;
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_add_notification_visibility3({0}, {1}, {2})", title, text, callbackMessage);
                // Passes every argument straight through, so this is the full form the other two
                // variants fill with nulls.
                id = parentApplication.AddNotificationVisiblity(title, text, callbackMessage, textOnline, textPresence, textNote, textOtf, textDialog, textIds, textOnlineDescription, textPresenceDescription, textNoteDescription, textOtfDescription, textDialogDescription, textIdsDescription);
                trace.Trace("myPBX: pelvovo_add_notification id={0}", id);
            });
            return id;
        }

        /// <summary>
        /// The id is the value returned earlier by one of the add methods; what an unknown id does
        /// is up to the application.
        /// </summary>
        public void pelvovo_update_notification(Int32 id, string title, string text)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_update_notification({0}, {1}, {2})", id, title, text);
                parentApplication.UpdateNotification(id, title, text);
            });
        }

        public void pelvovo_remove_notification(Int32 id)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_remove_notification({0})", id);
                parentApplication.RemoveNotification(id);
            });
        }

        public void pelvovo_open_external_application(string number, string uri, string display, string conf)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                // Delegates to the six-argument form with null international and national numbers;
                // the nested Invoke runs inline because this is already the UI thread.
                pelvovo_open_external_application2(number, uri, display, conf, null, null);
            });
        }

        public void pelvovo_open_external_application2(string number, string uri, string display, string conf, string international, string national)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_open_external_application({0}, {1}, {2}, {3}, {4}, {5})", number, uri, display, conf, international, national);
                parentApplication.OpenExternalApplication(number, uri, display, conf, international, national);
            });
        }

        public void pelvovo_trigger_external_application(string number, string uri, string display, string conf)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                // Same pattern as pelvovo_open_external_application, with null international and
                // national numbers.
                pelvovo_trigger_external_application2(number, uri, display, conf, null, null);
            });
        }

        public void pelvovo_trigger_external_application2(string number, string uri, string display, string conf, string international, string national)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_trigger_external_application({0}, {1}, {2}, {3}, {4}, {5})", number, uri, display, conf, international, national);
                parentApplication.TriggerExternalApplication(number, uri, display, conf, international, national);
            });
        }

        public string pelvovo_get_external_application_name()
        {
            // Stays null only if the application returns null; otherwise holds its name after
            // Invoke returns.
            string name = null;
            parent.Invoke((MethodInvoker)delegate
            {
                name = parentApplication.GetExternalApplicationName();
                trace.Trace("myPBX: pelvovo_get_external_application_name()={0}", name);
            });
            return name;
        }

        public void pelvovo_close()
        {
            // Kept callable for older pages; runs on the caller's thread without Invoke and does
            // nothing but trace.
            trace.Trace("myPBX: pelvovo_close() (deprecated)");
        }

        public void pelvovo_alive()
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_alive()");
                // The page reports it is alive, which the application treats as load completion;
                // pelvovo_reloading signals the opposite transition through LoadStarted.
                parentApplication.LoadComplete();
            });
        }

        public void pelvovo_reloading()
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_reloading()");
                parentApplication.LoadStarted();
            });
        }

        public void pelvovo_credentials(string username, string password)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                // The password is never traced: null or empty logs as an empty string, anything
                // else as four asterisks.
                trace.Trace("myPBX: pelvovo_credentials({0}, {1})", username, string.IsNullOrEmpty(password) ? "" : "****");
                this.parentApplication.Credentials(username, password);
            });
        }


        public void pelvovo_setActive(bool active)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_setActive({0})", active);
                // The active flag goes first to this application instance and then to the static
                // COMServer, both on the UI thread.
                this.parentApplication.SetActive(active);
                COMServer.SetActive(active);
            });
        }

        public string pelvovo_getUser()
        {
            string result = null;
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_getUser()");
                string windowsLogin;
                try
                {
                    // GetCurrent can throw, so any failure yields an empty login and the method
                    // returns an empty string.
                    windowsLogin = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                }
                catch
                {
                    windowsLogin = "";
                }
                if (windowsLogin.Contains('@'))
                {
                    result = windowsLogin.Substring(0, windowsLogin.IndexOf('@'));
                }
                else if (windowsLogin.Contains('\\'))
                {
                    result = windowsLogin.Substring(windowsLogin.IndexOf('\\') + 1);
                }
                else
                {
                    result = windowsLogin;
                }
            });
            return result;
        }

        //web

        public void pelvovo_updateXml(string xml)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                // The full XML is written to the trace before and after the office integration
                // processes it.
                trace.Trace("myPBX: web update-result: " + xml);
                this.office.MyPBXXmlCallback(xml);
                trace.Trace("myPBX: web update-result processed by launcher");
            });
        }

        public void pelvovo_log(string message)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: web " + message);
            });
        }

        public void pelvovo_sessionInfo(string domain, string name, string number, string cn, string dn)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_sessionInfo({0}, {1}, {2}, {3}, {4})", domain, name, number, cn, dn);
                // This older entry point has no email, so COMServer receives null for it; the
                // application itself gets only the domain.
                COMServer.SessionInfo(domain, name, number, cn, dn, null);
                this.parentApplication.SessionInfo(domain);
            });
        }

        public void pelvovo_sessionInfo2(string domain, string name, string number, string cn, string dn, string email)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_sessionInfo2({0}, {1}, {2}, {3}, {4}, {5})", domain, name, number, cn, dn, email);
                // Same as pelvovo_sessionInfo but forwards the email to COMServer.
                COMServer.SessionInfo(domain, name, number, cn, dn, email);
                this.parentApplication.SessionInfo(domain);
            });
        }

        public void pelvovo_device(string id, string name, string type)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_device({0}, {1}, {2})", id, name, type);
                // The type string is reduced to a flag: null, empty or whitespace gives false, and
                // any other text gives true.
                parentApplication.SetDevice(id, name, !string.IsNullOrWhiteSpace(type));
            });
        }
        public bool pelvovo_browser { get { return true; } }
        public string pelvovo_browser_version { get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
        public bool pelvovo_browser_redundancy { get { return true; } }
        public bool pelvovo_browser_credentials { get { return true; } }
        public bool pelvovo_browser_updateXml { get { return true; } }
        public bool pelvovo_browser_log { get { return true; } }
        public bool pelvovo_browser_sessionInfo { get { return true; } }
        public bool pelvovo_browser_sessionInfo2 { get { return true; } }
        public bool pelvovo_browser_device { get { return true; } }
        public bool pelvovo_browser_notifications { get { return true; } }
        public bool pelvovo_browser_notificationsVisibility { get { return true; } }
        public bool pelvovo_browser_notificationsVisibility2 { get { return true; } }
        public bool pelvovo_browser_notificationsVisibility3 { get { return true; } }
        /// <summary>
        /// All four external-application capability flags read the same application check on every
        /// access, without Invoke, so it runs on the caller's thread.
        /// </summary>
        public bool pelvovo_browser_externalApplication { get { return parentApplication.SupportsExternalApplication(); } }
        public bool pelvovo_browser_externalApplicationTrigger { get { return parentApplication.SupportsExternalApplication(); } }
        public bool pelvovo_browser_externalApplication2 { get { return parentApplication.SupportsExternalApplication(); } }
        public bool pelvovo_browser_externalApplicationTrigger2 { get { return parentApplication.SupportsExternalApplication(); } }

        // storage

        public void pelvovo_save_storage(string id, string value)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                // Only the key is traced, so stored values never appear in the trace.
                trace.Trace("myPBX: pelvovo_save_storage({0})", id);
                storage.Save(id, value);
            });
        }

        public string pelvovo_load_storage(string id)
        {
            string result = null;
            parent.Invoke((MethodInvoker)delegate
            {
                result = storage.Load(id);
                // The trace reports only found or not found; a whitespace-only value is reported
                // as not found but is still returned unchanged.
                trace.Trace("myPBX: pelvovo_load_storage({0}) {1}", id, string.IsNullOrWhiteSpace(result) ? "not found" : "found");
            });
            return result;
        }

        public void pelvovo_delete_storage(string id)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_delete_storage({0})", id);
                // Whether deleting a missing key is an error depends on the storage
                // implementation.
                storage.Delete(id);
            });
        }
        public bool pelvovo_browser_storage { get { return true; } }

        // search
        public void pelvovo_set_search_config(string name_attr, string number_attr, string detail_attr)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_set_search_config(\"{0}\", \"{1}\", \"{2}\")", name_attr, number_attr, detail_attr);
                // The three attribute names are passed through unchanged, and results from later
                // searches depend on them.
                parentApplication.SetSearchConfig(name_attr, number_attr, detail_attr);
            });
        }

        public void pelvovo_search_contacts(string search_string)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_search_contacts({0})", search_string);
                // No result is returned here; pelvovo_search_contacts only starts the search in
                // the application.
                parentApplication.SearchContacts(search_string);
            });
        }
        public void pelvovo_normalize_number_result(string context, string number)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_normalize_number_result(\"{0}\", \"{1}\")", context, number);
                // Completes a number-normalization round trip by passing the page's result and its
                // context back to the office integration.
                office.MyPBXNormalizeNumberResult(context, number);
            });
        }
        public bool pelvovo_browser_search { get { return true; } }

        // focus
        public void pelvovo_focus(string title)
        {
            parent.Invoke((MethodInvoker)delegate
            {
                trace.Trace("myPBX: pelvovo_focus(\"{0}\")", title);
                // The title argument is passed to the application as given and is not compared
                // with the cached title field.
                parentApplication.Focus(title);
            });
        }
        public bool pelvovo_browser_focus { get { return true; } }

        /// <summary>
        /// Both defaults are read from the application on every access, on the caller's thread
        /// without Invoke.
        /// </summary>
        public string pelvovo_default_username { get { return parentApplication.DefaultUsername(); } }
        public string pelvovo_default_password { get { return parentApplication.DefaultPassword(); } }
    }
}
