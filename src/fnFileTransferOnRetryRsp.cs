/*
 * A Cdecl callback with channel, session and retry response pointers, returning an int.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int fnFileTransferOnRetryRsp(IntPtr channel, IntPtr session, IntPtr rsp);
}
