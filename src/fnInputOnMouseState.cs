/*
 * Cdecl callback signature that receives a parameter, an input and a one-byte mouse state.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int fnInputOnMouseState(IntPtr param, IntPtr input, byte state);
}
