/*
 * This is the product value from NowLicense_GetProduct, marshaled as an int. None is 0.
 */
namespace Daldevel.Wayk.Native
{
    public enum LicoriceProduct
    {
        None = 0,
    }
}
