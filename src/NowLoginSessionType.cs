/*
 * The preferred login session kind for the settings, crossing the native boundary as an int.
 */
namespace Daldevel.Wayk.Native
{
    public enum NowLoginSessionType
    {
        Console = 0,
        Remote = 1,
    }
}
