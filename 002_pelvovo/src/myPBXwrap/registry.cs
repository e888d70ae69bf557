using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace myPBXwrap
{
    class registry
    {
        public static RegistryKey getRegKey(RegistryKey root, string[] path)
        {
            // A null path means the root key itself is used, with nothing created.
            if(path == null)
                return root;
            try
            {
                RegistryKey k = root;
                foreach (string name in path)
                {
                    // CreateSubKey opens the subkey if it exists and creates it if not, so reading
                    // also creates every missing key along the path. A null result stops the walk
                    // and the caller gets null.
                    if ((k = k.CreateSubKey(name)) == null)
                        return null;
                }
                return k;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }
        }

        public static object readValue(RegistryKey root, string[] path, string name, object defval)
        {
            try
            {
                RegistryKey k;
                if ((k = getRegKey(root, path)) == null)
                    return defval;
                object value;
                // A value missing from the key reads as null, and that falls back to defval.
                if ((value = k.GetValue(name)) == null)
                    return defval;
                return value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return defval;
            }
        }

        public static bool writeValue(RegistryKey root, string[] path, string name, object value)
        {
            try
            {
                RegistryKey k;
                if((k = getRegKey(root, path)) != null)
                {
                    k.SetValue(name, value);
                    return true;
                }
            }
            catch { } 
            return false;
        }
    }
}
