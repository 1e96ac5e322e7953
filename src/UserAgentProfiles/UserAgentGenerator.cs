using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using LicenseValidation;

namespace UserAgentProfiles
{
    /// <summary>
    /// Every randomized piece of the browser identification string comes from here, and all callers
    /// share one Random.
    /// </summary>
    internal static class UserAgentGenerator
    {
        /// <summary>
        /// This is a single instance because on .NET Framework, Random objects created in quick
        /// succession share a tick-count seed and repeat the same sequence.
        /// </summary>
        private static readonly Random _random = new Random();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ChromeAgent()
        {
            // The upper bound of Next is exclusive, so the three numbers fall in 56–73, 3000–3899
            // and 100–199.
            return string.Format(LicenseChecker.LookupString(808), _random.Next(56, 74), _random.Next(3000, 3900), _random.Next(100, 200));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EdgeAgent()
        {
            // Produces 15–17 and 10240–19199.
            return string.Format(LicenseChecker.LookupString(852), _random.Next(15, 18), _random.Next(10240, 19200));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FirefoxAgent()
        {
            // Next(5) yields 0–4.
            return string.Format(LicenseChecker.LookupString(880), _random.Next(56, 68), _random.Next(5));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RandomOptionalSuffix()
        {
            // The fixed suffix comes back about half the time; the other half gives an empty
            // string.
            if (_random.Next(2) == 1)
            {
                return string.Empty;
            }
            return LicenseChecker.LookupString(914);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RandomBrowserAgent()
        {
            // Value 3 falls through to the default, so Chrome is chosen 2 times in 4 and Firefox
            // and Edge 1 time each.
            switch (_random.Next(4))
            {
                case 1:
                    return FirefoxAgent();
                case 2:
                    return EdgeAgent();
                case 0:
                default:
                    return ChromeAgent();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RandomAppAgent()
        {
            // Values 0 and 3 both return the fixed string, so it is chosen 2 times in 4.
            switch (_random.Next(4))
            {
                case 1:
                    return EdgeAgent();
                case 2:
                    return LicenseChecker.LookupString(956) + EdgeAgent();
                case 0:
                default:
                    return LicenseChecker.LookupString(990);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RandomIpAddress()
        {
            // Values 4 to 6 reach the default, so an empty string comes back 4 times in 7.
            switch (_random.Next(7))
            {
                case 0:
                    return LicenseChecker.LookupString(1022);
                case 1:
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(LicenseChecker.LookupString(1060));
                    sb.Append(_random.Next(61, 74));
                    sb.Append('.');
                    sb.Append(_random.Next(6200, 7600));
                    sb.Append('.');
                    // The same d is written into both number groups, so the two groups always end
                    // with the same value.
                    int d = _random.Next(200, 800);
                    sb.Append(d);
                    sb.Append(LicenseChecker.LookupString(1078));
                    sb.Append(_random.Next(1, 5));
                    sb.Append('.');
                    sb.Append(_random.Next(2000, 3500));
                    sb.Append('.');
                    sb.Append(d);
                    return sb.ToString();
                case 2:
                    return LicenseChecker.LookupString(1110);
                case 3:
                    System.Text.StringBuilder sb2 = new System.Text.StringBuilder(LicenseChecker.LookupString(1132));
                    sb2.Append(_random.Next(8, 11));
                    sb2.Append('.');
                    sb2.Append(_random.Next(1, 5));
                    sb2.Append('.');
                    sb2.Append(_random.Next(1, 5));
                    sb2.Append('.');
                    sb2.Append(_random.Next(16500, 18200));
                    return sb2.ToString();
                default:
                    return string.Empty;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RandomPlatform()
        {
            // Cases 0 and 5 return the same lookup, so that value is picked 2 times in 7.
            switch (_random.Next(7))
            {
                case 1:
                    return LicenseChecker.LookupString(1162);
                case 2:
                    return LicenseChecker.LookupString(1196);
                case 3:
                    return LicenseChecker.LookupString(1252);
                case 4:
                    return LicenseChecker.LookupString(1300);
                case 5:
                    return LicenseChecker.LookupString(1332);
                case 6:
                    return LicenseChecker.LookupString(1390);
                case 0:
                default:
                    return LicenseChecker.LookupString(1332);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RandomPlatformSuffix()
        {
            switch (_random.Next(3))
            {
                case 1:
                    return LicenseChecker.LookupString(1440);
                case 2:
                    return LicenseChecker.LookupString(1472);
                case 0:
                default:
                    return LicenseChecker.LookupString(1496);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ChromeUserAgentString()
        {
            return LicenseChecker.LookupString(1538) + RandomPlatform() + LicenseChecker.LookupString(1568) + ChromeAgent() + LicenseChecker.LookupString(990);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FirefoxUserAgentString()
        {
            return LicenseChecker.LookupString(1538) + RandomPlatform() + LicenseChecker.LookupString(1654) + FirefoxAgent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildFullUserAgent()
        {
            // TrimEnd removes trailing whitespace. The last random part can be empty, so the
            // string may otherwise end right after the fixed piece before it.
            return (LicenseChecker.LookupString(1538) + RandomPlatform() + LicenseChecker.LookupString(1708) + RandomOptionalSuffix() + RandomPlatformSuffix() + LicenseChecker.LookupString(354) + RandomBrowserAgent() + RandomAppAgent() + LicenseChecker.LookupString(354) + RandomIpAddress() + LicenseChecker.LookupString(1716)).TrimEnd();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildIpUserAgent()
        {
            // This calls RandomIpAddress twice, independently, so the two parts can differ and
            // either one can be empty.
            return (LicenseChecker.LookupString(1538) + RandomPlatform() + LicenseChecker.LookupString(1568) + RandomIpAddress() + LicenseChecker.LookupString(956) + RandomIpAddress()).TrimEnd();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildRandomUserAgent()
        {
            return (LicenseChecker.LookupString(1538) + RandomPlatform() + LicenseChecker.LookupString(1708) + RandomOptionalSuffix() + RandomPlatformSuffix() + LicenseChecker.LookupString(354) + RandomBrowserAgent() + RandomAppAgent() + LicenseChecker.LookupString(354) + RandomIpAddress()).TrimEnd();
        }
    }
}
