using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// A format that the remote side offers, under its remote id and the id it has here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatMapping
    {
        public uint localId;
        public uint remoteId;
        public NowClipboardFormatName name;
    }
}
