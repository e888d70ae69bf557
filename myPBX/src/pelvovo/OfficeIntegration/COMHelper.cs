/*
 * Rewrites the registry entries that COM registration created for a class so that the class runs
 * as an out-of-process local server. It can also remove the whole class registration again. Both
 * public methods reject a null type first, and both need write access to HKEY_CLASSES_ROOT.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace pelvovo.OfficeIntegration
{
    class COMHelper
    {
        public static void RegasmRegisterLocalServer(Type t, string className)
        {
            GuardNullType(t, "t");
            // The "B" format puts braces around the GUID, matching CLSID key names. The key must
            // already exist: if OpenSubKey returns null, the next call throws.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + t.GUID.ToString("B"), true))
            {
                // The single-argument DeleteSubKeyTree throws if the subkey is missing. Both
                // in-process entries must therefore be present when this runs, and a second run on
                // the same key fails.
                key.DeleteSubKeyTree("InprocServer32");
                key.DeleteSubKeyTree("Implemented Categories");
                using (RegistryKey inproc = key.CreateSubKey("LocalServer32"))
                {
                    // The executing assembly's path becomes the server command line, so COM starts
                    // this executable instead of loading a DLL.
                    inproc.SetValue("", Assembly.GetExecutingAssembly().Location, RegistryValueKind.String);
                }
                using (RegistryKey key2 = key.CreateSubKey("VersionIndependentProgID"))
                {
                    key2.SetValue("", "pelvovo." + className, RegistryValueKind.String);
                }
                using (RegistryKey key2 = key.CreateSubKey("Version"))
                {
                    key2.SetValue("", "1.0", RegistryValueKind.String);
                }
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
                // AppID and TypeLib are written only when the assembly carries a GuidAttribute.
                // Both get that GUID wrapped in braces.
                if (attributes.Length > 0)
                {
                    key.SetValue("AppID", "{" + ((GuidAttribute)attributes[0]).Value + "}", RegistryValueKind.String);
                    using (RegistryKey key2 = key.CreateSubKey("TypeLib"))
                    {
                        key2.SetValue("", "{" + ((GuidAttribute)attributes[0]).Value + "}", RegistryValueKind.String);
                    }
                }
            }
        }
        public static void RegasmUnregisterLocalServer(Type t)
        {
            GuardNullType(t, "t");
            // Removes the class's whole CLSID key, including everything written above. It throws
            // if the key does not exist.
            Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + t.GUID.ToString("B"));
        }

        private static void GuardNullType(Type t, string param)
        {
            if (t == null)
            {
                throw new ArgumentException("The CLR type must be specified.", param);
            }
        }
    }
}
