using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace myPBX.Tests
{
    /// <summary>
    /// One UI thread with a message loop for the whole test run; tests create and drive forms on
    /// it through Run, as the program's own thread would.
    /// </summary>
    static class Ui
    {
        static readonly Control invoker;

        static Ui()
        {
            var ready = new ManualResetEvent(false);
            Control created = null;
            var thread = new Thread(() =>
            {
                created = new Control();
                IntPtr handle = created.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            invoker = created;
        }

        public static T Run<T>(Func<T> func)
        {
            return (T)invoker.Invoke(func);
        }

        public static void Run(Action action)
        {
            invoker.Invoke(action);
        }

        /// <summary>
        /// Waits, letting the UI thread work, until the condition holds or the time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                if (Run(condition))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }
    }
}

namespace myPBX.Tests
{
    /// <summary>
    /// The program's settings key, emptied and filled for a test.
    /// </summary>
    static class Settings
    {
        public const string Key = "Software\\pelvovo\\myPBX";

        public static void Reset(params object[] nameValuePairs)
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
                for (int i = 0; i < nameValuePairs.Length; i += 2)
                    key.SetValue((string)nameValuePairs[i], nameValuePairs[i + 1]);
        }

        /// <summary>
        /// A page file the browser stand-in can load, with its title.
        /// </summary>
        public static string Page(string title)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "myPBX-" + title + ".htm");
            System.IO.File.WriteAllText(path, "<html><head><title>" + title + "</title></head><body></body></html>");
            return new Uri(path).AbsoluteUri;
        }
    }
}
