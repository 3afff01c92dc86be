/*
 * Cdecl callback signature that receives a parameter, an input, a flag byte and signed 16-bit
 * coordinates.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int fnInputOnMousePosition(IntPtr param, IntPtr input, byte flags, short x, short y);
}
