// Stand-in for the obfuscated build's encrypted string table of 002_App. The real table is not
// part of these sources; this one returns the index as text and nothing else.
using System.Globalization;

namespace App
{
    internal static class Strings
    {
        public static string LookupString(int n)
        {
            return n.ToString(CultureInfo.InvariantCulture);
        }
    }
}
