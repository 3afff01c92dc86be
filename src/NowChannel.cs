using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// A virtual channel of a session, wrapping its native context.
    /// </summary>
    public abstract class NowChannel : NowObject
    {
        protected NowChannel(IntPtr context) : base(context)
        {
        }

        public abstract void Start();

        public abstract void Stop();
    }
}
