using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using LicenseValidation;
using RegexHelpers;
using StringTools;
using Xunit;

namespace TeltaNo.Tests
{
    public class RegexAndStringTests
    {
        private const string Pattern = @"(\d+)-(?<word>[a-z]+)";

        [Fact]
        public void InstanceMatcherReadsTheFirstMatchAndItsGroups()
        {
            var matcher = new RegexMatcher(Pattern);

            Assert.Equal("12-ab", matcher.FirstMatch("x 12-ab 34-cd"));
            Assert.Equal("12", matcher.FirstGroup("x 12-ab"));
            Assert.Equal("ab", matcher.FirstGroup("x 12-ab", "word"));
            Assert.Equal(12, matcher.FirstGroupAs<int>("x 12-ab"));
            Assert.Equal(string.Empty, matcher.FirstMatch("12-AB"));
            Assert.Equal(string.Empty, matcher.FirstGroup("none"));
            Assert.Equal(0, matcher.FirstMatchAs<int>("none"));
            Assert.Equal(0, matcher.FirstGroupAs<int>("none"));
        }

        [Fact]
        public void StaticMatchersIgnoreCaseAndCollectEveryMatch()
        {
            Assert.Equal("12-AB", RegexMatcher.MatchValue("x 12-AB", Pattern));
            Assert.Equal(new[] { "1-a", "2-b" }, RegexMatcher.MatchAll("1-a 2-b", Pattern));
            Assert.Equal(new[] { 1, 2 }, RegexMatcher.MatchAllAs<int>("1 and 2", @"\d+"));
            Assert.Equal("B", RegexMatcher.MatchGroup("1-a 2-B", @"2-(?<word>\w)", "word"));
            Assert.Equal(new[] { "a", "b" }, RegexMatcher.MatchGroups("1-a 2-b", Pattern, "word"));
            Assert.Equal(new[] { 1, 2 }, RegexMatcher.MatchGroupsAs<int>("1-a 2-b", Pattern));
            Assert.Equal(3, RegexMatcher.MatchGroupAs<int>("3-c", Pattern));
            Assert.Empty(RegexMatcher.MatchAll("none", Pattern));
            Assert.Equal(string.Empty, RegexMatcher.MatchGroup("none", Pattern));
            // With no match the conversion still runs, on the empty string.
            Assert.Equal(string.Empty, RegexMatcher.MatchValueAs<string>("none", Pattern));
            Assert.Throws<FormatException>(() => RegexMatcher.MatchValueAs<int>("none", Pattern));
        }

        [Fact]
        public void ParseAsConvertsWithTheInvariantCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(1.5, "1.5".ParseAs<double>());
                Assert.Equal(1.5, "1.5".ParseAs(typeof(double)));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(0, ((string)null).ParseAs<int>());
            Assert.Equal("x", "x".ParseAs<string>());
            Assert.Null("".ParseAs(typeof(int)));
            Assert.Equal("", "".ParseAs(typeof(string)));
            Assert.Throws<FormatException>(() => "x".ParseAs<int>());
        }

        [Fact]
        public void IsNumericAcceptsOnlyAsciiDigits()
        {
            Assert.True("0123".IsNumeric());
            Assert.False("-1".IsNumeric());
            Assert.False("1.0".IsNumeric());
            Assert.False("１".IsNumeric());
            Assert.False("".IsNumeric());
        }

        [Fact]
        public void HashesAreTheDigestsInTheTablesByteFormat()
        {
            Assert.Equal(Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("abc"))), "abc".Sha256Hash());
            Assert.Equal(Hex(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes("abc"))), "abc".Sha512Hash());
            Assert.Equal(Hex(SHA256.Create().ComputeHash(Encoding.Unicode.GetBytes("abc"))), "abc".Sha256Hash(Encoding.Unicode));
        }

        private static string Hex(byte[] digest)
        {
            var text = new StringBuilder();
            foreach (var b in digest)
            {
                text.Append(b.ToString(LicenseChecker.LookupString(100), CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }
    }
}
