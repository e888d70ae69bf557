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
