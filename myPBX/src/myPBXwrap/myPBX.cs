/*
 * Wraps two pieces of a PBX client: a WPF user control with a participant combo box and
 * control/uncontrol buttons that pass the user's choices on to a collaboration preview, and an XML
 * handler that turns PBX update messages into calls on COMServer. For the XML path,
 * MyPBXXmlCallback parses the document and passes an "update" root to MyPBXUpdate. MyPBXUpdate
 * sends each child element to one handler picked by element name. Each handler reads its values
 * from the element's attributes and makes a single COMServer call.
 */
using pelvovo.Common;
using myPBXwrap;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using pelvovo.OfficeIntegration;
using pelvovo.RemoteMedia;
using System.Xml;


namespace myPBXwrap
{
    /// <summary>
    /// Interaction logic for myPartControl.xaml
    /// </summary>
    public partial class myPartControl : UserControl
    {
        /// <summary>
        /// Receives the diagnostic lines written when the selection changes.
        /// </summary>
        private ITrace Trace { get; set; }
        /// <summary>
        /// Receives selection changes and control/uncontrol button clicks, so this control only
        /// forwards user actions and keeps no sharing state of its own.
        /// </summary>
        private ICollaborationPreview AppSharingWindow { get; set; }

        /// <summary>
        /// Index that was selected at the last handled selection change, or -1 before any. It is
        /// written only after a change that added an item.
        /// </summary>
        public int old_index = -1;


        /// <summary>
        /// The collaborator references must be assigned after InitializeComponent, because the
        /// template and named elements such as myCombo exist only after it.
        /// </summary>
        public myPartControl(ITrace trace, ICollaborationPreview appSharingWindow)
        {
            InitializeComponent();
            Trace = trace;
            AppSharingWindow = appSharingWindow;

            // The combo starts bound to a new empty collection with no selection, so no
            // participant is chosen until items are added and one is picked.
            var myPartDataList = new ObservableCollection<myPartData>();

            DataContext = this;
            myCombo.ItemsSource = myPartDataList;
            
            myCombo.SelectedIndex = -1;
            
        }

        /// <summary>
        /// Updates the editable text and the control button to match the selection, then reports
        /// the new index to the preview.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = myCombo.SelectedIndex;
            Trace.Trace("Participant: count rem = " + e.RemovedItems.Count + " sel=" + index + " old index=" + old_index+ " ev="+e.RemovedItems+" ev1="+e.AddedItems.Count+" src="+e.OriginalSource);
            // A change that adds nothing, such as clearing the list or deselecting, returns before
            // old_index or the preview are touched. The preview therefore never receives a
            // "nothing added" change.
            if(e.AddedItems.Count == 0)
            {
                Trace.Trace("Participant List was cleared. Do nothing.");
                return;
            }
            //change control button
            TextBox editableTextBox = (TextBox)myCombo.Template.FindName("PART_EditableTextBox", myCombo);

            // With no item selected, the user can type into the editable box and the control
            // button is shown but disabled and grey. Once a participant is chosen, the box is
            // hidden and the button is enabled. That branch leaves the uncontrol button's
            // visibility as it was.
            if (index == -1)
            {
                //editable text and control button
                editableTextBox.Visibility = Visibility.Visible;
                myControlButton.IsEnabled = false;
                myControlButton.Foreground = Brushes.Gray;
                myControlButton.Visibility = Visibility.Visible;
                myUncontrolButton.Visibility = Visibility.Hidden;
            } else
            {
                editableTextBox.Visibility = Visibility.Hidden;
                myControlButton.IsEnabled = true;
                myControlButton.Foreground = Brushes.White;
                myControlButton.Visibility = Visibility.Visible;
            }
            
            old_index = index;
            // The preview is told about every handled change, including index -1.
            AppSharingWindow.SelectedIndexChanged(index,1);
        }

        private void ComboBox_OnControlClick(object sender, RoutedEventArgs e)
        {
            
            // The preview is notified before the buttons swap, so the uncontrol button appears
            // only after the control request has been passed on.
            AppSharingWindow.controlButton_Click();
            myControlButton.Visibility = Visibility.Hidden;
            myUncontrolButton.Visibility = Visibility.Visible;
        }

