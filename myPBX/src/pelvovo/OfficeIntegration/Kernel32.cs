/*
 * Imports kernel32's GetCurrentThreadId, which returns the calling thread's native id.
 */
using System.Runtime.InteropServices;

namespace pelvovo.OfficeIntegration
{
    class Kernel32
    {
        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();
    }
}
