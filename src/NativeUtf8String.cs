/*
 * Copies a managed string into unmanaged memory as zero-terminated UTF-8 so its address can be
 * handed to native calls. Implicit conversions let a string be used where the wrapper is expected
 * and the wrapper where an IntPtr is expected. Dispose releases the buffer. A null string yields a
 * zero handle and allocates nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Wayk.Net
{
    public class NativeUtf8String : IDisposable
    {
        public IntPtr Handle { get; protected set; }

        public NativeUtf8String(string str)
        {
            if (str == null)
            {
                Handle = IntPtr.Zero;
            }
            else
            {
                byte[] data = Encoding.UTF8.GetBytes(str);

                // One extra byte holds the terminator; for example "héllo" encodes to 6 bytes, so
                // 7 are allocated and byte 6 is written as 0.
                Handle = Marshal.AllocHGlobal(data.Length + 1);

                Marshal.Copy(data, 0, Handle, data.Length);
                Marshal.WriteByte(Handle + data.Length, 0);
            }
        }

        public static implicit operator IntPtr(NativeUtf8String container)
        {
            if (container == null)
                return IntPtr.Zero;

            return container.Handle;
        }

        public static implicit operator NativeUtf8String(string str)
        {
            return new NativeUtf8String(str);
        }

        public virtual void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Handle);
                // Zeroing the handle makes a second Dispose a no-op.
                Handle = IntPtr.Zero;
            }
        }
    }
}
