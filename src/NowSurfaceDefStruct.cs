using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// A screen of the remote machine. Flag 1 marks the primary one, flag 2 the selected one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NowSurfaceDefStruct
    {
        public ushort surfaceId;
        public ushort flags;
        public short x;
        public short y;
        public ushort width;
        public ushort height;
    }
}
