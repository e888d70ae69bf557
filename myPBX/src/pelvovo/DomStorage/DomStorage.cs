/*
 * Stores string values per id under a current-user registry key. Each value is encrypted with
 * Windows DPAPI for the current user, using the prefixed id as extra entropy, and is saved as
 * Base64. The constructor opens or creates the key once. Save, Load and Delete do nothing when
 * that key is null or the id is blank, and they log failures through the trace instead of
 * throwing.
 */
using System;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;
using pelvovo.Common;

namespace pelvovo.DomStorage
{
    public class DomStorage : IDomStorage
    {
        const string Prefix = "domStorage-";

        ITrace Trace { get; set; }
        RegistryKey Key { get; set; }

        public DomStorage(string registryPath, ITrace trace)
        {
            Trace = trace;
            Key = null;
            try
            {
                Trace.Trace("DomStorage: Use registry path " + registryPath);
                // CreateSubKey opens the key if it already exists; if this throws, Key stays null,
                // which turns every later Save, Load and Delete into a no-op.
                Key = Registry.CurrentUser.CreateSubKey(registryPath);
            }
            catch
            {
                Trace.Trace("DomStorage: Could not access registry");
            }
        }

        void IDomStorage.Save(string id, string value)
        {
            if (Key != null && !string.IsNullOrWhiteSpace(id))
            {
                try
                {
                    string encryptedString = null;

                    // A null or empty value removes any stored entry rather than storing an empty
                    // ciphertext.
                    if (!string.IsNullOrEmpty(value))
                    {
                        byte[] plaintext = Encoding.UTF8.GetBytes(value);
                        // Load must pass the same entropy, and because it includes the id, a
                        // ciphertext copied under a different id will not decrypt.
                        byte[] additionalEntropy = Encoding.UTF8.GetBytes(Prefix + id);

                        byte[] encryptedData = ProtectedData.Protect(
                            plaintext,
                            additionalEntropy,
                            DataProtectionScope.CurrentUser);

                        encryptedString = Convert.ToBase64String(encryptedData);

                        Key.SetValue(Prefix + id, encryptedString);
                    }
                    else if (Key.GetValue(Prefix + id) != null)
                    {
                        Key.DeleteValue(Prefix + id);
                    }
                }
                catch (Exception e)
                {                
                    Trace.Trace("DomStorage: Writing to registry failed: " + e.ToString());
                }
            }
        }

        void IDomStorage.Delete(string id)
        {
            if (Key != null && !string.IsNullOrWhiteSpace(id))
            {
                try
                {
                    if (Key.GetValue(Prefix + id) != null)
                    {
                        Key.DeleteValue(Prefix + id);
                    }
                }
                catch (Exception e)
                {
                    Trace.Trace("DomStorage: Deleting in registry failed: " + e.ToString());
                }
            }
        }

        string IDomStorage.Load(string id)
        {
            if (Key != null && !string.IsNullOrWhiteSpace(id))
            {
                try
                {
                    // If the registry holds a non-string value here, the cast throws, and the
                    // exception is caught, logged and turned into a null result.
                    string base64String = (string)Key.GetValue(Prefix + id, null);

                    if (!string.IsNullOrEmpty(base64String))
                    {
                        byte[] decodedBase64 = Convert.FromBase64String(base64String);

                        byte[] decryptedValue = ProtectedData.Unprotect(
                            decodedBase64,
                            Encoding.UTF8.GetBytes(Prefix + id),
                            DataProtectionScope.CurrentUser);

                        return Encoding.UTF8.GetString(decryptedValue);
                    }
                }
                catch (Exception e)
                {
                    Trace.Trace("DomStorage: Reading from registry failed: " + e.ToString());
                }
            }
            // Null is returned alike for no key, a blank id, a missing value, and any read, decode
            // or decryption error.
            return null;
        }
    }
}
