using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using DisposeTools;

namespace WaitHandleCaching
{
    /// <summary>
    /// Per-key cache of wait handles created on demand by the factory. Lazy wrappers mean that when
    /// GetOrAdd races, only the stored entry's factory call runs, because the losing Lazy instances
    /// are never read.
    /// </summary>
    [DefaultMember("Item")]
    internal class WaitHandleCache<TKey, TWaitHandle> : IDisposable where TWaitHandle : EventWaitHandle
    {
        private readonly Func<TKey, bool> setSignal;
        private readonly Func<TKey, int, bool> waitForSignal;
        private ConcurrentDictionary<TKey, Lazy<TWaitHandle>> handles;
        private Func<TKey, TWaitHandle> factory;
        private readonly bool removeOnSignal;
        // Counts the waits in remove mode on each handle, so it is removed and disposed only once
        // no thread waits on it. Also the lock for removing and disposing.
        private readonly Dictionary<Lazy<TWaitHandle>, int> waiters = new Dictionary<Lazy<TWaitHandle>, int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool RemoveOnSignal() => removeOnSignal;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int Count() => handles.Count;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public TWaitHandle GetItem(TKey key)
        {
            // A missing key gives null, as TryGet does.
            return handles.TryGetValue(key, out Lazy<TWaitHandle> lazy) ? lazy.Value : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WaitHandleCache(Func<TKey, TWaitHandle> factory, bool removeOnSignal = true)
        {
            this.handles = new ConcurrentDictionary<TKey, Lazy<TWaitHandle>>();
            this.factory = factory ?? throw new ArgumentNullException(LicenseValidation.LicenseChecker.LookupString(138));
            this.removeOnSignal = removeOnSignal;
            // The mode is fixed at construction. With removeOnSignal, a handle serves one signal or
            // the waits made on it until then, and is then removed and disposed.
            if (this.RemoveOnSignal())
            {
                this.setSignal = this.SetAndRemove;
                this.waitForSignal = this.WaitAndRemove;
                return;
            }
            this.setSignal = this.SetWithoutRemove;
            this.waitForSignal = this.WaitWithoutRemove;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.factory = null;
            // Entries are copied out and the map is cleared before disposal. Reading Value creates
            // any handle that was not yet built, only so it can be disposed.
            var array = this.handles.ToArray();
            this.handles.Clear();
            this.handles = null;
            foreach (var keyValuePair in array)
                keyValuePair.Value.Value.DisposeSafely();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TWaitHandle GetOrAddValue(
            TKey key,
            TWaitHandle value)
        {
            // value is stored only when the key is absent; otherwise the existing handle is
            // returned and value is left untouched.
            return this.handles.GetOrAdd(key, new Lazy<TWaitHandle>(() => value)).Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetSignal(TKey key) => this.setSignal(key);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGet(TKey key, out TWaitHandle handle)
        {
            if (this.handles.TryGetValue(key, out var lazy))
            {
                handle = lazy.Value;
                return true;
            }
            handle = default (TWaitHandle);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryRemove(TKey key, out TWaitHandle handle)
        {
            if (this.handles.TryRemove(key, out var lazy))
            {
                handle = lazy.Value;
                return true;
            }
            handle = default (TWaitHandle);
            return false;
        }

        /// <summary>
        /// TotalMilliseconds is truncated to int, e.g. 1.9 ms waits 1 ms; a span of -1 ms waits
        /// without limit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WaitForSignalWithTimeout(TKey key, TimeSpan timeout) => this.waitForSignal(key, (int) timeout.TotalMilliseconds);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WaitForSignal(TKey key, int timeout = Timeout.Infinite) => this.waitForSignal(key, timeout);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetWithoutRemove(TKey key) => this.handles.TryGetValue(key, out var lazy) && lazy.Value.Set();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetAndRemove(TKey key)
        {
            // With no entry for the key this returns false and creates nothing, so a signal sent
            // before the matching wait is lost in this mode.
            lock (waiters)
            {
                if (!this.handles.TryRemove(key, out var lazy))
                    return false;
                // Set runs before the handle is disposed, and its result is what the caller gets. A
                // handle that threads still wait on is disposed by the last of them.
                var flag = lazy.Value.Set();
                if (!waiters.ContainsKey(lazy))
                    lazy.Value.DisposeSafely();
                return flag;
            }
        }

        /// <summary>
        /// Waiting creates the key's handle if it is absent, so a waiter can block before any
        /// signal arrives.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WaitWithoutRemove(TKey key, int timeout) => handles.GetOrAdd(key, new Lazy<TWaitHandle>(() => factory(key))).Value.WaitOne(timeout);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WaitAndRemove(TKey key, int timeout)
        {
            Lazy<TWaitHandle> lazy;
            lock (waiters)
            {
                lazy = handles.GetOrAdd(key, new Lazy<TWaitHandle>(() => factory(key)));
                waiters[lazy] = (waiters.TryGetValue(lazy, out var count) ? count : 0) + 1;
            }
            try
            {
                return lazy.Value.WaitOne(timeout);
            }
            finally
            {
                // Runs after a timeout or exception too. The last wait on the handle removes its
                // entry, unless a signal already did, and disposes it; a newer handle stored under
                // the key is left to its own waiters.
                lock (waiters)
                {
                    if (--waiters[lazy] == 0)
                    {
                        waiters.Remove(lazy);
                        ((ICollection<KeyValuePair<TKey, Lazy<TWaitHandle>>>)handles).Remove(new KeyValuePair<TKey, Lazy<TWaitHandle>>(key, lazy));
                        lazy.Value.DisposeSafely();
                    }
                }
            }
        }
    }
}
