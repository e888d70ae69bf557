/*
 * Holds two fixed name strings used by the Office integration code.
 */
using System.Reflection;

namespace pelvovo.OfficeIntegration
{
    class Constants
    {
        public const string InterfaceName = "pelvovo";
        public const string AssemblyName = "myPBX";
       
    }
}
