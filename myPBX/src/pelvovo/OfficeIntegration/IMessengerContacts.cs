/*
 * Declares a dual COM interface for a contact collection, exposing indexed lookup, a count,
 * removal and enumeration to both early-bound and IDispatch callers.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace pelvovo.OfficeIntegration
{
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComVisible(true)]
    [Guid("E7479A0D-BB19-44A5-968F-6F41D93EE0BC")]
    public interface IMessengerContacts : IEnumerable
    {
        /// <summary>
        /// DispId 0 makes this the default member, so late-bound clients can index the collection
        /// directly.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Item(int Index);
        
        [DispId(1792)]
        int Count { get; }
        
        [DispId(1793)]
        void Remove([MarshalAs(UnmanagedType.IDispatch)] object pMContact);
        
        /// <summary>
        /// DispId -4 is the standard new-enum id that For Each relies on, and FRestricted hides it
        /// from type-library browsers.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }
}
