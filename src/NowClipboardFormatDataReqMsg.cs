/*
 * Fields lie in declared order as 1 + 1 + 2 + 4, which is 8 bytes with no padding.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatDataReqMsg
    {
        public byte subtype;
        public byte flags;
        public ushort sequenceId;
        public uint formatId;
    }
}
