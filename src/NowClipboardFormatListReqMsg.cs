/*
 * A 4-byte header is followed inline by the whole format list, 67592 bytes in total.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatListReqMsg
    {
        public byte subtype;
        public byte flags;
        public ushort sequenceId;
        public NowClipboardFormatList formats;
    }
}
