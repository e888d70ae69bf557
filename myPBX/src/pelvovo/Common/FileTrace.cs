/*
 * Appends timestamped lines to a per-day text file in the given folder, creating the folder when
 * needed. The formatting overload builds the text and passes it to the plain one.
 */
using System;
using System.IO;

namespace pelvovo.Common
{
    /// <summary>
    /// Writes trace lines to a dated file in a folder; writes nothing when disabled.
    /// </summary>
    public class FileTrace : ITrace
    {
        private readonly object sync = new object();
        private readonly string folder;

        public bool Enabled { get; set; }

        public FileTrace(string folder, bool enabled)
        {
            this.folder = folder;
            Enabled = enabled;
        }

        public void Trace(string text)
        {
            if (!Enabled)
                return;
            // Any I/O failure is caught, so tracing never throws into the caller.
            try
            {
                // The lock keeps concurrent callers from interleaving appends to the same file.
                lock (sync)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "trace_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                        DateTime.Now.ToString("HH:mm:ss.fff") + " " + text + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        public void Trace(string format, params object[] args)
        {
            // Checking Enabled first skips the string.Format work when tracing is off.
            if (Enabled)
                Trace(string.Format(format, args));
        }
    }
}
