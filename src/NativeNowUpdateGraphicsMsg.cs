using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// updateRect holds x, y, width and height.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeNowUpdateGraphicsMsg
    {
        public ushort codecId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] updateRect;
        public uint updateSize;
        public IntPtr updateData;
    }
}
