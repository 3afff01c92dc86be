/*
 * These are the [Flags] bits that NowLicense_GetFlags returns. None is 0, with no bit set.
 */
using System;

namespace Daldevel.Wayk.Native
{
    [Flags]
    public enum LicoriceFlags
    {
        None = 0,
    }
}
