/*
 * Native entry points that connect a session, open named channels on it and act as the remote
 * machine. Through them the tests inject input, surfaces, transfer requests and clipboard traffic,
 * and read back texts.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

// The library's object registry and the stand-ins' clipboard are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine stand-in's remote machine, which the tests play.
/// </summary>
static class Peer
{
    /// <summary>
    /// Every entry point below binds to this one native library.
    /// </summary>
    const string LibName = "NowNative.dll";

    [DllImport(LibName)]
    public static extern IntPtr Peer_Connect();

    [DllImport(LibName)]
    public static extern IntPtr Peer_Open(IntPtr session, string name);

    [DllImport(LibName)]
    public static extern int Peer_MouseCursor(IntPtr session, ushort width, ushort height, ushort xHotSpot, ushort yHotSpot);

    [DllImport(LibName)]
    public static extern int Peer_MouseMove(IntPtr session, byte flags, short x, short y);

    [DllImport(LibName)]
    public static extern int Peer_MouseState(IntPtr session, byte state);

    [DllImport(LibName)]
    public static extern void Peer_AddSurface(IntPtr session, ushort width, ushort height);

    /// <summary>
    /// Returns a pointer that the tests read as a UTF-8 string.
    /// </summary>
    [DllImport(LibName)]
    public static extern IntPtr Peer_GetFriendlyName(IntPtr pfp);

    [DllImport(LibName)]
    public static extern IntPtr Peer_GetFriendlyText(IntPtr pfp);

    /// <summary>
    /// Returns TIE_TRUE or TIE_FALSE, depending on whether the named request applied to the
    /// session.
    /// </summary>
    [DllImport(LibName)]
    public static extern int Peer_FileTransferRequest(IntPtr channel, ushort sessionId, string request);

    [DllImport(LibName)]
    public static extern int Peer_ClipboardCopy(IntPtr channel, string formatName, byte[] data, uint size);

    /// <summary>
    /// Returns the number of bytes written into buffer, or -1 when the format has no data.
    /// </summary>
    [DllImport(LibName)]
    public static extern int Peer_ClipboardPaste(IntPtr channel, string formatName, byte[] buffer, uint size);
}
