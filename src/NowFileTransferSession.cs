/*
 * Wraps a native file transfer session context. Every property calls into native code on each read
 * and nothing is cached; the constructor registers the wrapper under its pointer through
 * NowObject.
 */
namespace Daldevel.Wayk.Net
{
    using Daldevel.Wayk.Native;

    public class NowFileTransferSession : NowObject
    {
        public ulong FileSize => NativeNow.NowFileTransferSessionContext_GetFileSize(this);
        public ulong TransferSize => NativeNow.NowFileTransferSessionContext_GetTransferSize(this);
        public string FileName => WaykMarshaller.GetUtf8String(NativeNow.NowFileTransferSessionContext_GetFileName(this));
        public ushort ID => NativeNow.NowFileTransferSessionContext_GetId(this);

        public NowFileTransferSession(System.IntPtr context) : base(context)
        {
        }
    }
}
