/*
 * Holds count and a managed array of remote-to-local format mappings.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatMappings
    {
        public uint count;
        public NowClipboardFormatMapping[] items;
    }
}
