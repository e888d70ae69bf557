using System;
using System.Runtime.InteropServices;

namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// ole32's class object registration for the local COM server (Windows only).
    /// </summary>
    class COMNative
    {
        [DllImport("ole32.dll")]
        public static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, CLSCTX dwClsContext, REGCLS flags, out uint lpdwRegister);

        [DllImport("ole32.dll")]
        public static extern int CoResumeClassObjects();

        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(uint dwRegister);
    }
}
