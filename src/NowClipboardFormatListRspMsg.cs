/*
 * Holds only the 4-byte header of subtype, flags and sequence id, with no payload.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatListRspMsg
    {
        public byte subtype;
        public byte flags;
        public ushort sequenceId;
    }
}
