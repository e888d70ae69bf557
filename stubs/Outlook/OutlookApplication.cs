// Stand-in for Outlook's automation object ("Outlook.Application"): only the members the program
// calls to search the contacts. The contacts are the ones a test or try puts into Contacts.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Outlook
{
    [ComVisible(true)]
    [ProgId("Outlook.Application")]
    public class OutlookApplication
    {
        public static readonly List<ContactItem> Contacts = new List<ContactItem>();

        public Folder GetNamespace(string type)
        {
            return new Folder();
        }
    }

    public class Folder
    {
        /// <summary>
        /// Every folder is the contacts folder here.
        /// </summary>
        public Folder GetDefaultFolder(int folderType)
        {
            return this;
        }

        public List<ContactItem> Items
        {
            get { return OutlookApplication.Contacts; }
        }
    }

    public class ContactItem
    {
        public string FullName { get; set; }
        public string CompanyName { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
    }
}
