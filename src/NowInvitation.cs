/*
 * Wraps a native invitation created on construction. A Wayk link is stored or opened through
 * native calls, and the den URL and target id come back as raw native pointers.
 */
namespace Daldevel.Wayk.Net
{
    using System;

    using Daldevel.Wayk.Native;

    public class NowInvitation : NowObject
    {
        public NowInvitation() : base(NativeNow.NowInvitation_New())
        {
        }

        /// <summary>
        /// Returns the wrapper's own context after storing the link, not a new object.
        /// </summary>
        public IntPtr CreateInvitation(String link)
        {
            using (NativeUtf8String utf8String = link)
            {
                NativeNow.NowInvitation_SetWaykLink(this, utf8String);
            }

            return this;
        }

        public IntPtr GetDenUrl()
        {
            return NativeNow.NowInvitation_GetDenUrl(this);
        }

        public IntPtr GetTargetID()
        {
            return NativeNow.NowInvitation_GetTargetId(this);
        }

        public int OpenLink(String link)
        {
            using (NativeUtf8String utf8String = link)
            {
                return NativeNow.NowInvitation_OpenLink(this, utf8String);
            }
        }
    }
}
