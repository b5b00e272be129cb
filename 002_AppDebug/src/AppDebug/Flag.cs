/*
 * Compile-time constants holding debug and window switches, both currently false.
 */
namespace AppDebug
{
    public static class Flag
    {
        public const bool IsDebug = false;
        public const bool Window = false;
    }
}
