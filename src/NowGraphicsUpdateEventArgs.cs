/*
 * Carries one graphics update from a native message to .NET handlers: the codec id, the update
 * rectangle, and the data size and pointer, all copied field by field in the constructor.
 */
using System;

namespace Daldevel.Wayk.Net
{
    using Daldevel.Wayk.Native;

    public class NowGraphicsUpdateEventArgs : EventArgs
    {
        public ushort CodecId { get; }
        public ushort X { get; }
        public ushort Y { get; }
        public ushort Width { get; }
        public ushort Height { get; }
        public uint BufferSize { get; }
        public IntPtr Buffer { get; }

        internal NowGraphicsUpdateEventArgs(NativeNowUpdateGraphicsMsg msg)
        {
            CodecId = msg.codecId;
            // updateRect is read as x, y, width, height in that order.
            X = msg.updateRect[0];
            Y = msg.updateRect[1];
            Width = msg.updateRect[2];
            Height = msg.updateRect[3];
            BufferSize = msg.updateSize;
            Buffer = msg.updateData;
        }
    }
}
