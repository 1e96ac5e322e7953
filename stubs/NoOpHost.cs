// Stand-in for the obfuscated build's runtime hook, which the constructors call first. It has no
// work to do in these sources, so it does nothing.
namespace Runtime
{
    internal static class NoOpHost
    {
        public static void Initialize()
        {
        }
    }
}
