/*
 * Cdecl callback that returns a new buffer for a format and reports that buffer's length back
 * through size.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr fnNowClipboardSynthesize(IntPtr clipboard, uint formatId, IntPtr data, ref uint size);
}
