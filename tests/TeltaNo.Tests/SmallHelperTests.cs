using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using AttributeHelpers;
using Collections;
using DataRowCollections;
using DataTables;
using DateTimeTools;
using DictionaryExtensions;
using DisposeTools;
using HashSetExtensions;
using LicenseValidation;
using StringBuilderExtensions;
using TypeTools;
using Xunit;

namespace TeltaNo.Tests
{
    public class SmallHelperTests
    {
        [Description("described")]
        private sealed class Described
        {
        }

        private enum Kind
        {
            [Description("first")]
            First,
            Second
        }

        private sealed class ThrowingDisposable : IDisposable
        {
            public int Calls;

            public void Dispose()
            {
                Calls++;
                throw new InvalidOperationException();
            }
        }

        [Fact]
        public void PagingClampsThePageAndAStartPastTheEndIsEmpty()
        {
            var table = new DataTable();
            table.Columns.Add("n", typeof(int));
            for (var i = 0; i < 4; i++)
            {
                table.Rows.Add(i);
            }

            Assert.Equal(new[] { 1, 2, 3 }, table.SliceTableRows(1, 9).Select(r => (int)r["n"]));
            Assert.Equal(new[] { 2, 3 }, table.Rows.SliceRows(2, 5).Select(r => (int)r["n"]));
            Assert.Empty(table.SliceTableRows(4, 2));
            Assert.Empty(table.Rows.SliceRows(5, 1));
            Assert.Equal(4, table.ToList().Count);
            Assert.Equal(4, table.Rows.ToList().Count);
        }

        [Fact]
        public void DescriptionsOfATypeAndAnEnumMember()
        {
            Assert.Equal("described", new Described().GetDescription());
            Assert.Null("text".GetDescription());
            Assert.Equal("first", Kind.First.GetEnumDescription());
            Assert.Null(Kind.Second.GetEnumDescription());
        }

        [Fact]
        public void ImplementsOrInheritsInterfacesBaseClassesAndOpenGenerics()
        {
            Assert.True(typeof(List<int>).ImplementsOrInherits(typeof(IEnumerable)));
            Assert.True(typeof(ArgumentNullException).ImplementsOrInherits(typeof(ArgumentException)));
            Assert.True(typeof(List<int>).ImplementsOrInherits(typeof(IList<>)));
            Assert.True(typeof(List<int>).ImplementsOrInherits(typeof(List<>)));
            Assert.False(typeof(List<int>).ImplementsOrInherits(typeof(IList<int>)));
            Assert.False(typeof(string).ImplementsOrInherits(typeof(ArgumentException)));
            Assert.Throws<ArgumentNullException>(() => ((Type)null).ImplementsOrInherits(typeof(object)));
            Assert.Throws<ArgumentNullException>(() => typeof(string).ImplementsOrInherits(null));
        }

        [Fact]
        public void PairsWithEqualPartsAreEqualAndHashAlike()
        {
            var pair = new Pair<string, int>("a", 1);

            Assert.Equal(new Pair<string, int>("a", 1), pair);
            Assert.Equal(new Pair<string, int>("a", 1).GetHashCode(), pair.GetHashCode());
            Assert.NotEqual(new Pair<string, int>("a", 2), pair);
            Assert.Equal(new Pair<string, int>(null, 0), new Pair<string, int>(null, 0));
            Assert.False(pair.Equals(null));
            Assert.False(pair.Equals(new Pair<object, int>("a", 1)));
        }

        [Fact]
        public void LocalizedDateUsesTheTablesFormatInTheCurrentCulture()
        {
            var date = new DateTime(2020, 1, 2, 3, 4, 5);

            Assert.Equal(date.ToString(LicenseChecker.LookupString(58), CultureInfo.CurrentCulture), date.ToLocalizedString());
        }

        [Fact]
        public void CollectionAndBuilderExtensions()
        {
            var map = new Dictionary<string, int>();
            map.AddPair(new KeyValuePair<string, int>("a", 1));
            Assert.Equal(1, map["a"]);
            Assert.Throws<ArgumentException>(() => map.AddPair(new KeyValuePair<string, int>("a", 2)));
            ((Dictionary<string, int>)null).AddPair(new KeyValuePair<string, int>("b", 1));

            var set = new HashSet<int> { 1 };
            set.AddItems(new[] { 1, 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, set.OrderBy(i => i));
            set.AddItems(null);

            var builder = new StringBuilder("abc");
            builder.RemoveFirstChar();
            builder.RemoveLastChar();
            Assert.Equal("b", builder.ToString());
        }

        [Fact]
        public void DisposeSafelySwallowsAThrowingDispose()
        {
            var disposable = new ThrowingDisposable();

            disposable.DisposeSafely();
            ((IDisposable)null).DisposeSafely();

            Assert.Equal(1, disposable.Calls);
        }
    }
}
