/*
 * This is the license type from NowLicense_GetType, crossing as an int. None is 0.
 */
namespace Daldevel.Wayk.Native
{
    public enum LicoriceType
    {
        None = 0,
    }
}
