/*
 * String constants naming the four product editions, from trial up to professional.
 */
namespace SylaRa.Xmf.MainLib.Core
{
    public static class Editions
    {
        public const string Trial = "trial";
        public const string Lite = "lite";
        public const string Advanced = "advanced";
        public const string Professional = "professional";
    }
}
