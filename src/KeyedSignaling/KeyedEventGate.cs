using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using LicenseValidation;
using DisposeTools;

namespace KeyedSignaling
{
    /// <summary>
    /// Maps each key to a ManualResetEventSlim so threads can wait for a key and other threads can
    /// signal it. With auto-remove on, an event lives only until it is signalled or the last wait on
    /// it ends.
    /// </summary>
    [DefaultMember("Item")]
    internal class KeyedEventGate<TKey> : IDisposable
    {
        private readonly Action<TKey> _signalAction;

        private readonly Func<TKey, int, bool> _waitFunc;

        /// <summary>
        /// Values are Lazy so that when GetOrAdd races, only the Lazy that gets stored is
        /// evaluated, and the factory runs once per stored entry.
        /// </summary>
        private ConcurrentDictionary<TKey, Lazy<ManualResetEventSlim>> _events;

        private Func<TKey, ManualResetEventSlim> _eventFactory;

        private readonly bool _autoRemove;

        /// <summary>
        /// Counts the auto-remove waits on each event, so it is removed and disposed only once no
        /// thread waits on it. Also the lock for removing and disposing.
        /// </summary>
        private readonly Dictionary<Lazy<ManualResetEventSlim>, int> _waiters = new Dictionary<Lazy<ManualResetEventSlim>, int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAutoRemove()
        {
            return _autoRemove;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Count()
        {
            return _events.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ManualResetEventSlim GetEvent(TKey key)
        {
            // A missing key gives null, as TryGetEvent does.
            return _events.TryGetValue(key, out var lazyEvent) ? lazyEvent.Value : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public KeyedEventGate(Func<TKey, ManualResetEventSlim> eventFactory, bool autoRemove = true)
        {
            _events = new ConcurrentDictionary<TKey, Lazy<ManualResetEventSlim>>();
            _eventFactory = ((eventFactory != null) ? eventFactory : throw new ArgumentNullException(LicenseChecker.LookupString(138)));
            _autoRemove = autoRemove;
            // The remove or keep behaviour is chosen once here, so Signal and Wait never need to
            // check the flag.
            if (IsAutoRemove())
            {
                _signalAction = SetAndRemoveEvent;
                _waitFunc = WaitAndRemoveEvent;
            }
            else
            {
                _signalAction = SetEvent;
                _waitFunc = WaitEvent;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            _eventFactory = null;
            // Events are disposed only after the dictionary has been snapshotted and cleared.
            KeyValuePair<TKey, Lazy<ManualResetEventSlim>>[] array = _events.ToArray();
            _events.Clear();
            _events = null;
            foreach (KeyValuePair<TKey, Lazy<ManualResetEventSlim>> item in array)
            {
                DisposableExtensions.DisposeSafely(item.Value.Value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ManualResetEventSlim GetOrAddEvent(TKey key, ManualResetEventSlim resetEvent)
        {
            // If the key already has an event, that event is returned and the one passed in is not
            // stored. The caller still owns it.
            return _events.GetOrAdd(key, new Lazy<ManualResetEventSlim>(() => resetEvent)).Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Signal(TKey key)
        {
            _signalAction(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetEvent(TKey key, out ManualResetEventSlim resetEvent)
        {
            if (_events.TryGetValue(key, out var lazyEvent))
            {
                resetEvent = lazyEvent.Value;
                return true;
            }
            // A miss sets the out value to null and returns false.
            resetEvent = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryRemoveEvent(TKey key, out ManualResetEventSlim resetEvent)
        {
            // A removed event is no longer disposed by this gate, so the caller now owns it.
            if (_events.TryRemove(key, out var lazyEvent))
            {
                resetEvent = lazyEvent.Value;
                return true;
            }
            resetEvent = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WaitFor(TKey key, TimeSpan timeout)
        {
            // Fractional milliseconds are truncated, so 2.5 s becomes 2500 and 1.9 ms becomes 1. A
            // value of -1 waits forever.
            return _waitFunc(key, (int)timeout.TotalMilliseconds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Wait(TKey key, int timeout = Timeout.Infinite)
        {
            return _waitFunc(key, timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetEvent(TKey key)
        {
            // If nothing is waiting on the key yet, the signal is dropped and no entry is created.
            if (_events.TryGetValue(key, out var lazyEvent))
            {
                lazyEvent.Value.Set();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetAndRemoveEvent(TKey key)
        {
            // Removing the entry first means a later Wait on the key gets a new, unset event from
            // the factory. An event that threads still wait on is disposed by the last of them.
            lock (_waiters)
            {
                if (_events.TryRemove(key, out var lazyEvent))
                {
                    lazyEvent.Value.Set();
                    if (!_waiters.ContainsKey(lazyEvent))
                        DisposableExtensions.DisposeSafely(lazyEvent.Value);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WaitEvent(TKey key, int timeout)
        {
            return _events.GetOrAdd(key, new Lazy<ManualResetEventSlim>(() => _eventFactory(key))).Value.Wait(timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WaitAndRemoveEvent(TKey key, int timeout)
        {
            // Creating the event here lets a waiter register before the key is ever signalled.
            Lazy<ManualResetEventSlim> lazyEvent;
            lock (_waiters)
            {
                lazyEvent = _events.GetOrAdd(key, new Lazy<ManualResetEventSlim>(() => _eventFactory(key)));
                _waiters[lazyEvent] = (_waiters.TryGetValue(lazyEvent, out var count) ? count : 0) + 1;
            }
            try
            {
                return lazyEvent.Value.Wait(timeout);
            }
            finally
            {
                // The last wait on the event removes its entry, unless a signal already did, whether
                // the wait succeeded, timed out or threw, so no wait leaves an entry behind. A newer
                // event stored under the key is left to its own waiters.
                lock (_waiters)
                {
                    if (--_waiters[lazyEvent] == 0)
                    {
                        _waiters.Remove(lazyEvent);
                        ((ICollection<KeyValuePair<TKey, Lazy<ManualResetEventSlim>>>)_events).Remove(new KeyValuePair<TKey, Lazy<ManualResetEventSlim>>(key, lazyEvent));
                        DisposableExtensions.DisposeSafely(lazyEvent.Value);
                    }
                }
            }
        }
    }
}
