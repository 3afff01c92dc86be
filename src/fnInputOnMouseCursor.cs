/*
 * Cdecl callback signature that receives a parameter, an input and a cursor pointer, and returns
 * int.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int fnInputOnMouseCursor(IntPtr param, IntPtr input, IntPtr cursor);
}
