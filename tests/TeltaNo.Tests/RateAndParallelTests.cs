using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ParallelAsyncExtensions;
using Throttling;
using Xunit;

namespace TeltaNo.Tests
{
    public class RateAndParallelTests
    {
        private const int Short = 50;
        private const int Long = 60000;

        [Fact]
        public void SecondRunInsideTheIntervalWaitsOrIsRefused()
        {
            var clock = Stopwatch.StartNew();
            long first = 0, second = 0;
            using (var limiter = new RateLimiter(Short))
            {
                limiter.Execute(() => first = clock.ElapsedMilliseconds);
                limiter.Execute(() => second = clock.ElapsedMilliseconds);
                Assert.True(second - first >= Short - 5, (second - first).ToString());
            }

            using (var limiter = new RateLimiter(Long))
            {
                var runs = 0;
                Assert.True(limiter.TryExecute(() => runs++));
                Assert.False(limiter.TryExecute(() => runs++));
                limiter.ResetLastRun();
                Assert.True(limiter.TryExecute(() => runs++));
                limiter.IsEnabled = false;
                limiter.ResetLastRun();
                Assert.False(limiter.TryExecute(() => runs++));
                limiter.Execute(() => runs++);
                Assert.Equal(2, runs);
            }
        }

        [Fact]
        public async Task AsyncFormsWaitRefuseAndCancel()
        {
            var clock = Stopwatch.StartNew();
            long first = 0, second = 0;
            using (var limiter = new RateLimiter(Short))
            {
                await limiter.ExecuteAsync(async () => { first = clock.ElapsedMilliseconds; await Task.Yield(); });
                await limiter.ExecuteAsync(async () => { second = clock.ElapsedMilliseconds; await Task.Yield(); });
                Assert.True(second - first >= Short - 5, (second - first).ToString());
            }

            using (var limiter = new RateLimiter(Long))
            using (var cancel = new CancellationTokenSource())
            {
                var runs = 0;
                Func<Task> run = () => { runs++; return Task.CompletedTask; };
                Assert.True(await limiter.TryExecuteAsync(run));
                Assert.False(await limiter.TryExecuteAsync(run));

                cancel.CancelAfter(20);
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => limiter.ExecuteAsyncCancellable(run, cancel.Token));

                limiter.ResetLastRun();
                Assert.True(await limiter.TryExecuteAsync(run));
                Assert.Equal(2, runs);
            }
        }

        [Fact]
        public async Task ProcessesEveryItemWithAtMostTheGivenDegree()
        {
            var running = 0;
            var most = 0;
            int[] collected = null;

            await Enumerable.Range(1, 20).ProcessCollectAsync(3, -1, async (item, token) =>
            {
                var now = Interlocked.Increment(ref running);
                InterlockedMax(ref most, now);
                await Task.Delay(5);
                Interlocked.Decrement(ref running);
                return item * 2;
            }, results => collected = results, CancellationToken.None);

            Assert.InRange(most, 1, 3);
            Assert.Equal(Enumerable.Range(1, 20).Select(i => i * 2), collected.OrderBy(i => i));
        }

        [Fact]
        public async Task EmptyListBadArgumentsAndAFaultingItem()
        {
            await new int[0].ProcessCollectAsync<int, int>(0, -1, null, null, CancellationToken.None);
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => new[] { 1 }.ProcessWithDegreeAsync(0, (i, t) => Task.FromResult(i)));
            await Assert.ThrowsAsync<ArgumentNullException>(() => new[] { 1 }.ProcessAllAsync<int, int>(null));

            var called = false;
            await Assert.ThrowsAsync<InvalidOperationException>(() => Enumerable.Range(1, 5).ProcessCollectAsync(2, -1, (item, token) =>
            {
                if (item == 3)
                {
                    throw new InvalidOperationException();
                }
                return Task.FromResult(item);
            }, results => called = true, CancellationToken.None));
            Assert.False(called);
        }

        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }
    }
}
