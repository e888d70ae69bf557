/*
 * A fixed one-item collection around the service it creates. That service is the primary service,
 * the item at index 0 and the only enumerated item.
 */
using System.Collections;
using System.Runtime.InteropServices;
using pelvovo.Common;

namespace pelvovo.OfficeIntegration
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid(Guids.MessengerServicesClassId)]
    public class MessengerServices : ReferenceCountedObject, IMessengerServices
    {
        MessengerService service;

        internal MessengerServices(IOfficeIntegrationApplication parent, ITrace trace, COMServerImpl com, UCOfficeIntegration uc)
            : base(parent, trace, com)
        {
            service = new MessengerService(parent, trace, com, uc);
        }

        public object PrimaryService
        {
            get { return service; }
        }

        public int Count
        {
            get { return 1; }
        }

        public object Item(int Index)
        {
            // Any index other than 0 gives null.
            return Index == 0 ? service : null;
        }

        public IEnumerator GetEnumerator()
        {
            return new object[] { service }.GetEnumerator();
        }
    }
}
