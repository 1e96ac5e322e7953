using System.Collections.Generic;
using LicenseValidation;
using QueryStrings;
using Xunit;

namespace TeltaNo.Tests
{
    public class QueryCollectionTests
    {
        private static readonly string Prefix = LicenseChecker.LookupString(4592);
        private static readonly string Separator = LicenseChecker.LookupString(354);

        /// <summary>
        /// The name that follows the two-character argument prefix, lower-cased.
        /// </summary>
        private static string NameOf(string name)
        {
            return (Prefix + name).Substring(2).ToLowerInvariant();
        }

        [Fact]
        public void FromADictionaryValuesAreUnescapedAndKeysIgnoreCase()
        {
            var query = new QueryCollection(new Dictionary<string, string> { { "Key", "a%20b" }, { "EMPTY", null }, { "key", "c" } });

            Assert.Equal("c", query["KEY"]);
            Assert.Equal(string.Empty, query["empty"]);
            Assert.Equal(string.Empty, query["missing"]);
            Assert.Equal(new[] { "key", "empty" }, query.ToDictionary().Keys);
        }

        [Fact]
        public void FromArgumentsOnlyPrefixedNamesWithAValueCount()
        {
            var query = new QueryCollection(new[] { Prefix + "Name", "v%2F1", "plain", Prefix + "Other", Prefix + "x", Prefix + "last" });

            Assert.Equal("v/1", query[NameOf("Name")]);
            Assert.Equal(Prefix + "x", query[NameOf("Other")]);
            Assert.Equal(new[] { NameOf("Name"), NameOf("Other") }, query.ToDictionary().Keys);
        }

        [Fact]
        public void IndexerRemoveAndACopiedDictionary()
        {
            var query = new QueryCollection();
            query["A"] = "1";
            query["a"] = "2";
            var copy = query.ToDictionary();
            copy["b"] = "3";

            Assert.Equal("2", query["A"]);
            Assert.Equal(string.Empty, query["b"]);
            Assert.True(query.Remove("A"));
            Assert.False(query.Remove("a"));
            Assert.Empty(query);
        }

        [Fact]
        public void ToQueryStringEscapesValuesAndToStringDoesNot()
        {
            var query = new QueryCollection();
            query["k"] = "a b";

            Assert.Equal((Prefix + "k" + Separator + "a%20b" + Separator).TrimEnd(), query.ToQueryString());
            Assert.Equal((Prefix + "k" + Separator + "a b" + Separator).TrimEnd(), query.ToString());
        }
    }
}
