/*
 * Gets the native i18n instance and sets English before initializing it. On Dispose it unregisters
 * the wrapper and then releases the native instance.
 */
namespace Daldevel.Wayk.Net
{
    using Daldevel.Wayk.Native;

    public class NowI18n : NowObject
    {
        public NowI18n() : base(NativeNow.NowI18n_Get(false))
        {
            using (NativeUtf8String lang = "en")
            {
                NativeNow.NowI18n_SetLanguage(this.Context, lang);
            }

            NativeNow.NowI18n_Init(this.Context);
        }

        public override void Dispose()
        {
            base.Dispose();
            NativeNow.NowI18n_Release();
        }
    }
}
