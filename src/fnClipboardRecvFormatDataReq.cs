/*
 * A Cdecl callback that receives a channel handle and a pointer to an incoming data request.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int fnClipboardRecvFormatDataReq(IntPtr channel, IntPtr formatDataReq);
}
