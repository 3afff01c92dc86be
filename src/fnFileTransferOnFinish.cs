/*
 * A Cdecl callback taking only channel and session, with no third message pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int fnFileTransferOnFinish(IntPtr channel, IntPtr session);
}
