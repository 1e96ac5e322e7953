using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using LicenseValidation;
using NetworkHelpers;
using UserAgentProfiles;
using Xunit;

namespace TeltaNo.Tests
{
    public class NetworkAndAgentTests
    {
        private static string L(int index)
        {
            return Regex.Escape(LicenseChecker.LookupString(index));
        }

        private static string AnyOf(params int[] indexes)
        {
            return "(?:" + string.Join("|", indexes.Select(L)) + ")";
        }

        private static bool Within(Group group, int min, int max)
        {
            var value = int.Parse(group.Value);
            return value >= min && value <= max;
        }

        [Fact]
        public void PrivateLoopbackAndPublicAddresses()
        {
            Assert.True(PrivateAddressChecker.IsPrivateAddress("10.1.2.3"));
            Assert.True(PrivateAddressChecker.IsPrivateAddress("172.31.0.9"));
            Assert.True(PrivateAddressChecker.IsPrivateAddress("192.168.1.1"));
            Assert.True(IPAddress.Loopback.IsPrivate());
            Assert.False(PrivateAddressChecker.IsPrivateAddress("172.32.0.1"));
            Assert.False(PrivateAddressChecker.IsPrivateAddress("8.8.8.8"));
            Assert.Throws<NotSupportedException>(() => IPAddress.IPv6Loopback.IsPrivate());
        }

        [Fact]
        public void AddressPiecesStayInTheirRanges()
        {
            var first = new Regex("^" + L(1060) + @"(\d+)\.(\d+)\.(\d+)" + L(1078) + @"(\d+)\.(\d+)\.(\d+)$");
            var second = new Regex("^" + L(1132) + @"(\d+)\.(\d+)\.(\d+)\.(\d+)$");
            var fixedOnes = new[] { "", LicenseChecker.LookupString(1022), LicenseChecker.LookupString(1110) };
            var seen = 0;
            for (var i = 0; i < 300; i++)
            {
                var address = UserAgentGenerator.RandomIpAddress();
                var m = first.Match(address);
                var n = second.Match(address);
                if (m.Success)
                {
                    seen |= 1;
                    Assert.True(Within(m.Groups[1], 61, 73) && Within(m.Groups[2], 6200, 7599) && Within(m.Groups[3], 200, 799), address);
                    Assert.True(Within(m.Groups[4], 1, 4) && Within(m.Groups[5], 2000, 3499) && m.Groups[6].Value == m.Groups[3].Value, address);
                }
                else if (n.Success)
                {
                    seen |= 2;
                    Assert.True(Within(n.Groups[1], 8, 10) && Within(n.Groups[2], 1, 4) && Within(n.Groups[3], 1, 4) && Within(n.Groups[4], 16500, 18199), address);
                }
                else
                {
                    Assert.Contains(address, fixedOnes);
                }
            }
            Assert.Equal(3, seen);
        }

        [Fact]
        public void UserAgentsAreBuiltFromTheTablesPieces()
        {
            var platform = AnyOf(1162, 1196, 1252, 1300, 1332, 1390);
            var browser = AnyOf(808, 852, 880);
            var app = "(?:" + L(990) + "|" + L(852) + "|" + L(956) + L(852) + ")";
            var full = new Regex("^" + L(1538) + platform + L(1708) + "(?:" + L(914) + ")?" + AnyOf(1440, 1472, 1496) + L(354) + browser + app + L(354) + ".*" + L(1716) + "$");
            var chrome = new Regex("^" + L(1538) + platform + L(1568) + L(808) + L(990) + "$");
            var firefox = new Regex("^" + L(1538) + platform + L(1654) + L(880) + "$");

            for (var i = 0; i < 50; i++)
            {
                Assert.Matches(full, UserAgentGenerator.BuildFullUserAgent());
                Assert.Matches(chrome, UserAgentGenerator.ChromeUserAgentString());
                Assert.Matches(firefox, UserAgentGenerator.FirefoxUserAgentString());
            }
        }
    }
}
