using System;
using System.Collections.Generic;
using System.Threading;
using ExpiringCache;
using Xunit;

namespace TeltaNo.Tests
{
    public class ExpiringDictionaryTests
    {
        [Fact]
        public void EntryIsReadBeforeItsExpiryAndMissedAfter()
        {
            using (var cache = new ExpiringDictionary<string, string>())
            {
                cache.Insert("a", "1", 20);
                Assert.True(SpinWait.SpinUntil(() => cache.IsExpired("a"), 5000));
                cache.Insert("b", "2", 60000);

                Assert.False(cache.TryGetValue("a", out var expired));
                Assert.Null(expired);
                Assert.False(cache.ContainsKey("a"));
                Assert.Equal("2", cache["b"]);
            }
        }

        [Fact]
        public void ExpiryRules()
        {
            using (var cache = new ExpiringDictionary<string, string>())
            {
                cache.Insert("never", "n", -1);
                cache.Insert("old", "o", -5);
                cache.Insert("reset", "r", -5);
                cache.Insert("reset", "r2", 60000);
                cache.Insert("null", null, 60000);
                cache.Insert("extend", "e", -5);

                Assert.Equal(DateTime.MaxValue, cache.GetExpirationTime("never"));
                Assert.Equal("r2", cache["reset"]);
                Assert.True(cache.ExtendExpiry("extend", 60000));
                Assert.Equal("e", cache["extend"]);
                Assert.False(cache.ExtendExpiry("missing", 60000));
                Assert.False(cache.TryGetValue("null", out _));
                Assert.True(cache.ContainsKey("null"));

                cache.SetDefaultExpiry(-1);
                Assert.True(cache.Touch("extend"));
                Assert.Equal(DateTime.MaxValue, cache.GetExpirationTime("extend"));
                Assert.Equal(DateTime.MinValue, cache.GetExpirationTime("missing"));
                Assert.Throws<KeyNotFoundException>(() => cache["missing"] = "x");

                cache.RemoveExpired();
                Assert.False(cache.ContainsKey("old"));
                Assert.Equal(4, cache.Count);
            }
        }

        [Fact]
        public void CleaningThreadRemovesExpiredEntries()
        {
            using (var cache = new ExpiringDictionary<string, string>())
            {
                cache.SetCleanupInterval(10);
                cache.Insert("old", "o", -5);
                cache.Insert("live", "l", 60000);

                cache.SetCleaningEnabled(true);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => !cache.ContainsKey("old"), 5000));
                    Assert.True(cache.ContainsKey("live"));
                }
                finally
                {
                    cache.SetCleaningEnabled(false);
                }
            }
        }
    }
}
