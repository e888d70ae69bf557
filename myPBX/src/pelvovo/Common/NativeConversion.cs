/*
 * Copies strings into unmanaged, zero-terminated UTF-8 buffers for native calls, with a matching
 * free method. A null string gives IntPtr.Zero, which the free method ignores.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pelvovo.Common
{
    /// <summary>
    /// Zero-terminated UTF-8 buffers for the native libraries.
    /// </summary>
    public static class NativeConversion
    {
        public static IntPtr AllocUTF8Buffer(string text)
        {
            if (text == null)
                return IntPtr.Zero;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // One extra byte holds the terminator: "é" is 2 UTF-8 bytes, so 3 are allocated.
            IntPtr buffer = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            Marshal.WriteByte(buffer, bytes.Length, 0);
            return buffer;
        }

        public static void FreeUTF8Buffer(IntPtr buffer)
        {
            if (buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(buffer);
        }
    }
}
