/*
 * Registers the desktop client with Windows during setup and removes it again on uninstall,
 * working only through the registry and the RegAsm tool. Commit writes the URL protocol handlers
 * named in myPBXDial.handlers and then the settings taken from the setup's Context.Parameters.
 * Uninstall deletes the handlers, the settings and the autostart entries, then unregisters the
 * type library. The allusers parameter picks the scope in each step: with "1" the settings and Run
 * entry go to HKEY_LOCAL_MACHINE and the handlers go to both hives, otherwise only
 * HKEY_CURRENT_USER is used. Almost every registry step has its own empty catch, so one failing
 * key does not stop the rest.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using pelvovo.myPBXDial;

namespace myPBXwrap
{
    /// <summary>
    /// RunInstaller(true) makes InstallUtil and setup custom actions pick up this class and call
    /// its Install, Commit, Rollback and Uninstall overrides.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Container created in InitializeComponent and released in Dispose; nothing in this class
        /// adds to it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Settings key, relative to HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER, or to each HKEY_USERS
        /// subkey during all-users removal.
        /// </summary>
        String path = "Software\\pelvovo\\myPBX";
        /// <summary>
        /// Parent of path; DeleteConfig removes it only when it is left with no subkeys and no
        /// values.
        /// </summary>
        String pelvovoPath = "Software\\pelvovo";
        /// <summary>
        /// Windows Run key whose "pelvovo myPBX" value starts the client at logon; below each
        /// HKEY_USERS subkey it is the per-user copy.
        /// </summary>
        String runPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        public Installer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Commit runs only after the Install phase of the whole setup has succeeded, so a
        /// rolled-back install leaves no registry entries from this class. Handlers are written
        /// before settings, and both need the targetdir parameter to build executable paths.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            WriteProtocolHandlers();
            WriteConfig();
        }

        /// <summary>
        /// Nothing is written during Install, so rollback has no registry entries of its own to
        /// undo.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        /// <summary>
        /// Removal mirrors Commit: handlers first, then settings and autostart entries, then RegAsm
        /// unregistration of myPBX.exe and deletion of its .tlb file. In all-users mode RunRegAsm
        /// throws when the process lacks Administrator rights, by which point the registry entries
        /// are already gone.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            DeleteProtocolHandlers();
            DeleteConfig();
            RunRegAsm(false);
        }

        /// <summary>
        /// True only for the exact string "1"; a missing key, "0" or "true" all select the per-user
        /// scope.
        /// </summary>
        private Boolean AllUsers()
        {
            return Context.Parameters.ContainsKey("allusers") && Context.Parameters["allusers"] == "1";
        }

        /// <summary>
        /// Opens Software\Classes for writing in HKEY_CURRENT_USER and, for all users, in
        /// HKEY_LOCAL_MACHINE, then writes one handler key per name in myPBXDial.handlers to each
        /// opened hive. Any exception here, such as a missing Classes key, ends the loop silently.
        /// </summary>
        private void WriteProtocolHandlers()
        {
            bool allUsers = AllUsers();
            try
            {
                RegistryKey lm = null;
                RegistryKey cu = Registry.CurrentUser.OpenSubKey("Software\\Classes", true);
                if (allUsers)
                {
                    lm = Registry.LocalMachine.OpenSubKey("Software\\Classes", true);
                }

                // Clears the existing handler trees first so no subkeys from an earlier install
                // remain under the rewritten keys; DeleteProtocolHandlers opens its own copies of
                // the Classes keys.
                DeleteProtocolHandlers();
                foreach (String s in myPBXDial.handlers)
                {
                    WriteProtocolHandler(cu, s);
                    if (allUsers)
                    {
                        WriteProtocolHandler(lm, s);
                    }
                }
                cu.Close();
                if (lm != null)
                {
                    lm.Close();
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Builds the shell layout for one URL scheme under root: handler\DefaultIcon and
        /// handler\shell\open\command. Its own try lets a failure on one scheme or hive leave the
        /// others intact.
        /// </summary>
        private void WriteProtocolHandler(RegistryKey root, String handler)
        {
            try
            {
                RegistryKey handlerKey = root.CreateSubKey(handler);
                // The empty "URL Protocol" value below is what marks the key as a URL scheme for
                // the Windows shell; this default value is only a display name, e.g. "URL:abc
                // Protocol" for a handler named abc.
                handlerKey.SetValue("", "URL:" + handler + " Protocol");
                handlerKey.SetValue("URL Protocol", "");

                RegistryKey iconKey = handlerKey.CreateSubKey("DefaultIcon");
                // TrimEnd drops trailing slashes so exactly one separator is used: targetdir
                // "D:\App\" or "D:\App" both give "D:\App\myPBX.exe,0", icon index 0 of that file.
                iconKey.SetValue("", Context.Parameters["targetdir"].TrimEnd(new char[] { '\\', '/' }) + "\\myPBX.exe,0");

                RegistryKey shell = handlerKey.CreateSubKey("shell");
                RegistryKey open = shell.CreateSubKey("open");
                RegistryKey command = open.CreateSubKey("command");
                // The shell replaces %1 with the full URL that was opened; program path and URL
                // are both quoted so spaces survive, e.g. "D:\App\myPBXDial.exe" "abc:123".
                command.SetValue("", "\"" + Context.Parameters["targetdir"].TrimEnd(new char[] { '\\', '/' }) + "\\myPBXDial.exe\" \"%1\"");
                command.Close();
                open.Close();
                shell.Close();
                iconKey.Close();
                handlerKey.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes each handler tree under Software\Classes in HKEY_CURRENT_USER and, for all
        /// users, in HKEY_LOCAL_MACHINE. The false argument makes a missing tree no error, so
        /// running this on a clean system or twice in a row changes nothing.
        /// </summary>
        private void DeleteProtocolHandlers()
        {
            bool allUsers = AllUsers();
            try
            {
                RegistryKey lm = null;
                RegistryKey cu = Registry.CurrentUser.OpenSubKey("Software\\Classes", true);
                if (allUsers)
                {
                    lm = Registry.LocalMachine.OpenSubKey("Software\\Classes", true);
                }

                foreach (String s in myPBXDial.handlers)
                {
                    cu.DeleteSubKeyTree(s, false);
                    if (allUsers)
                    {
                        lm.DeleteSubKeyTree(s, false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the settings key from the setup parameters, then the Run entry. Most settings
        /// follow one pattern: a recognised value is stored, anything else deletes the stored
        /// value, so a reinstall with a parameter left empty drops the earlier setting instead of
        /// keeping it.
        /// </summary>
        private void WriteConfig()
        {
            bool allUsers = AllUsers();
            // Autostart needs the literal "true" and a targetdir that is not the empty string.
            bool autorun = Context.Parameters["autostart"] == "true" && Context.Parameters["targetdir"] != "";

            // Settings and Run entry share this root: HKEY_LOCAL_MACHINE for all users,
            // HKEY_CURRENT_USER otherwise.
            RegistryKey root = allUsers ? Registry.LocalMachine : Registry.CurrentUser;
            // Context.Parameters returns null for a name it does not hold, and null is not "", so
            // this block is skipped only when every listed parameter was passed and is empty; then
            // settings, Run entry and RegAsm registration are all left untouched.
            if (Context.Parameters["autostart"] != "" || Context.Parameters["trace"] != "" ||
                Context.Parameters["url"] != "" || Context.Parameters["url2"] != "" ||
                Context.Parameters["autoappearoffline"] != "" ||
                Context.Parameters["officetrace"] != "" || Context.Parameters["officeprovider"] != "" || Context.Parameters["officepresence"] != "" ||
                Context.Parameters["appname"] != "" || Context.Parameters["apppath"] != "" ||
                Context.Parameters["appparams"] != "" || Context.Parameters["appautostart"] != "" ||
                Context.Parameters["showintaskbar"] != "" || Context.Parameters["startminimized"] != "" ||
                Context.Parameters["docking"] != "" ||
                Context.Parameters["hotkey"] != "" || Context.Parameters["hotkeymod"] != "" || Context.Parameters["hotkeyaction"] != "" ||
                Context.Parameters["video"] != "" || Context.Parameters["videoactive"] != "" || Context.Parameters["videoproxy"] != "" ||
                Context.Parameters["notifications"] != "" || Context.Parameters["sounds"] != "" ||
                Context.Parameters["lang"] != ""
                )
            {
                try
                {
                    // CreateSubKey opens the key writable and creates it when missing.
                    RegistryKey pelvovo = root.CreateSubKey(path);
                    // Only the exact text "false" turns presence off; an empty, missing or other
                    // value stores 1 and also registers the COM type library.
                    if (Context.Parameters["officepresence"] == "false")
                    {
                        pelvovo.SetValue("officePresence", 0);
                    }
                    else
                    {
                        pelvovo.SetValue("officePresence", 1);

                        // No "Add lib Reference" possibile, so we have to register myPBX to the registry.
                        // Normaly this would be done during the build process, but Commit can not be overwritten in a .targets file
                        // A failed registration does not keep the other settings from being written.
                        try
                        {
                            RunRegAsm(true);
                        }
                        catch
                        {
                        }
                    }

                    // Tri-state flag: "true" stores 1, "false" stores 0, anything else removes the
                    // value; several flags below repeat this pattern.
                    if (Context.Parameters["trace"] == "true")
                    {
                        pelvovo.SetValue("traceEnabled", 1);
                    }
                    else if (Context.Parameters["trace"] == "false")
                    {
                        pelvovo.SetValue("traceEnabled", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("traceEnabled", false);
                    }

                    if (Context.Parameters["officetrace"] == "true")
                    {
                        pelvovo.SetValue("officeTraceEnabled", 1);
                    }
                    else if (Context.Parameters["officetrace"] == "false")
                    {
                        pelvovo.SetValue("officeTraceEnabled", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("officeTraceEnabled", false);
                    }

                    // Written to HKEY_CURRENT_USER even in all-users mode, and only for a
                    // non-empty provider; an empty parameter leaves any existing DefaultIMApp as
                    // it is.
                    if (Context.Parameters["officeprovider"] != null && Context.Parameters["officeprovider"].Length > 0)
                    {
                        RegistryKey imProvidersKey = Registry.CurrentUser.CreateSubKey("Software\\IM Providers");
                        imProvidersKey.SetValue("DefaultIMApp", Context.Parameters["officeprovider"]);
                        imProvidersKey.Close();
                    }

                    // Whitespace-only URLs count as absent and delete the stored value; the
                    // application name, path and parameters below use IsNullOrEmpty instead, so a
                    // value of only spaces is stored there as given.
                    if (!String.IsNullOrWhiteSpace(Context.Parameters["url"]))
                    {
                        pelvovo.SetValue("URL", Context.Parameters["url"]);
                    }
                    else
                    {
                        pelvovo.DeleteValue("URL", false);
                    }

                    if (!String.IsNullOrWhiteSpace(Context.Parameters["url2"]))
                    {
                        pelvovo.SetValue("secondaryURL", Context.Parameters["url2"]);
                    }
                    else
                    {
                        pelvovo.DeleteValue("secondaryURL", false);
                    }


                    // Accepts "true" or "false" as 1 or 0, or a number of minutes. Example: "15"
                    // stores 15, "-5" stores 0, and "abc" fails to parse and stores 0.
                    if (Context.Parameters["autoappearoffline"] == "true")
                    {
                        pelvovo.SetValue("autoAppearOffline", 1);
                    }
                    else if (Context.Parameters["autoappearoffline"] == "false")
                    {
                        pelvovo.SetValue("autoAppearOffline", 0);
                    }
                    else if (!String.IsNullOrWhiteSpace(Context.Parameters["autoappearoffline"]))
                    {
                        int minutes = 0;
                        try { minutes = Int32.Parse(Context.Parameters["autoappearoffline"]); }
                        catch { };
                        pelvovo.SetValue("autoAppearOffline", (minutes > 0) ? minutes : 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("autoAppearOffline", false);
                    }

                    if (!String.IsNullOrEmpty(Context.Parameters["appname"]))
                    {
                        pelvovo.SetValue("ExternalApplicationName", Context.Parameters["appname"]);
                    }
                    else
                    {
                        pelvovo.DeleteValue("ExternalApplicationName", false);
                    }

                    if (!String.IsNullOrEmpty(Context.Parameters["apppath"]))
                    {
                        pelvovo.SetValue("ExternalApplicationPath", Context.Parameters["apppath"]);
                    }
                    else
                    {
                        pelvovo.DeleteValue("ExternalApplicationPath", false);
                    }

                    if (!String.IsNullOrEmpty(Context.Parameters["appparams"]))
                    {
                        pelvovo.SetValue("ExternalApplicationParameters", Context.Parameters["appparams"]);
                    }
                    else
                    {
                        pelvovo.DeleteValue("ExternalApplicationParameters", false);
                    }

                    if (Context.Parameters["appautostart"] == "true")
                    {
                        pelvovo.SetValue("ExternalApplicationAutostart", 1);
                    }
                    else if (Context.Parameters["appautostart"] == "false")
                    {
                        pelvovo.SetValue("ExternalApplicationAutostart", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("ExternalApplicationAutostart", false);
                    }

                    if (Context.Parameters["showintaskbar"] == "true")
                    {
                        pelvovo.SetValue("showInTaskbar", 1);
                    }
                    else if (Context.Parameters["showintaskbar"] == "false")
                    {
                        pelvovo.SetValue("showInTaskbar", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("showInTaskbar", false);
                    }

                    if (Context.Parameters["startminimized"] == "true")
                    {
                        pelvovo.SetValue("startMinimized", 1);
                    }
                    else if (Context.Parameters["startminimized"] == "false")
                    {
                        pelvovo.SetValue("startMinimized", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("startMinimized", false);
                    }

                    // Only "none", "left" or "right" are mapped to the numeric DockingMode value;
                    // other text, including a different letter case, deletes the setting.
                    if (Context.Parameters["docking"] == "none")
                    {
                        pelvovo.SetValue("docking", (int)DockingMode.DOCK_NONE);
                    }
                    else if (Context.Parameters["docking"] == "left")
                    {
                        pelvovo.SetValue("docking", (int)DockingMode.DOCK_LEFT);
                    }
                    else if (Context.Parameters["docking"] == "right")
                    {
                        pelvovo.SetValue("docking", (int)DockingMode.DOCK_RIGHT);
                    }
                    else
                    {
                        pelvovo.DeleteValue("docking", false);
                    }

                    // Unlike the flags, a non-numeric hot key is not removed but stored as 0, e.g.
                    // "F5" gives HotKey 0; HotKeyMod below behaves the same way.
                    if (!String.IsNullOrWhiteSpace(Context.Parameters["hotkey"]))
                    {
                        int hotKey = 0;
                        try { hotKey = Int32.Parse(Context.Parameters["hotkey"]); }
                        catch { };
                        pelvovo.SetValue("HotKey", hotKey);
                    }
                    else
                    {
                        pelvovo.DeleteValue("HotKey", false);
                    }
                    if (!String.IsNullOrWhiteSpace(Context.Parameters["hotkeymod"]))
                    {
                        int hotKeyMod = 0;
                        try { hotKeyMod = Int32.Parse(Context.Parameters["hotkeymod"]); }
                        catch { };
                        pelvovo.SetValue("HotKeyMod", hotKeyMod);
                    }
                    else
                    {
                        pelvovo.DeleteValue("HotKeyMod", false);
                    }
                    // "copy" and "show" map to HotkeyAction numbers; anything else removes the
                    // action.
                    if (Context.Parameters["hotkeyaction"] == "copy")
                    {
                        pelvovo.SetValue("HotKeyAction", (int)HotkeyAction.COPY);
                    }
                    else if (Context.Parameters["hotkeyaction"] == "show")
                    {
                        pelvovo.SetValue("HotKeyAction", (int)HotkeyAction.SHOW);
                    }
                    else
                    {
                        pelvovo.DeleteValue("HotKeyAction", false);
                    }

                    if (Context.Parameters["video"] == "true")
                    {
                        pelvovo.SetValue("videoEnabled", 1);
                    }
                    else if (Context.Parameters["video"] == "false")
                    {
                        pelvovo.SetValue("videoEnabled", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("videoEnabled", false);
                    }

                    if (Context.Parameters["videoactive"] == "true")
                    {
                        pelvovo.SetValue("videoDefaultActive", 1);
                    }
                    else if (Context.Parameters["videoactive"] == "false")
                    {
                        pelvovo.SetValue("videoDefaultActive", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("videoDefaultActive", false);
                    }

                    if (!String.IsNullOrWhiteSpace(Context.Parameters["videoproxy"]))
                    {
                        pelvovo.SetValue("videoProxy", Context.Parameters["videoproxy"]);
                    }
                    else
                    {
                        pelvovo.DeleteValue("videoProxy", false);
                    }

                    if (Context.Parameters["notifications"] == "true")
                    {
                        pelvovo.SetValue("notificationsEnabled", 1);
                    }
                    else if (Context.Parameters["notifications"] == "false")
                    {
                        pelvovo.SetValue("notificationsEnabled", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("notificationsEnabled", false);
                    }

                    if (Context.Parameters["sounds"] == "true")
                    {
                        pelvovo.SetValue("soundsEnabled", 1);
                    }
                    else if (Context.Parameters["sounds"] == "false")
                    {
                        pelvovo.SetValue("soundsEnabled", 0);
                    }
                    else
                    {
                        pelvovo.DeleteValue("soundsEnabled", false);
                    }

                    if (!String.IsNullOrEmpty(Context.Parameters["lang"]))
                    {
                        pelvovo.SetValue("language", Context.Parameters["lang"]);
                    }
                    else
                    {
                        pelvovo.DeleteValue("language", false);
                    }

                    pelvovo.Close();
                }
                catch
                {
                }

                // Separate try, so the Run entry is still written or removed when an exception cut
                // the settings block short.
                try
                {
                    RegistryKey rkApp = root.CreateSubKey(runPath);
                    if (autorun)
                    {
                        // Same trimming as the handler paths: "D:\App\" gives "D:\App\myPBX.exe".
                        string value = Context.Parameters["targetdir"].TrimEnd(new char[] { '\\', '/' }) + "\\myPBX.exe";
                        rkApp.SetValue("pelvovo myPBX", value);
                    }
                    else
                    {
                        // With autostart off or targetdir empty, an earlier Run entry in this root
                        // is removed; false means no error when it is absent.
                        rkApp.DeleteValue("pelvovo myPBX", false);
                    }
                    rkApp.Close();
                }
                catch
                { }

                // With the machine-wide Run value written, the per-user values of the same name
                // are removed from each HKEY_USERS subkey, so no user ends up with a second entry.
                // When autorun is off nothing is done here for other users.
                if (allUsers)
                {
                    if (autorun) // Switching --autostart  on is easy. All users get the key.
                    {
                        RegistryKey users = Registry.Users;
                        try
                        {
                            string[] userSubKeys = users.GetSubKeyNames();
                            if (userSubKeys != null)
                            {
                                for (int i = 0; i < userSubKeys.Length; i++)
                                {
                                    // Each subkey name is the root of one user's hive, so the path
                                    // reads like
                                    // "<sid>\Software\Microsoft\Windows\CurrentVersion\Run".
                                    string userSubpath = userSubKeys[i] + "\\" + runPath;
                                    try
                                    {
                                        RegistryKey userRunKey = users.OpenSubKey(userSubpath, true);
                                        // A missing value is no error, so the key is closed for every
                                        // user; a missing Run key is skipped by the inner catch.
                                        userRunKey.DeleteValue("pelvovo myPBX", false);
                                        userRunKey.Close();
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses WriteConfig for the chosen root and, for all users, also below every subkey of
        /// HKEY_USERS. Each step has its own try, so a missing or locked key only skips that step.
        /// </summary>
        private void DeleteConfig()
        {
            bool allUsers = AllUsers();
            RegistryKey root = allUsers ? Registry.LocalMachine : Registry.CurrentUser;
            // false: no error when the settings key is already gone.
            try { root.DeleteSubKeyTree(path, false); }
            catch
            {
            }

            try
            {
                // The vendor key is opened read-only just to count its contents and is closed
                // before deletion; if another product still has a subkey there, cnt is 1 and the
                // key stays.
                RegistryKey rk = root.OpenSubKey(pelvovoPath);
                if (rk != null)
                {
                    int cnt = rk.SubKeyCount + rk.ValueCount;
                    rk.Close();
                    if (cnt == 0)
                    {
                        root.DeleteSubKeyTree(pelvovoPath);
                    }
                }
            }
            catch
            {
            }

            try
            {
                // OpenSubKey returns null when the Run key is missing; the resulting exception is
                // absorbed by the catch.
                RegistryKey rkApp = root.OpenSubKey(runPath, true);
                rkApp.DeleteValue("pelvovo myPBX", false);
                rkApp.Close();
            }
            catch
            { }

            if (allUsers)
            {
                RegistryKey users = Registry.Users;
                try
                {
                    string[] userSubKeys = users.GetSubKeyNames();
                    if (userSubKeys != null)
                    {
                        for (int i = 0; i < userSubKeys.Length; i++)
                        {
                            // Per-user copies are removed the same way as the root ones: settings
                            // tree, vendor key if empty, Run value.
                            try { users.DeleteSubKeyTree(userSubKeys[i] + "\\" + path, false); }
                            catch { }

                            try
                            {
                                RegistryKey rk = users.OpenSubKey(userSubKeys[i] + "\\" + pelvovoPath);
                                if (rk != null)
                                {
                                    int cnt = rk.SubKeyCount + rk.ValueCount;
                                    rk.Close();
                                    if (cnt == 0)
                                    {
                                        users.DeleteSubKeyTree(userSubKeys[i] + "\\" + pelvovoPath);
                                    }
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                RegistryKey rkApp = users.OpenSubKey(userSubKeys[i] + "\\" + runPath, true);
                                rkApp.DeleteValue("pelvovo myPBX", false);
                                rkApp.Close();
                            }
                            catch
                            { }
                        }
                    }
                }
                catch { }
            }

        }

        /// <summary>
        /// Runs RegAsm on myPBX.exe with /tlb to register or unregister it for COM together with
        /// its type library. Registration failures are thrown to the caller; unregistration
        /// failures are ignored, and the .tlb file is then deleted if present.
        /// </summary>
        private void RunRegAsm(bool register)
        {
            // The administrator check applies only in all-users mode and throws before any process
            // starts, for registration and unregistration alike.
            if (AllUsers())
            {
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    throw new Exception("You have to launch the setup as Administrator, if you install it for all users!");
                }
            }

            // GetRuntimeDirectory ends with a separator, so regasm.exe is appended directly and
            // points to the tool of the running framework.
            string regAsm = RuntimeEnvironment.GetRuntimeDirectory() + "regasm.exe";
            
            string basepath = Context.Parameters["targetdir"].TrimEnd(new char[] { '\\', '/' }) + "\\myPBX.";
            string lib = basepath + "exe";
            string tlb = basepath + "tlb";
            
            // For platform "64" the 64-bit framework folder is used, so the COM registration lands
            // in the 64-bit registry view; both letter cases of the folder name are replaced, e.g.
            // "...\Framework\<ver>\regasm.exe" becomes "...\Framework64\<ver>\regasm.exe".
            if (Context.Parameters.ContainsKey("platform") && Context.Parameters["platform"] == "64")
            {
                regAsm = regAsm.Replace("\\Framework\\", "\\Framework64\\").Replace("\\framework\\", "\\framework64\\");
            }
           
            // Example: targetdir "D:\App" gives the arguments "D:\App\myPBX.exe" /tlb /register,
            // with the path quoted.
            string param = "\"" + lib + "\" /tlb ";
            if (register)
            {
                param += "/register";
            }
            else
            {
                param += "/unregister";
            }

            try
            {
                Process regAsmProcess = Process.Start(regAsm, param);
                regAsmProcess.WaitForExit();
                // A non-zero exit code counts as an error only when registering.
                if (regAsmProcess.ExitCode != 0)
                {
                    if (register)
                    {
                        throw new Exception("Couldn't un-/register tlb file with reg asm '" + regAsm + "'\r\n'" + param);
                    }
                }
                // The type library file is deleted even when unregistration reported a non-zero
                // exit code.
                if (!register && File.Exists(tlb))
                {
                    File.Delete(tlb);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including a failed Process.Start, are passed on only for
                // registration.
                if (register)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Standard component disposal: components is released only when called through Dispose,
        /// not from a finaliser.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the components container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }       
    }
}
