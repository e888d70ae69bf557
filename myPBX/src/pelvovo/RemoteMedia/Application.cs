namespace pelvovo.RemoteMedia
{
    /// <summary>
    /// A window or desktop that can be shared, as the collaboration library lists it.
    /// </summary>
    public class Application
    {
        public Application(int hwnd, string friendlyName, int isDesktop)
        {
            Hwnd = hwnd;
            FriendlyName = friendlyName;
            is_desktop = isDesktop;
        }

        public int Hwnd { get; set; }
        public int is_desktop { get; set; }
        public string FriendlyName { get; set; }
        public bool shared { get; set; }
        public bool selected { get; set; }
    }
}
