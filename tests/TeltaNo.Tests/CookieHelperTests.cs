using System.Collections.Generic;
using CookieTools;
using LicenseValidation;
using Xunit;

namespace TeltaNo.Tests
{
    public class CookieHelperTests
    {
        private static readonly string Separator = LicenseChecker.LookupString(1756);
        private static readonly string Format = LicenseChecker.LookupString(1734);

        private static string Pair(string name, string value)
        {
            return name + Separator + value;
        }

        /// <summary>
        /// The value starts one character after the separator's first character.
        /// </summary>
        private static string ValueOf(string value)
        {
            return (Separator + value).Substring(1);
        }

        private static string Joined(params KeyValuePair<string, string>[] pairs)
        {
            var text = string.Empty;
            foreach (var pair in pairs)
            {
                text += string.Format(Format, pair.Key, pair.Value);
            }
            return text.Substring(0, text.Length - 1);
        }

        [Fact]
        public void ParseCookiesSkipsReservedFieldsAndALaterDuplicateWins()
        {
            var header = Pair("a", "1") + "; " + Pair(LicenseChecker.LookupString(1762), "/") + "; ;" + Pair("b", "2") + "; " + Pair("a", "3") + "; " + Pair("", "4");

            var cookies = CookieHelper.ParseCookies(header);

            Assert.Equal(new[] { "a", "b" }, cookies.Keys);
            Assert.Equal(ValueOf("3"), cookies["a"]);
            Assert.Equal(ValueOf("2"), cookies["b"]);
        }

        [Fact]
        public void ParseCookiesTakesTheFirstPairThatIsNotReservedInAPiece()
        {
            var reserved = LicenseChecker.LookupString(1828);
            var header = Pair(reserved.ToUpperInvariant(), "1") + ", " + Pair("d", "4") + " " + Pair("e", "5");

            var cookies = CookieHelper.ParseCookies(header);

            Assert.Equal(new[] { "d" }, cookies.Keys);
        }

        [Fact]
        public void NormalizeCookiesFormatsEachParsedPair()
        {
            var header = Pair("a", "1") + "; " + Pair("b", "2") + "; " + Pair("a", "3");

            Assert.Equal(Joined(new KeyValuePair<string, string>("a", ValueOf("3")), new KeyValuePair<string, string>("b", ValueOf("2"))), CookieHelper.NormalizeCookies(header));
            Assert.Equal(string.Empty, CookieHelper.NormalizeCookies(null));
            Assert.Equal(string.Empty, CookieHelper.NormalizeCookies("nothing"));
        }

        [Fact]
        public void MergeCookiesLetsTheSecondHeaderWin()
        {
            var header1 = Pair("a", "1") + "; " + Pair("b", "2");
            var header2 = Pair("a", "9") + "; " + Pair("c", "3");

            Assert.Equal(Joined(new KeyValuePair<string, string>("a", ValueOf("9")), new KeyValuePair<string, string>("b", ValueOf("2")), new KeyValuePair<string, string>("c", ValueOf("3"))), CookieHelper.MergeCookies(header1, header2));
            Assert.Equal(header1, CookieHelper.MergeCookies(header1, null));
            Assert.Equal(string.Empty, CookieHelper.MergeCookies(null, string.Empty));
        }
    }
}
