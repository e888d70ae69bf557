using System.Windows.Forms;

namespace myPBXwrap
{
    /// <summary>
    /// A global hotkey as the settings dialog offers it: a key and the modifier bits of
    /// RegisterHotKey (1 Alt, 2 Ctrl, 4 Shift, 8 Win).
    /// </summary>
    public class HotKey
    {
        public class MODKEY
        {
            public readonly int type;

            public MODKEY(int type)
            {
                this.type = type;
            }

            public override string ToString()
            {
                string text = "";
                if ((type & 2) != 0) text += "Ctrl + ";
                if ((type & 1) != 0) text += "Alt + ";
                if ((type & 4) != 0) text += "Shift + ";
                if ((type & 8) != 0) text += "Win + ";
                return text;
            }
        }

        public class HotKeyObject
        {
            public Keys HotKey { get; private set; }
            public MODKEY Modifier { get; private set; }

            /// <summary>
            /// The text the combo shows.
            /// </summary>
            public string HotKeyID { get; set; }

            public HotKeyObject(Keys hotKey, MODKEY modifier)
            {
                HotKey = hotKey;
                Modifier = modifier;
                HotKeyID = modifier.ToString() + hotKey;
            }

            public override bool Equals(object obj)
            {
                var other = obj as HotKeyObject;
                return other != null && other.HotKey == HotKey && other.Modifier.type == Modifier.type;
            }

            public override int GetHashCode()
            {
                return (int)HotKey ^ (Modifier.type << 16);
            }

            public override string ToString()
            {
                return HotKeyID;
            }
        }
    }
}
