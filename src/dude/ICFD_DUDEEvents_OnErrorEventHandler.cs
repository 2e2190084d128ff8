/*
 * Signature of error callbacks: an integer code and a by-reference BSTR message.
 */
using System.Runtime.InteropServices;

namespace dude
{
    [ComVisible(true)]
    public delegate void ICFD_DUDEEvents_OnErrorEventHandler([In] int error_Code, [Out, MarshalAs(UnmanagedType.BStr), In] ref string error_Message);
}
