/*
 * count plus a fixed 256-slot array marshals to 4 + 256 × 264 = 67588 bytes.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatList
    {
        public uint count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public NowClipboardFormatDef[] items;
    }
}
