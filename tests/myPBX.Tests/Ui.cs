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
