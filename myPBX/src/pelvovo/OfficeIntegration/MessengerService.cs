/*
 * Describes the single messenger service to Office: fixed name and id constants, plus the user's
 * sign-in, name and status read live from the uc object on each access.
 */
using System.Runtime.InteropServices;
using pelvovo.Common;

namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// The one messenger service: myPBX, with the user's own sign-in, name and status.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid(Guids.MessengerServiceClassId)]
    public class MessengerService : ReferenceCountedObject, IMessengerService
    {
        internal const string Name = Constants.AssemblyName;
        /// <summary>
        /// The service class GUID in braces, the same value the contacts and the uc object report
        /// as their service id.
        /// </summary>
        internal const string Id = "{" + Guids.MessengerServiceClassId + "}";

        UCOfficeIntegration uc;

        internal MessengerService(IOfficeIntegrationApplication parent, ITrace trace, COMServerImpl com, UCOfficeIntegration uc)
            : base(parent, trace, com)
        {
            this.uc = uc;
        }

        public string ServiceName
        {
            get { return Name; }
        }

        public string ServiceId
        {
            get { return Id; }
        }

        public string MyFriendlyName
        {
            get { return uc.MyFriendlyName; }
        }

        public MISTATUS MyStatus
        {
            get { return uc.MyStatus; }
        }

        public string MySigninName
        {
            get { return uc.MySigninName; }
        }

        /// <summary>
        /// Reads null and ignores writes.
        /// </summary>
        public object Property
        {
            get { return null; }
            set { }
        }
    }
}
