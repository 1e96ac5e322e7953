// Stand-in for the obfuscated build's encrypted string table of 002_App. The real table is not
// part of these sources; this one returns the index as text and nothing else.
using System.Globalization;

namespace NuZXeS66k4LS5alVSg
{
    internal static class Strings
    {
        public static string sMYs9vWGBY(int n)
        {
            return n.ToString(CultureInfo.InvariantCulture);
        }
    }
}
