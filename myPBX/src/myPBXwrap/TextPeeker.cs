using System;
using System.Windows.Forms;

namespace myPBXwrap
{
    /// <summary>
    /// Receives text that an ITextPeeker obtains after StartGetText.
    /// </summary>
    public interface ITextPeekerUser
    {
        void GotText(string text);
    }

    public interface ITextPeeker
    {
        bool Initialized { get; }
        void Close();

        void StartGetText();
        void RegisterHandle(IntPtr Handle);
        void DeregisterHandle();
        /// <summary>
        /// Takes the window message by ref so the implementation can read and change it in place.
        /// </summary>
        void WndProc(ref Message m);
    }
}

namespace myPBXwrap
{
    /// <summary>
    /// Gets the selected text of the foreground window: copies it with Ctrl+C and takes it from
    /// the clipboard when the registered window is told of the change.
    /// </summary>
    public class TextPeeker : ITextPeeker
    {
        private readonly ITextPeekerUser user;
        private readonly pelvovo.Common.ITrace trace;
        // How long after the hotkey's Ctrl+C a clipboard change is taken as the selected text.
        private static readonly TimeSpan CopyWait = TimeSpan.FromSeconds(1);
        private IntPtr handle;
        private DateTime waitingUntil;

        public bool Initialized { get; private set; }

        public TextPeeker(ITextPeekerUser user, pelvovo.Common.ITrace trace)
        {
            this.user = user;
            this.trace = trace;
        }

        public void RegisterHandle(IntPtr Handle)
        {
            try
            {
                handle = Handle;
                Initialized = User32.AddClipboardFormatListener(Handle);
            }
            catch (Exception ex)
            {
                trace.Trace("TextPeeker: RegisterHandle failed: {0}", ex.Message);
            }
        }

        public void DeregisterHandle()
        {
            if (Initialized)
                User32.RemoveClipboardFormatListener(handle);
            Initialized = false;
        }

        public void Close()
        {
            DeregisterHandle();
        }

        public void StartGetText()
        {
            if (Initialized)
            {
                waitingUntil = DateTime.Now + CopyWait;
                SendKeys.SendWait("^c");
            }
        }

        public void WndProc(ref Message m)
        {
            if (m.Msg == User32.WM_CLIPBOARDUPDATE && DateTime.Now < waitingUntil)
            {
                waitingUntil = DateTime.MinValue;
                if (Clipboard.ContainsText())
                    user.GotText(Clipboard.GetText());
            }
        }
    }
}
