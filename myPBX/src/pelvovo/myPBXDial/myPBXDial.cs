namespace pelvovo.myPBXDial
{
    /// <summary>
    /// The dialer program myPBXDial.exe; the installer registers it for these URL schemes.
    /// </summary>
    public static class myPBXDial
    {
        public static readonly string[] handlers = { "tel", "callto", "sip" };
    }
}
