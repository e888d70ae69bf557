/*
 * Reads and writes registry values under a key path given as an array of subkey names below a
 * caller's root key. getRegKey walks that path, readValue opens it read-only and falls back to a
 * default, and writeValue creates missing keys and reports success as a bool. Keys opened on the
 * way are closed, but the caller's root never is.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace myPBXwrap
{
    class registry
    {
        public static RegistryKey getRegKey(RegistryKey root, string[] path, bool writable = true)
        {
            // A null path, like an empty array, yields the root itself, which is why the callers
            // compare against root before closing.
            if(path == null)
                return root;
            try
            {
                RegistryKey k = root;
                foreach (string name in path)
                {
                    // For writing, CreateSubKey opens the subkey if it exists and creates it if
                    // not; reading opens it read-only. A null result stops the walk and the caller
                    // gets null. Each key on the way is closed once its subkey is open.
                    RegistryKey parent = k;
                    k = writable ? k.CreateSubKey(name) : k.OpenSubKey(name);
                    // The root belongs to the caller and is excluded from closing.
                    if (parent != root)
                        parent.Close();
                    if (k == null)
                        return null;
                }
                return k;
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box and becomes a null result.
                MessageBox.Show(ex.ToString());
                return null;
            }
        }

        public static object readValue(RegistryKey root, string[] path, string name, object defval)
        {
            try
            {
                RegistryKey k;
                if ((k = getRegKey(root, path, false)) == null)
                    return defval;
                object value;
                value = k.GetValue(name);
                if (k != root)
                    k.Close();
                // A missing key and a missing value both give defval, so callers cannot tell them
                // apart.
                if (value == null)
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
                    if (k != root)
                        k.Close();
                    return true;
                }
            }
            catch { } 
            return false;
        }
    }
}
