/*
 * The id plus an inline name gives Marshal.SizeOf 4 + 257 + 3 padding = 264 bytes.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatDef
    {
        public uint id;
        public NowClipboardFormatName name;
    }
}
