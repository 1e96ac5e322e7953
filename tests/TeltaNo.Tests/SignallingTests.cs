using System;
using System.Threading;
using System.Threading.Tasks;
using KeyedSignaling;
using KeyedStore;
using WaitHandleCaching;
using Xunit;

namespace TeltaNo.Tests
{
    public class SignallingTests
    {
        [Fact]
        public async Task GateReleasesAWaiterOnAnotherThread()
        {
            using (var gate = new KeyedEventGate<string>(k => new ManualResetEventSlim()))
            {
                var waiter = Task.Run(() => gate.Wait("k", 5000));
                Assert.True(SpinWait.SpinUntil(() => gate.Count() == 1, 5000));

                gate.Signal("k");

                Assert.True(await waiter);
                Assert.Equal(0, gate.Count());
            }
        }

        [Fact]
        public async Task AWaiterThatTimesOutLeavesTheSharedEventToTheOthers()
        {
            using (var gate = new KeyedEventGate<string>(k => new ManualResetEventSlim()))
            {
                var waiter = Task.Run(() => gate.Wait("k", 5000));
                Assert.True(SpinWait.SpinUntil(() => gate.Count() == 1, 5000));
                Assert.False(gate.Wait("k", 50));

                gate.Signal("k");

                Assert.True(await waiter);
                Assert.Equal(0, gate.Count());
            }

            using (var cache = new WaitHandleCache<string, ManualResetEvent>(k => new ManualResetEvent(false)))
            {
                var waiter = Task.Run(() => cache.WaitForSignal("k", 5000));
                Assert.True(SpinWait.SpinUntil(() => cache.Count() == 1, 5000));
                Assert.False(cache.WaitForSignal("k", 50));

                Assert.True(cache.SetSignal("k"));

                Assert.True(await waiter);
                Assert.Equal(0, cache.Count());
            }
        }

        [Fact]
        public void GateLosesAnEarlySignalWhenAutoRemovingAndKeepsALaterOneOtherwise()
        {
            using (var gate = new KeyedEventGate<string>(k => new ManualResetEventSlim()))
            {
                gate.Signal("k");
                Assert.False(gate.Wait("k", 20));
                Assert.Equal(0, gate.Count());
            }

            using (var gate = new KeyedEventGate<string>(k => new ManualResetEventSlim(), false))
            {
                Assert.False(gate.WaitFor("k", TimeSpan.FromMilliseconds(1)));
                gate.Signal("k");
                Assert.True(gate.Wait("k", 0));
                Assert.True(gate.Wait("k", 0));
                Assert.Equal(1, gate.Count());
            }

            Assert.Throws<ArgumentNullException>(() => new KeyedEventGate<string>(null));
        }

        [Fact]
        public async Task CacheReleasesAWaiterOnAnotherThread()
        {
            using (var cache = new WaitHandleCache<string, ManualResetEvent>(k => new ManualResetEvent(false)))
            {
                var waiter = Task.Run(() => cache.WaitForSignal("k", 5000));
                Assert.True(SpinWait.SpinUntil(() => cache.Count() == 1, 5000));

                Assert.True(cache.SetSignal("k"));

                Assert.True(await waiter);
                Assert.Equal(0, cache.Count());
            }
        }

        [Fact]
        public void CacheLosesAnEarlySignalWhenRemovingAndKeepsALaterOneOtherwise()
        {
            using (var cache = new WaitHandleCache<string, ManualResetEvent>(k => new ManualResetEvent(false)))
            {
                Assert.False(cache.SetSignal("k"));
                Assert.False(cache.WaitForSignalWithTimeout("k", TimeSpan.FromMilliseconds(20)));
                Assert.Equal(0, cache.Count());
            }

            using (var cache = new WaitHandleCache<string, ManualResetEvent>(k => new ManualResetEvent(false), false))
            {
                Assert.False(cache.SetSignal("k"));
                Assert.False(cache.WaitForSignal("k", 0));
                Assert.True(cache.SetSignal("k"));
                Assert.True(cache.WaitForSignal("k", 0));
                Assert.Equal(1, cache.Count());
            }

            Assert.Throws<ArgumentNullException>(() => new WaitHandleCache<string, ManualResetEvent>(null));
        }

        [Fact]
        public async Task StoreHandsAValueToAWaiterOnAnotherThread()
        {
            using (var store = new KeyedValueStore<string, int>())
            {
                store.Add("k");
                var waiter = Task.Run(() => store.WaitFor("k", 5000));

                Assert.True(store.SetValue("k", 42));

                Assert.Equal(42, await waiter);
                Assert.Equal(42, store.Wait("k"));

                // Removing a slot releases its waiter with the value it held.
                store.Add("r");
                var released = Task.Run(() => store.WaitFor("r", 5000));
                Thread.Sleep(100);
                store.Remove("r");
                Assert.Same(released, await Task.WhenAny(released, Task.Delay(2000)));
                Assert.Equal(0, await released);
            }
        }

        [Fact]
        public void StoreWithoutASlotTimeoutAndCancellation()
        {
            using (var store = new KeyedValueStore<string, int>())
            using (var cancelled = new CancellationTokenSource())
            {
                Assert.False(store.SetValue("missing", 1));
                Assert.Equal(0, store.Wait("missing"));

                store.Add("k");
                Assert.Equal(0, store.WaitFor("k", 20));
                cancelled.Cancel();
                Assert.Throws<OperationCanceledException>(() => store.WaitWithToken("k", cancelled.Token));

                store.Remove("k");
                Assert.Equal(0, store.Count());
            }
        }
    }
}
