/*
 * A Cdecl callback with channel, session and resume response pointers, returning an int.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int fnFileTransferOnResumeRsp(IntPtr channel, IntPtr session, IntPtr rsp);
}