        private void ComboBox_OnUncontrolClick(object sender, RoutedEventArgs e)
        {
            // Only notifies the preview. The buttons do not swap back here, so showing the control
            // button again depends on a later selection change.
            AppSharingWindow.uncontrolButton_Click();
        }

    }

    /// <summary>
    /// One combo entry: a text value and two brushes.
    /// </summary>
    public class myPartData
        {
            public string Part { get; set; }
            public SolidColorBrush BPart { get; set; }
            public SolidColorBrush FPart { get; set; }
        public myPartData() { }
        }


    class MyPBXOfficeIntegration
    {
        /// <summary>
        /// update with full details of contacts
        /// </summary>
        public void MyPBXXmlCallback(string xml)
        {
            // With the resolver set to null, DTDs and external entities in the incoming XML are
            // not fetched. LoadXml throws on malformed input before any dispatch happens.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // Only the root element's name is checked. "error" and any other name are silently
            // ignored.
            switch (doc.DocumentElement.Name)
            {
                case "update":
                    MyPBXUpdate(doc.DocumentElement);
                    break;
                case "error":
                    break;
            }
        }

        public void MyPBXNormalizeNumberResult(string context, string number)
        {
            COMServer.NormalizeNumberResult(context, number);
        }


        private void MyPBXUpdate(XmlElement root)
        {
            // "/update" is an absolute path evaluated from the document, so it matches only the
            // root element when that root is named update. The outer loop therefore runs at most
            // once. Children with unknown names are skipped, and paired names such as add-call and
            // add-contact-call share one handler.
            XmlNodeList list = root.SelectNodes("/update");
            foreach (XmlNode node in list)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    switch (child.Name)
                    {
                        case "remove-contact":
                            MyPBXRemoveContact(child);
                            break;
                        case "remove-call":
                        case "remove-contact-call":
                            MyPBXRemoveContactCall(child);
                            break;
                        case "add-contact":
                             MyPBXAddContact(child);
                             break;
                        case "update-contact-state":
                        case "update-contact":
                             MyPBXUpdateContact(child);
                             break;
                        case "update-contact-presence":
                        case "update-presence":
                            MyPBXUpdatePresence(child);
                            break;
                        case "ep-display":
                            MyPBXEpDisplay(child);
                            break;
                        case "ep-presence":
                            MyPBXEpPresence(child);
                            break;
                        case "ep-complete":
                            MyPBXEpComplete(child);
                            break;
                        case "add-call":
                        case "add-contact-call":
                            MyPBXAddContactCall(child);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports completion for the first "name" attribute found. If there is no such attribute,
        /// COMServer is not called.
        /// </summary>
        private void MyPBXEpComplete(XmlNode node)
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (attribute.Name == "name")
                {
                    COMServer.EpRequestComplete(attribute.Value);
                    break;
                }
            }
        }

        /// <summary>
        /// Both "name" and "h323" write the lowercased name, and both "number" and "displaynumber"
        /// write the display number. The later attribute in document order wins: name="Ann"
        /// h323="B7" gives "b7". Email stays null when absent, while the other values default to
        /// "".
        /// </summary>
        private void MyPBXEpDisplay(XmlNode node)
        {
            string name = "";
            string displayname = "";
            string displaynumber = "";
            string email = null;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "name":
                        name = attribute.Value.ToLower();
                        break;
                    case "h323":
                        name = attribute.Value.ToLower();
                        break;
                    case "number":
                        displaynumber = attribute.Value;
                        break;
                    case "displayname":
                        displayname = attribute.Value;
                        break;
                    case "displaynumber":
                        displaynumber = attribute.Value;
                        break;
                    case "email":
                        email = attribute.Value.ToLower();
                        break;
                }
            }
            COMServer.EpRequestDisplay(name, displaynumber, displayname, email);
        }

        private void MyPBXEpPresence(XmlNode node)
        {
            string phone_state = "";
            string im_status = "";
            string activity = "";
            string note = "";
            string name = "";
            string number = "";
            bool hasCalls = false;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "name":
                        name = attribute.Value.ToLower();
                        break;
                    case "number":
                        number = attribute.Value;
                        break;
                    case "phone-status":
                        phone_state = attribute.Value;
                        break;
                    case "im-status":
                        im_status = attribute.Value;
                        break;
                    case "activity":
                        activity = attribute.Value;
                        break;
                    case "note":
                        note = attribute.Value;
                        break;
                    case "has-calls":
                        // Convert.ToBoolean accepts only "true" or "false" (case-insensitive). A
                        // value such as "1" throws a FormatException, which aborts the whole
                        // update.
                        hasCalls = Convert.ToBoolean(attribute.Value);
                        break;
                }
            }
            COMServer.EpRequestPresence(name, number, phone_state, im_status, activity, note, hasCalls);
        }

        /// <summary>
        /// The contact id comes from the "contact" attribute, not "id". If the attribute is
        /// missing, id 0 is passed. Negative, non-numeric or larger-than-uint values make
        /// Convert.ToUInt32 throw.
        /// </summary>
        private void MyPBXAddContactCall(XmlNode node)
        {
            uint id = 0;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "contact":
                        id = Convert.ToUInt32(attribute.Value);
                        break;
                }
            }
            COMServer.AddContactCall(id);
        }

        /// <summary>
        /// Reads the same "contact" attribute as MyPBXAddContactCall, so adding and removing a call
        /// refer to the same contact id.
        /// </summary>
        private void MyPBXRemoveContactCall(XmlNode node)
        {
            uint id = 0;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "contact":
                        id = Convert.ToUInt32(attribute.Value);
                        break;
                }
            }
            COMServer.RemoveContactCall(id);
        }

        /// <summary>
        /// Unlike the call handlers, this one takes the contact id from the "id" attribute. If it
        /// is missing, id 0 is passed.
        /// </summary>
        private void MyPBXRemoveContact(XmlNode node)
        {
            uint id = 0;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "id":
                        id = Convert.ToUInt32(attribute.Value);
                        break;
                }
            }
            COMServer.RemoveContact(id);
        }

        /// <summary>
        /// New contacts are registered with a lowercased name, a null fourth argument and
        /// APPEAR_OFFLINE. Their real presence has to arrive through a later update-presence
        /// element.
        /// </summary>
        private void MyPBXAddContact(XmlNode node)
        {
            uint id = 0;
            string name = "";
            string number = "";
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "name":
                        name = attribute.Value.ToLower();
                        break;
                    case "id":
                        id = Convert.ToUInt32(attribute.Value);
                        break;
                    case "number":
                        number = attribute.Value;
                        break;
                }
            }
            COMServer.AddContact(id, name, number, null, AVAILABILITY.APPEAR_OFFLINE);
        }

        private void MyPBXUpdatePresence(XmlNode node)
        {
            uint id = 0;
            string phone_status = "";
            string im_status = "";
            string activity = "";
            string note = "";
            string displayActivity = "";
            string displayNote = "";
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "id":
                        id = Convert.ToUInt32(attribute.Value);
                        break;
                    case "phone-status":
                        phone_status = attribute.Value;
                        break;
                    case "im-status":
                        im_status = attribute.Value;
                        break;
                    case "activity":
                        activity = attribute.Value;
                        break;
                    case "note":
                        note = attribute.Value;
                        break;
                    case "display-activity":
                        displayActivity = attribute.Value;
                        break;
                    case "display-note":
                        displayNote = attribute.Value;
                        break;
                }
            }
            // The display pair replaces the plain pair as a whole. If either display value is
            // non-empty, both are used even when one is empty. For example, display-note="away"
            // with activity="busy" passes activity "" and note "away".
            if (displayActivity != "" || displayNote != "")
                COMServer.UpdateContactPresence(id, phone_status, im_status, displayActivity, displayNote);
            else
                COMServer.UpdateContactPresence(id, phone_status, im_status, activity, note);
        }

        /// <summary>
        /// "display"/"displayname" and "number"/"displaynumber" are aliases where the last one in
        /// document order wins. Name is lowercased, but email is passed unchanged, unlike in
        /// MyPBXEpDisplay.
        /// </summary>
        private void MyPBXUpdateContact(XmlNode node)
        {
            uint id = 0;
            string number = "";
            string displayname = "";
            string name = "";
            string email = "";
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "name":
                        name = attribute.Value.ToLower();
                        break;
                    case "id":
                        id = Convert.ToUInt32(attribute.Value);
                        break;
                    case "displayname":
                        displayname = attribute.Value;
                        break;
                    case "display":
                        displayname = attribute.Value;
                        break;
                    case "displaynumber":
                        number = attribute.Value;
                        break;
                    case "number":
                        number = attribute.Value;
                        break;
                    case "email":
                        email = attribute.Value;
                        break;
                }
            }
            COMServer.UpdateContact(id, name, number, displayname, email);
        }
    }
}
