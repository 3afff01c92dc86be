/*
 * Opens a native "Clipboard" channel on a freshly connected peer and starts a NowClipboardChannel
 * on it. The tests then move data in both directions between the peer and the user32 clipboard
 * API. LocalCopy and LocalPaste act as the local application. The peer's copy and paste calls act
 * as the remote user. StopDestroysTheWindow checks that stopping the channel clears its window,
 * its clipboard ownership and its data.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Xunit;

/// <summary>
/// The tests play a local application through the user32 and kernel32 stand-ins, and the remote
/// user through the engine stand-in.
/// </summary>
public class ClipboardTests : IDisposable
{
    /// <summary>
    /// Standard clipboard format id for ANSI text; the peer refers to the same format by the name
    /// "CF_TEXT".
    /// </summary>
    const uint CF_TEXT = 1;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own connection and channel
    /// context.
    /// </summary>
    readonly IntPtr context = Peer.Peer_Open(Peer.Peer_Connect(), "Clipboard");
    readonly NowClipboardChannel channel;
    /// <summary>
    /// Assigned inside the constructor's SpinUntil condition; it stays zero until the channel's
    /// window can be found.
    /// </summary>
    IntPtr window;

    /// <summary>
    /// Start returns before the channel's thread has made its window and listens to the clipboard,
    /// so the tests wait for the window, found by the channel it holds.
    /// </summary>
    public ClipboardTests()
    {
        channel = new NowClipboardChannel(context);
        channel.Start();
        // Polls for up to 5000 ms; if the window never appears, the assert fails and the test does
        // not run.
        Assert.True(SpinWait.SpinUntil(() => (window = ChannelWindow()) != IntPtr.Zero, 5000));
    }

    /// <summary>
    /// Probes window handles 1 to 256 and returns the first whose long at index -21 equals this
    /// test's context. It returns zero when none matches, which keeps the constructor polling.
    /// </summary>
    IntPtr ChannelWindow()
    {
        for (int handle = 1; handle <= 256; handle++)
            if (NativeUser32.GetWindowLong(handle, -21) == context)
                return new IntPtr(handle);
        return IntPtr.Zero;
    }

    /// <summary>
    /// Stops the channel before freeing its native clipboard and disposing it.
    /// StopDestroysTheWindow has already called Stop, so a second Stop must be harmless.
    /// </summary>
    public void Dispose()
    {
        channel.Stop();
        channel.NowClipboard_Free();
        channel.Dispose();
    }

    /// <summary>
    /// Each remote copy must be readable through the local clipboard byte for byte. Afterwards the
    /// channel's window must own the clipboard.
    /// </summary>
    [Fact]
    public void RemoteCopyIsRenderedLocallyOnDemand()
    {
        // The trailing NUL is part of the payload, because LocalPaste returns GlobalSize bytes and
        // the comparison covers all of them.
        byte[] text = Encoding.ASCII.GetBytes("copied remotely\0");
        // UTF-8 turns "é" into two bytes and no terminator is added, so the HTML payload must come
        // back exactly as sent.
        byte[] html = Encoding.UTF8.GetBytes("<b>gras</b> é");

        Assert.Equal(0, Peer.Peer_ClipboardCopy(context, "CF_TEXT", text, (uint)text.Length));
        Assert.Equal(text, LocalPaste(CF_TEXT));

        Assert.Equal(0, Peer.Peer_ClipboardCopy(context, "HTML Format", html, (uint)html.Length));
        // RegisterClipboardFormatA returns the id registered under "HTML Format", so the local
        // paste asks for the format the remote copy named.
        using (NativeUtf8String name = "HTML Format")
            Assert.Equal(html, LocalPaste(NativeUser32.RegisterClipboardFormatA(name)));

        Assert.Equal(window, NativeUser32.GetClipboardOwner());
    }

    [Fact]
    public void LocalCopyIsPastedRemotely()
    {
        byte[] text = Encoding.ASCII.GetBytes("copied locally\0");
        LocalCopy(CF_TEXT, text);

        var buffer = new byte[64];
        // Paste returns the byte count: "copied locally" is 14 characters plus the NUL, so 15.
        Assert.Equal(text.Length, Peer.Peer_ClipboardPaste(context, "CF_TEXT", buffer, (uint)buffer.Length));
        // The range copies only the first 15 bytes of the 64-byte buffer for the comparison.
        Assert.Equal(text, buffer[..text.Length]);
    }

    [Fact]
    public void FormatWithoutDataFailsRemotely()
    {
        // Announces CF_TEXT with a zero handle, so the format is listed but has no data behind it.
        LocalCopy(CF_TEXT, null);

        // A paste of a format with no data must report -1 to the peer.
        Assert.Equal(-1, Peer.Peer_ClipboardPaste(context, "CF_TEXT", new byte[16], 16));
    }

    [Fact]
    public void StopDestroysTheWindow()
    {
        byte[] text = Encoding.ASCII.GetBytes("x\0");
        Assert.Equal(0, Peer.Peer_ClipboardCopy(context, "CF_TEXT", text, (uint)text.Length));
        Assert.Equal(window, NativeUser32.GetClipboardOwner());

        // After Stop, the window's long at index -21 must read zero, nothing may own the clipboard
        // and the remote CF_TEXT data must be gone.
        channel.Stop();
        Assert.Equal(IntPtr.Zero, NativeUser32.GetWindowLong((int)window, -21));
        Assert.Equal(IntPtr.Zero, NativeUser32.GetClipboardOwner());
        Assert.True(NativeUser32.OpenClipboard(IntPtr.Zero));
        Assert.Equal(IntPtr.Zero, NativeUser32.GetClipboardData(CF_TEXT));
        Assert.True(NativeUser32.CloseClipboard());
    }

    /// <summary>
    /// Acts as a local application copying; a null data array publishes the format with a zero
    /// handle.
    /// </summary>
    static void LocalCopy(uint format, byte[] data)
    {
        IntPtr handle = IntPtr.Zero;
        if (data != null)
        {
            // Flag 0x0002 requests movable memory, which has to be locked to get a writable
            // pointer; the handle is unlocked before it is handed over.
            handle = NativeKernel32.GlobalAlloc(0x0002, data.Length);
            Marshal.Copy(data, 0, NativeKernel32.GlobalLock(handle), data.Length);
            NativeKernel32.GlobalUnlock(handle);
        }

        Assert.True(NativeUser32.OpenClipboard(IntPtr.Zero));
        // Emptying the clipboard before SetClipboardData replaces any earlier content and owner.
        Assert.True(NativeUser32.EmptyClipboard());
        NativeUser32.SetClipboardData(format, handle);
        Assert.True(NativeUser32.CloseClipboard());
    }

    /// <summary>
    /// Returns the whole block behind the format, sized by GlobalSize, and asserts that a handle
    /// exists.
    /// </summary>
    static byte[] LocalPaste(uint format)
    {
        Assert.True(NativeUser32.OpenClipboard(IntPtr.Zero));
        try
        {
            IntPtr handle = NativeUser32.GetClipboardData(format);
            Assert.NotEqual(IntPtr.Zero, handle);
            var data = new byte[NativeKernel32.GlobalSize(handle)];
            Marshal.Copy(NativeKernel32.GlobalLock(handle), data, 0, data.Length);
            NativeKernel32.GlobalUnlock(handle);
            return data;
        }
        finally
        {
            // Closing in finally frees the clipboard even when an assert throws, so later tests
            // can open it.
            NativeUser32.CloseClipboard();
        }
    }
}
