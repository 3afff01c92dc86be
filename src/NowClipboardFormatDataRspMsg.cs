/*
 * Data travels as a pointer, not inline. Padding puts it at offset 12 in 32-bit processes and 16
 * in 64-bit ones.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatDataRspMsg
    {
        public byte subtype;
        public byte flags;
        public ushort sequenceId;
        public uint formatId;
        public uint formatSize;
        public IntPtr formatData;
    }
}
