namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// A person Office asked about who is not one of the page's contacts: collected from the page's
    /// ep-display and ep-presence answers until ep-complete and the normalized number bring it to
    /// Office (UCOfficeIntegration.AddVolatileContact).
    /// </summary>
    class VolatileContact
    {
        internal string signinName;
        internal string h323 = "";
        internal string phoneWork = "";
        internal string displayName = "";
        // null until the page sent the presence
        internal string phoneStatus, imStatus, activity, note;
        internal bool hasCalls;

        internal VolatileContact(string name)
        {
            signinName = name.ToLower();
        }

        internal VolatileContact(string signinName, string h323, string number, string displayName)
        {
            this.signinName = signinName;
            this.h323 = h323;
            phoneWork = number;
            this.displayName = displayName;
        }

        internal void Update(string note, string phoneStatus, string imStatus, string activity, bool hasCalls)
        {
            this.note = note;
            this.phoneStatus = phoneStatus;
            this.imStatus = imStatus;
            this.activity = activity;
            this.hasCalls = hasCalls;
        }
    }
}
