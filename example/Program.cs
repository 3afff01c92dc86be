/*
 * Sends the single file named on the command line through a file-transfer channel and reports the
 * outcome as the exit code. The code is 2 for wrong usage, 1 when TryCreate refuses the file or
 * the transfer aborts, and 0 when it finishes. Event handlers print progress and set an event that
 * the main thread waits on.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Daldevel.Wayk.Net;

/// <summary>
/// Sends a file to the remote machine over a session's file-transfer channel. The engine's
/// stand-in plays the connected remote machine.
/// </summary>
static class Program
{
    /// <summary>
    /// Gives the session handle that Peer_Open takes as its first argument.
    /// </summary>
    [DllImport("NowNative.dll")]
    static extern IntPtr Peer_Connect();

    [DllImport("NowNative.dll")]
    static extern IntPtr Peer_Open(IntPtr session, string name);

    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: example <file>");
            return 2;
        }

        bool sent = false;
        var done = new ManualResetEventSlim();
        var channel = new NowFileTransferChannel(Peer_Open(Peer_Connect(), "FileTransfer"));
        channel.OnUpdate += (c, s) => Console.WriteLine($"{s.FileName}: {s.TransferSize} of {s.FileSize} bytes");
        channel.OnFinish += (c, s) =>
        {
            Console.WriteLine($"{s.FileName}: sent");
            sent = true;
            done.Set();
        };
        channel.OnAbort += (c, s) =>
        {
            Console.Error.WriteLine($"{s.FileName}: aborted after {s.TransferSize} bytes");
            done.Set();
        };

        channel.Start();
        // The try begins only after Start, so the finally calls Stop on every exit once the
        // channel runs, including the refused-file return.
        try
        {
            if (!channel.TryCreate(Path.GetFullPath(args[0]), out _))
            {
                Console.Error.WriteLine($"cannot send {args[0]}: it is missing or not a readable file");
                return 1;
            }

            // There is no timeout, so this returns only after OnFinish or OnAbort sets the event.
            // Set and Wait also make the handler's write to sent visible here.
            done.Wait();
            return sent ? 0 : 1;
        }
        finally
        {
            channel.Stop();
        }
    }
}
