/*
 * Exercises a NowVirtualClipboard on its own: format names and aliases, advertised data formats
 * and conversion between formats. Conversion is tested through a built-in target and through a
 * managed synthesizer callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Xunit;

public class VirtualClipboardTests : IDisposable
{
    /// <summary>
    /// One clipboard per test instance; Dispose calls Free and then Dispose.
    /// </summary>
    readonly NowVirtualClipboard clipboard = new NowVirtualClipboard();

    public void Dispose()
    {
        clipboard.Free();
        clipboard.Dispose();
    }

    [Fact]
    public void FormatAliasSharesTheFormatId()
    {
        uint id = clipboard.RegisterFormat("application/x-wayk-test");
        Assert.NotEqual(0u, id);
        // An alias returns the id of the format it names, and both names then resolve to that id.
        Assert.Equal(id, clipboard.RegisterFormatAlias("application/x-wayk-test", "WaykTest"));
        Assert.Equal(id, clipboard.GetFormatId("application/x-wayk-test"));
        Assert.Equal(id, clipboard.GetFormatId("WaykTest"));
        // Looking up the id returns the registered name, not the alias.
        Assert.Equal("application/x-wayk-test", clipboard.GetFormatName(id));
        // An alias for an unregistered name returns 0.
        Assert.Equal(0u, clipboard.RegisterFormatAlias("application/x-unknown", "Unknown"));

        var ids = new uint[256];
        uint count = RegisteredFormats(ids);
        // Only the first count entries of ids are valid.
        Assert.Contains(id, new ArraySegment<uint>(ids, 0, (int)count));
    }

    [Fact]
    public void DataFormatsConvertThroughSynthesizers()
    {
        const uint CF_UNICODETEXT = 13;
        uint sequence = clipboard.SequenceNumber;
        Assert.True(clipboard.SetDataFormats(new[] { CF_UNICODETEXT }));
        // Setting data formats raises SequenceNumber by exactly one.
        Assert.Equal(sequence + 1, clipboard.SequenceNumber);

        var formats = new uint[4];
        Assert.Equal(1u, clipboard.GetDataFormats(formats, 4));
        Assert.Equal(CF_UNICODETEXT, formats[0]);

        // Converting "héllo" to UTF8_STRING must yield its UTF-8 bytes; trailing NULs are trimmed
        // before comparing.
        Assert.Equal("héllo", Encoding.UTF8.GetString(Convert(clipboard.GetFormatId("UTF8_STRING"), "héllo")).TrimEnd('\0'));

        fnNowClipboardSynthesize upper = (IntPtr cb, uint formatId, IntPtr data, ref uint size) =>
        {
            // size is in bytes, so size / 2 UTF-16 characters are read: 12 bytes for "héllo" plus
            // its terminator gives 6 characters.
            byte[] bytes = Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(data, (int)size / 2).TrimEnd('\0').ToUpperInvariant());
            // The result comes from AllocHGlobal, which matches the FreeHGlobal that Convert calls
            // on the output.
            IntPtr result = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, result, bytes.Length);
            size = (uint)bytes.Length;
            return result;
        };
        uint shout = clipboard.RegisterFormat("text/x-shout");
        Assert.True(clipboard.RegisterSynthesizerByName("CF_UNICODETEXT", "text/x-shout", upper));
        // A synthesizer for a target name that was never registered is refused.
        Assert.False(clipboard.RegisterSynthesizerByName("CF_UNICODETEXT", "text/x-unregistered", upper));
        Assert.Equal("HÉLLO", Encoding.UTF8.GetString(Convert(shout, "héllo")));
        // Keeps the delegate alive until native code has finished calling it.
        GC.KeepAlive(upper);

        Assert.True(clipboard.Empty());
        Assert.Equal(0u, clipboard.GetDataFormats(formats, 4));
        IntPtr src = Marshal.StringToHGlobalUni("x");
        // Preset to a nonzero value, so the assert below proves that a failed conversion clears
        // the output pointer.
        IntPtr dst = new IntPtr(1);
        uint dstSize = 0;
        Assert.Equal((uint)NowExports.TIE_FALSE, clipboard.ConvertDataFormat(shout, src, 4, ref dst, ref dstSize));
        Assert.Equal(IntPtr.Zero, dst);
        Marshal.FreeHGlobal(src);
    }

    /// <summary>
    /// Converts text as NUL-terminated UTF-16 into formatId and returns a copy of the output bytes.
    /// It frees both native buffers even when an assert throws.
    /// </summary>
    byte[] Convert(uint formatId, string text)
    {
        IntPtr src = Marshal.StringToHGlobalUni(text);
        IntPtr dst = IntPtr.Zero;
        uint dstSize = 0;
        try
        {
            // (5 + 1) * 2 = 12 bytes for "héllo", including the terminator.
            Assert.Equal((uint)NowExports.TIE_TRUE, clipboard.ConvertDataFormat(formatId, src, (uint)(text.Length + 1) * 2, ref dst, ref dstSize));
            var bytes = new byte[dstSize];
            Marshal.Copy(dst, bytes, 0, bytes.Length);
            return bytes;
        }
        finally
        {
            Marshal.FreeHGlobal(src);
            Marshal.FreeHGlobal(dst);
        }
    }

    /// <summary>
    /// Pinning the array with fixed lets native code write ids into it; the return value is the
    /// count written.
    /// </summary>
    unsafe uint RegisteredFormats(uint[] ids)
    {
        fixed (uint* p = ids)
            return clipboard.GetRegisteredFormats(new IntPtr(p), (uint)ids.Length);
    }
}
