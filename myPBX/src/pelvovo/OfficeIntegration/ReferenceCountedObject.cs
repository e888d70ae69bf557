using System.Runtime.InteropServices;
using pelvovo.Common;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// Abstract base class for all created objects
    /// Garbage collection:
    /// Each object increases refcount of the outlook server by one.
    /// </summary>
    [ComVisible(false)]
    public class ReferenceCountedObject
    {
        protected ITrace trace;
        protected IOfficeIntegrationApplication parent;
        internal COMServerImpl com; 

        internal ReferenceCountedObject(IOfficeIntegrationApplication parent, ITrace trace, COMServerImpl com)
        {
            this.parent = parent;
            this.trace = trace;
            this.com = com;
            // Increase refcount so that outlook server is not killed right away
            com.Lock();
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread, which is why Lock and Unlock use interlocked
        /// operations.
        /// </summary>
        ~ReferenceCountedObject()
        {
            // Decrease refcount so that outlook server can be killed if no more clients exist
            com.Unlock();
        }

    }
}
