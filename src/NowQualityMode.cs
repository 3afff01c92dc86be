/*
 * Quality levels exchanged with the settings as ints 0 through 2, from Low to High.
 */
namespace Daldevel.Wayk.Native
{
    public enum NowQualityMode
    {
        Low = 0,
        Medium = 1,
        High = 2,
    }
}
