/*
 * Starts, reconfigures and stops one external softphone process on behalf of the wrapper, and can
 * also launch a separate configuration program. SetConfiguration is the entry point: when the
 * gatekeeper or credential values change, it stores them, stops any running instance and starts a
 * new one with a command line built from them. The password is packed into a 32-byte buffer,
 * AES-encrypted block by block, and passed as hex. To stop, the code first sends "Exit" over a
 * named pipe and kills the tracked process only if that fails. IsRunning and Instance together
 * hold the state of the single tracked instance.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.Cryptography;

using pelvovo.Common;

namespace myPBXwrap
{
    class SoftwarephoneLauncher
    {
        private string ExecutablePath { get; set; }
        private string ConfigurationExecutablePath { get; set; }

        private string GatekeeperId { get; set; }
        private string GatekeeperPrimaryAddress { get; set; }
        private string GatekeeperSecondaryAddress { get; set; }
        private string Username { get; set; }
        private string Password { get; set; }

        /// <summary>
        /// A blank executable path makes the launcher inert: SetConfiguration then does nothing, so
        /// no instance is ever started.
        /// </summary>
        private bool IsInstalled => !string.IsNullOrWhiteSpace(ExecutablePath);
        /// <summary>
        /// Set only by StartInstance and cleared by StopInstance; it is not updated if the process
        /// exits by itself, so a later stop may target an exited process.
        /// </summary>
        private bool IsRunning { get; set; }

        private ITrace Trace { get; set; }
        /// <summary>
        /// Handle from Process.Start, used for the kill fallback and disposed by StopInstance or
        /// KillInstance.
        /// </summary>
        private Process Instance { get; set; }

        public bool CanStartConfiguration => !string.IsNullOrWhiteSpace(ConfigurationExecutablePath);

        // Class

        public SoftwarephoneLauncher(ITrace trace, string executablePath, string configurationExecutablePath)
        {
            Trace = trace;
            ExecutablePath = executablePath;
            ConfigurationExecutablePath = configurationExecutablePath;

            GatekeeperId = null;
            GatekeeperPrimaryAddress = null;
            GatekeeperSecondaryAddress = null;
            Username = null;
            Password = null;

            Instance = null;

            if (!IsInstalled)
            {
                Trace.Trace("Softwarephone: No installation found");
                return;
            }

            Trace.Trace("Softwarephone: Installation found at {0}, configuration utility found at {1}", this.ExecutablePath, this.ConfigurationExecutablePath);
        }

        /// <summary>
        /// Ends the tracked instance, if any; the configuration program started by
        /// StartConfiguration is not tracked and keeps running.
        /// </summary>
        public void Close()
        {
            StopInstance();
        }

        // Configuration access

        public void SetConfiguration(string gatekeeperId, string gatekeeperPrimaryAddress, string gatekeeperSecondaryAddress, string username, string password)
        {
            if (IsInstalled)
            {
                Trace.Trace("Softwarephone: Set configuration primaryAddress={0} secondaryAddress={1} gatekeeperId={2} user={3} password={4}",
                    gatekeeperPrimaryAddress,
                    gatekeeperSecondaryAddress,
                    gatekeeperId,
                    username,
                    string.IsNullOrWhiteSpace(password) ? "" : "*"
                    );

                // Ordinal string comparison, null included, so calling again with identical values
                // causes no restart.
                bool isChanged = gatekeeperId != GatekeeperId ||
                    gatekeeperPrimaryAddress != GatekeeperPrimaryAddress ||
                    gatekeeperSecondaryAddress != GatekeeperSecondaryAddress ||
                    username != Username ||
                    password != Password;

                if (isChanged)
                {
                    // The secondary address is optional; the other four values must be non-blank.
                    // Incomplete values are still stored below, and the old instance is still
                    // stopped, leaving the phone stopped until a complete set arrives.
                    bool canStart = !string.IsNullOrWhiteSpace(gatekeeperId) &&
                        !string.IsNullOrWhiteSpace(gatekeeperPrimaryAddress) &&
                        !string.IsNullOrWhiteSpace(username) &&
                        !string.IsNullOrWhiteSpace(password);

                    {
                        GatekeeperId = gatekeeperId;
                        GatekeeperPrimaryAddress = gatekeeperPrimaryAddress;
                        GatekeeperSecondaryAddress = gatekeeperSecondaryAddress;
                        Username = username;
                        Password = password;
                    }

                    StopInstance();

                    if (canStart)
                    {
                        StartInstance();
                    }
                }
            }
        }

        public void StartConfiguration()
        {
            if (CanStartConfiguration)
            {
                Trace.Trace("Softwarephone: Start configuration");

                try
                {
                    // Fire-and-forget: the returned process is not kept, so Close does not end it.
                    Process.Start(ConfigurationExecutablePath);

                }
                catch (Exception exc)
                {
                    Trace.Trace("Softwarephone: Failed at starting configuration" + exc.ToString());
                }
            }
        }

        /// <summary>
        /// Lowercase hex, two digits per byte; for example {0x0A, 0xFF} gives "0aff". A null array
        /// throws.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        // Instance management

        private void StartInstance()
        {
            // Keeps at most one tracked process; a restart always ends the previous one first.
            StopInstance();

            Trace.Trace("Softwarephone: Start instance primaryAddress={0} secondaryAddress={1} gatekeeperId={2} user={3} password={4}",
                this.GatekeeperPrimaryAddress,
                this.GatekeeperSecondaryAddress,
                this.GatekeeperId,
                this.Username,
                string.IsNullOrWhiteSpace(this.Password) ? "" : "*"
                );

            try
            {
                byte[] tk = new byte[32];
                byte[] hk = new byte[32];

                byte[] bt = string.IsNullOrWhiteSpace(Password) ?
                    Encoding.UTF8.GetBytes("") :
                    Encoding.UTF8.GetBytes(Password);

                // Copies at most 31 bytes, so the last of the 32 bytes is always zero and longer
                // passwords are cut off. For example, "abc" gives 61 62 63 followed by 29 zero
                // bytes.
                for (int index = 0; index < bt.Length && index < tk.Length - 1; ++index)
                {
                    tk[index] = bt[index];
                }

                byte[] encryptionKey = Encoding.ASCII.GetBytes("<ENCRYPTION_KEY>");

                var aes = Aes.Create();
                aes.Key = encryptionKey;
                aes.GenerateIV();
                // In ECB mode the generated IV plays no part, so equal passwords always give equal
                // output.
                aes.Mode = CipherMode.ECB;
                var cryptoTransform = aes.CreateEncryptor(aes.Key, aes.IV);
                // Each 16-byte half is encrypted as one AES block, giving exactly 32 bytes and so
                // 64 hex characters on the command line.
                cryptoTransform.TransformBlock(tk, 0, 16, hk, 0);
                cryptoTransform.TransformBlock(tk, 16, 16, hk, 16);

                // Every value is percent-escaped so spaces cannot split arguments. "/alt-gk"
                // appears only with a non-blank secondary address; otherwise the two placeholders
                // are empty and "/gk-id" directly follows the primary address. A null id or user
                // throws here, and the exception is caught below.
                string cmd = string.Format("/hide /gk-addr {0}{1}{2} /gk-id {3} /h323 {4} /gk-pwdx {5}",
                    Uri.EscapeDataString(this.GatekeeperPrimaryAddress),
                    !string.IsNullOrWhiteSpace(this.GatekeeperSecondaryAddress) ? " /alt-gk " : "",
                    !string.IsNullOrWhiteSpace(this.GatekeeperSecondaryAddress) ? Uri.EscapeDataString(this.GatekeeperSecondaryAddress) : "",
                    Uri.EscapeDataString(this.GatekeeperId), 
                    Uri.EscapeDataString(this.Username),
                    Uri.EscapeDataString(ByteArrayToString((hk))));

                // IsRunning is set only after Process.Start returns; any exception above leaves it
                // false.
                Instance = Process.Start(this.ExecutablePath, cmd);
                IsRunning = true;

            }
            catch (Exception exc)
            {
                Trace.Trace("Softwarephone: Failed at starting instance, exception=" + exc.ToString());
                IsRunning = false;
            }
        }

        private void StopInstance()
        {
            if (IsRunning)
            {
                Trace.Trace("Softwarephone: Stop instance");

                // Killing by handle is the fallback used when the pipe request could not be
                // delivered.
                if (!GracefullyStopInstance())
                {
                    KillInstance();
                }

                // KillInstance has already disposed and nulled Instance on success, so this check
                // prevents a second dispose.
                if (Instance != null)
                {
                    Instance.Dispose();
                }
                Instance = null;
                IsRunning = false;
            }
        }

        private bool GracefullyStopInstance()
        {
            NamedPipeClientStream pipe = null;

            try
            {
                // Connects to the local server pipe "swphone", write-only. The code assumes that
                // the running softphone listens there.
                pipe = new NamedPipeClientStream(".", "swphone", PipeDirection.Out, PipeOptions.None, TokenImpersonationLevel.Impersonation);

                // Waits up to 200 ms; on timeout it throws, the exception is traced, and the
                // method returns false.
                pipe.Connect(200);

                if (pipe.IsConnected && pipe.CanWrite)
                {
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    byte[] requestedByte = asciiEncoding.GetBytes("Exit");
                    pipe.Write(requestedByte, 0, requestedByte.Length);
                    // Setting the pipe to null keeps the cleanup below from closing it a second
                    // time.
                    pipe.Close();
                    pipe = null;

                    Trace.Trace("Softwarephone: Stopped");
                    return true;
                }

                Trace.Trace("Softwarephone: Could not stop instance");
            }
            catch (Exception exc)
            {
                Trace.Trace("Softwarephone: Could not stop instance, exception=" + exc.ToString());
            }

            // Releases the pipe on both failure paths: not writable, or an exception.
            if (pipe != null)
            {
                pipe.Close();
            }

            return false;
        }

        private bool KillInstance()
        {
            if (Instance != null)
            {
                try
                {
                    // On failure, the exception is traced and Instance is left in place;
                    // StopInstance then disposes it anyway.
                    Instance.Kill();
                    Instance.Dispose();
                    Instance = null;

                    Trace.Trace("Softwarephone: Killed");
                    return true;
                }
                catch (Exception exc)
                {
                    Trace.Trace("Softwarephone: Could not kill instance, exception=" + exc.ToString());
                }
            }

            return false;
        }
    }
}
