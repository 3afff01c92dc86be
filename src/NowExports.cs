namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// The engine's booleans, as 4-byte ints.
    /// </summary>
    public static class NowExports
    {
        public const int TIE_TRUE = 1;
        public const int TIE_FALSE = 0;
    }
}
