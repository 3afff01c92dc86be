/*
 * Converts native values to managed ones: a delegate becomes a callable function pointer, a
 * NUL-terminated UTF-8 buffer becomes a string, and a pointer becomes a nullable struct. A zero
 * pointer maps to null, and a null delegate maps to a zero pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Wayk.Net
{
	public static class WaykMarshaller
	{
		public static IntPtr GetDelegateAddress(Delegate @delegate)
		{
			return @delegate == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(@delegate);
		}

		public static unsafe string GetUtf8String(IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
				return null;

			int len = 0;
			var bytePtr = (byte*)ptr.ToPointer();
			// Counts bytes up to the first zero byte. For the bytes 68 69 00, len ends at 2, and a
			// lone zero byte gives string.Empty.
			while (bytePtr[len] != 0)
				len++;

			if (len == 0)
				return string.Empty;

			var data = new byte[len];
			Marshal.Copy(ptr, data, 0, len);

			return GetUtf8String(data, 0, len);
		}

		public static T? PtrToStructure<T>(IntPtr ptr) where T : struct
		{
			if (ptr == IntPtr.Zero)
				return null;
			else
				return (T?)Marshal.PtrToStructure(ptr, typeof(T));
		}
		public static string GetUtf8String(byte[] data, int offset, int length)
		{
			return Encoding.UTF8.GetString(data, offset, length);
		}
	}
}
