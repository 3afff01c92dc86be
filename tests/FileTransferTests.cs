/*
 * Drives a NowFileTransferChannel on a native "FileTransfer" channel, using zero-filled files in a
 * private temporary folder. The constructor subscribes every channel event to Record, which logs
 * event names in a shared list. Finish and abort also set wait handles, so tests can wait for
 * completion with a timeout. The tests call Start themselves, which lets one test try creating a
 * session before Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Xunit;

public class FileTransferTests : IDisposable
{
    readonly IntPtr context = Peer.Peer_Open(Peer.Peer_Connect(), "FileTransfer");
    readonly NowFileTransferChannel channel;
    /// <summary>
    /// Record and Count both lock this list, because event handlers may run off the test thread.
    /// </summary>
    readonly List<string> events = new List<string>();
    /// <summary>
    /// Set by OnFinish; tests wait on it with a timeout instead of polling.
    /// </summary>
    readonly ManualResetEventSlim finished = new ManualResetEventSlim();
    readonly ManualResetEventSlim aborted = new ManualResetEventSlim();
    /// <summary>
    /// A new uniquely named folder per test instance, deleted recursively in Dispose.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("wayk-ft").FullName;

    public FileTransferTests()
    {
        channel = new NowFileTransferChannel(context);
        channel.OnUpdate += (c, s) => Record("update");
        channel.OnFinish += (c, s) => { Record("finish"); finished.Set(); };
        channel.OnAbort += (c, s) => { Record("abort"); aborted.Set(); };
        channel.OnCancel += (c, s) => Record("cancel");
        channel.OnSuspend += (c, s) => Record("suspend");
        channel.OnResume += (c, s) => Record("resume");
        channel.OnRetry += (c, s) => Record("retry");
    }

    public void Dispose()
    {
        // The channel is stopped and disposed before its files are deleted.
        channel.Stop();
        channel.Dispose();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void SendsAFileToTheEnd()
    {
        // 300 * 1024 = 307200 bytes, so more than one update event means progress was reported in
        // several steps.
        string path = MakeFile("report.bin", 300 * 1024);
        channel.Start();

        Assert.True(channel.TryCreate(path, out var session));
        Assert.True(finished.Wait(5000));
        Assert.True(Count("update") > 1);
        Assert.Equal(1, Count("finish"));
        Assert.Equal(300UL * 1024, session.FileSize);
        Assert.Equal(session.FileSize, session.TransferSize);
        Assert.Equal("report.bin", session.FileName);
        // Looking the session up by its ID must return a wrapper over the same native context.
        Assert.Equal(session.Context, channel.GetSessionByID(session.ID).Context);
    }

    [Fact]
    public void CreateFailsBeforeStartAndForMissingFiles()
    {
        string path = MakeFile("early.bin", 10);
        // Before Start, creation fails and sets the out session to null.
        Assert.False(channel.TryCreate(path, out var early));
        Assert.Null(early);

        channel.Start();
        // After Start, a path that does not exist also fails with null.
        Assert.False(channel.TryCreate(Path.Combine(folder, "missing.bin"), out var missing));
        Assert.Null(missing);
    }

    [Fact]
    public void SuspendHoldsTheTransferUntilResume()
    {
        channel.Start();
        // 16 << 20 is 16 MiB, large enough that the transfer is still running when Suspend follows
        // at once.
        Assert.True(channel.TryCreate(MakeFile("big.bin", 16 << 20), out var session));
        channel.Suspend(session);
        // Checked straight after the call, so the suspend event must be raised before Suspend
        // returns.
        Assert.Equal(1, Count("suspend"));

        ulong held = session.TransferSize;
        Thread.Sleep(50);
        // TransferSize must not move during 50 ms while suspended, and must still be below
        // FileSize.
        Assert.Equal(held, session.TransferSize);
        Assert.True(held < session.FileSize);

        channel.Resume(session);
        Assert.Equal(1, Count("resume"));
        Assert.True(finished.Wait(10000));
        Assert.Equal(session.FileSize, session.TransferSize);
    }

    [Fact]
    public void CancelledSessionIsRetried()
    {
        channel.Start();
        string path = MakeFile("again.bin", 16 << 20);
        Assert.True(channel.TryCreate(path, out var session));
        channel.Cancel(session);
        Assert.Equal(1, Count("cancel"));

        // A retry of the canceled session keeps its ID and raises one retry event.
        Assert.True(channel.TryRetry(path, session.ID, out var retried));
        Assert.Equal(1, Count("retry"));
        Assert.Equal(session.ID, retried.ID);
        Assert.True(finished.Wait(10000));

        // Once the retried transfer has finished, retrying the same ID fails with a null out
        // value.
        Assert.False(channel.TryRetry(path, session.ID, out var notCanceled));
        Assert.Null(notCanceled);
    }

    [Fact]
    public void RemoteSideCancelsAndResumes()
    {
        channel.Start();
        string path = MakeFile("remote.bin", 16 << 20);
        Assert.True(channel.TryCreate(path, out var first));
        // The peer's "Cancel" request returns TIE_TRUE and raises the cancel event locally.
        Assert.Equal(NowExports.TIE_TRUE, Peer.Peer_FileTransferRequest(context, first.ID, "Cancel"));
        Assert.Equal(1, Count("cancel"));

        Assert.True(channel.TryCreate(path, out var second));
        // Resuming a session that is not suspended returns TIE_FALSE; after a local Suspend, the
        // same request succeeds.
        Assert.Equal(NowExports.TIE_FALSE, Peer.Peer_FileTransferRequest(context, second.ID, "Resume"));
        channel.Suspend(second);
        Assert.Equal(NowExports.TIE_TRUE, Peer.Peer_FileTransferRequest(context, second.ID, "Resume"));
        Assert.Equal(1, Count("resume"));
        Assert.True(finished.Wait(10000));
    }

    [Fact]
    public void FileCutShortAborts()
    {
        channel.Start();
        string path = MakeFile("cut.bin", 16 << 20);
        Assert.True(channel.TryCreate(path, out var session));
        channel.Suspend(session);
        // Shrinks the file to one byte while the transfer is held, so resuming reads past the new
        // end.
        File.WriteAllBytes(path, new byte[1]);
        channel.Resume(session);

        // The transfer must abort without finishing, having sent less than the size recorded at
        // creation.
        Assert.True(aborted.Wait(5000));
        Assert.Equal(0, Count("finish"));
        Assert.True(session.TransferSize < session.FileSize);
    }

    /// <summary>
    /// Writes size zero bytes under the test folder and returns the full path.
    /// </summary>
    string MakeFile(string name, int size)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllBytes(path, new byte[size]);
        return path;
    }

    void Record(string name)
    {
        lock (events)
            events.Add(name);
    }

    /// <summary>
    /// Counts matching names under the same lock as Record.
    /// </summary>
    int Count(string name)
    {
        lock (events)
            return events.FindAll(e => e == name).Count;
    }
}
