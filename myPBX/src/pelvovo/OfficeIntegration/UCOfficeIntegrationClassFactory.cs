/*
 * COM class factory for the Office integration class: each CreateInstance builds a new
 * UCOfficeIntegration that shares the factory's application, trace and server object. It hands the
 * object out under the requested interface and registers it with the server. LockServer forwards
 * lock counts to that same server.
 */
using System;
using System.Runtime.InteropServices;
using pelvovo.Common;

namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// Registered with COM for the UCOfficeIntegration class: every Office client that connects
    /// gets its own uc object, kept by the server.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    class UCOfficeIntegrationClassFactory : IClassFactory
    {
        /// <summary>
        /// Standard COM HRESULT returned when the caller asks to aggregate the object.
        /// </summary>
        const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        IOfficeIntegrationApplication parent;
        ITrace trace;
        COMServerImpl com;

        internal UCOfficeIntegrationClassFactory(IOfficeIntegrationApplication parent, ITrace trace, COMServerImpl com)
        {
            this.parent = parent;
            this.trace = trace;
            this.com = com;
        }

        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            // Cleared first so the caller gets a null pointer on every failure return.
            ppvObject = IntPtr.Zero;
            if (pUnkOuter != IntPtr.Zero)
                return CLASS_E_NOAGGREGATION;
            UCOfficeIntegration uc = new UCOfficeIntegration(parent, trace, com);
            IntPtr ptr = Marshal.GetIDispatchForObject(uc);
            // On success ppvObject holds its own reference. The IDispatch reference in ptr is then
            // either passed to the server or released below, so a failed request leaves no
            // reference behind.
            int hr = Marshal.QueryInterface(ptr, ref riid, out ppvObject);
            trace.Trace("OfficeIntegration({0}): CreateInstance({1}) hr=0x{2:X}", uc.id, riid, hr);
            // The server keeps the pointer it got here.
            if (hr == 0)
                com.AddUcObject(ptr);
            else
                Marshal.Release(ptr);
            return hr;
        }

        public int LockServer(bool fLock)
        {
            if (fLock)
                com.Lock();
            else
                com.Unlock();
            // Always reports S_OK.
            return 0;
        }
    }
}
