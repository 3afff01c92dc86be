/*
 * Wraps an existing native Pfp context and exposes two write-only properties. Each setter converts
 * the value to a temporary UTF-8 string that is released right after the native setter returns.
 */
namespace Daldevel.Wayk.Net
{
    using System;

    using Daldevel.Wayk.Native;

    public class NowPfp : NowObject
    {
        public NowPfp(IntPtr context) : base(context)
        {

        }
        public string FriendlyName
        {
            set
            {
                using (NativeUtf8String utf8String = value)
                {
                    NativeNow.NowPfp_SetFriendlyName(this, utf8String);
                }
            }
        }

        public string FriendlyText
        {
            set
            {
                using (NativeUtf8String utf8String = value)
                {
                    NativeNow.NowPfp_SetFriendlyText(this, utf8String);
                }
            }
        }
    }
}
