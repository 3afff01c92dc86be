/*
 * Tests input, surface and prompt wrappers against a fresh peer connection. The peer injects a
 * cursor, mouse moves and surfaces, and the test checks what each wrapper raises, lists or
 * forwards.
 */
using System;
using System.Runtime.InteropServices;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Xunit;

public class SessionTests
{
    /// <summary>
    /// A new connection for every test, because xUnit builds a new instance for each one.
    /// </summary>
    readonly IntPtr session = Peer.Peer_Connect();

    [Fact]
    public void InputRaisesCursorAndTogglesViewOnly()
    {
        var input = new NowInput(session);
        IntPtr icon = IntPtr.Zero;
        // The handler captures the cursor pointer so its contents can be read afterwards.
        input.OnMouseCursor += handle => icon = handle;

        Assert.Equal(NowExports.TIE_TRUE, Peer.Peer_MouseCursor(session, 32, 24, 3, 4));
        Assert.NotEqual(IntPtr.Zero, icon);
        // The first four shorts of the cursor hold the width, height and hotspot passed to
        // Peer_MouseCursor.
        Assert.Equal(new short[] { 32, 24, 3, 4 }, ReadShorts(icon, 4));

        Assert.Equal(NowExports.TIE_TRUE, Peer.Peer_MouseMove(session, 0, 10, 20));
        Assert.Equal(NowExports.TIE_TRUE, Peer.Peer_MouseState(session, 1));

        // View-only mode starts off, and each toggle returns the new state.
        Assert.False(input.GetViewOnlyMode());
        Assert.True(input.ToggleViewOnlyMode());
        Assert.True(input.GetViewOnlyMode());
        Assert.False(input.ToggleViewOnlyMode());
        Assert.False(input.GetViewOnlyMode());

        input.Dispose();
        // After Dispose, injected input is refused with TIE_FALSE.
        Assert.Equal(NowExports.TIE_FALSE, Peer.Peer_MouseMove(session, 0, 10, 20));
        Assert.Equal(NowExports.TIE_FALSE, Peer.Peer_MouseState(session, 0));
        // Keeps input reachable until here, so the refusals above come from Dispose and not from
        // the garbage collector.
        GC.KeepAlive(input);
    }

    [Fact]
    public void SurfacesListAndSelect()
    {
        Peer.Peer_AddSurface(session, 1920, 1080);
        Peer.Peer_AddSurface(session, 1280, 1024);
        Peer.Peer_AddSurface(session, 800, 600);

        using (var manager = new NowSurfaceManager(session))
        {
            Assert.Equal(3, manager.SurfaceCount);
            var surfaces = manager.Surfaces;
            Assert.Equal(new ushort[] { 0, 1, 2 }, surfaces.ConvertAll(s => s.surfaceId));
            // Surfaces sit side by side: the third starts at 1920 + 1280 = 3200.
            Assert.Equal(new short[] { 0, 1920, 3200 }, surfaces.ConvertAll(s => s.x));
            Assert.Equal(new ushort[] { 1920, 1280, 800 }, surfaces.ConvertAll(s => s.width));
            Assert.Equal(new ushort[] { 1080, 1024, 600 }, surfaces.ConvertAll(s => s.height));
            // The first surface starts with flags 3. Selecting surface 2 gives it bit 2 and leaves
            // the first with 1, so bit 2 marks the selected surface.
            Assert.Equal(3, surfaces[0].flags);

            Assert.Equal(NowExports.TIE_TRUE, manager.SetSurface(2));
            var selected = manager.Surface;
            Assert.Equal(2, selected.surfaceId);
            Assert.Equal(3200, selected.x);
            Assert.Equal(2, selected.flags & 2);
            Assert.Equal(1, manager.Surfaces[0].flags);

            // Id 7 matches none of the three surfaces, so selection fails.
            Assert.Equal(NowExports.TIE_FALSE, manager.SetSurface(7));
        }
    }

    [Fact]
    public void PfpTextsReachTheRemotePrompt()
    {
        IntPtr context = Peer.Peer_Open(session, "Pfp");
        // Texts set in the initializer must reach the peer intact, including the non-ASCII "ö".
        using (var pfp = new NowPfp(context) { FriendlyName = "Jörg", FriendlyText = "wants to see your screen" })
        {
            Assert.Equal("Jörg", WaykMarshaller.GetUtf8String(Peer.Peer_GetFriendlyName(context)));
            Assert.Equal("wants to see your screen", WaykMarshaller.GetUtf8String(Peer.Peer_GetFriendlyText(context)));
        }
    }

    /// <summary>
    /// Copies count 16-bit values from native memory into a new array.
    /// </summary>
    static short[] ReadShorts(IntPtr ptr, int count)
    {
        var values = new short[count];
        Marshal.Copy(ptr, values, 0, count);
        return values;
    }
}
