using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// A UTF-8 format name of len bytes, not terminated past len.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatName
    {
        public byte len;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] str;

        public override string ToString()
        {
            return str == null ? string.Empty : Encoding.UTF8.GetString(str, 0, len);
        }
    }
}
