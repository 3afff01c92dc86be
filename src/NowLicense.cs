/*
 * Wraps a newly created native license object. Parse loads a serial into it, and every property
 * and TryGetExpirationDate query the native object on each call. Dispose unregisters the wrapper
 * before freeing the native license.
 */
namespace Daldevel.Wayk.Net
{
    using Daldevel.Wayk.Native;
    using System;

    public class NowLicense : NowObject
    {
        public NowLicense() : base(NativeNow.NowLicense_New())
        {
        }

        public int Count => NativeNow.NowLicense_GetCount(this);

        /// <summary>
        /// Parse Wayk Now license
        /// </summary>
        public Boolean Parse(String serial)
        {
            using (NativeUtf8String utf8String = serial)
            {
                return NativeNow.NowLicense_Parse(this, utf8String) == NowExports.TIE_TRUE;
            }
        }

        public Boolean IsExpired => NativeNow.NowLicense_IsExpired(this);

        public Boolean IsTrial => NativeNow.NowLicense_IsTrial(this);

        public Boolean IsLegacy => NativeNow.NowLicense_IsLegacy(this);

        public LicoriceProduct Product => NativeNow.NowLicense_GetProduct(this);

        public LicoriceFlags Flags => NativeNow.NowLicense_GetFlags(this);

        public LicoriceType Type => NativeNow.NowLicense_GetType(this);

        /// <summary>
        /// Get license expiration date
        /// </summary>
        public Boolean TryGetExpirationDate(out DateTime expirationDate)
        {
            // When native reports no date, the out value is DateTime's default and false is
            // returned. Otherwise day, month and year are combined, and out-of-range parts make
            // the DateTime constructor throw ArgumentOutOfRangeException.
            if (!NativeNow.NowLicense_GetExpirationDate(this, out int day, out int month, out int year))
            {
                expirationDate = default;
                return false;
            }
            expirationDate = new DateTime(year, month, day);
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            NativeNow.NowLicense_Free(this);
        }
    }
}
