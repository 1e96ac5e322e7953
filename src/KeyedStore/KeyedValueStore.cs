/*
 * Holds one value per key and lets threads block until a value is published for that key. Each key
 * maps to a ValueSlot that pairs a value with a ManualResetEventSlim. Add creates the slot,
 * SetValue stores the value and then sets the event, and the wait methods block on the event and
 * read the value afterwards. A key must be added first: on an unknown key SetValue returns false
 * and the waits return default at once. This class never resets an event, so once it is set, later
 * waits return immediately with the latest value.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Reflection;
using System.Runtime.CompilerServices;
using SignalSlots;

namespace KeyedStore
{
    [DefaultMember("Item")]
    internal class KeyedValueStore<TKey, TValue> : IDisposable
    {
        private readonly ConcurrentDictionary<TKey, ValueSlot<TValue>> _slots;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TValue GetValue(TKey key)
        {
            if (_slots.TryGetValue(key, out var slot))
            {
                return slot.GetValue();
            }
            // A missing key and a stored default value give the same result, such as 0 for int.
            return default(TValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Count()
        {
            return _slots.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(TKey key)
        {
            // If the key is already present, the existing slot keeps its value and its event
            // state.
            _slots.TryAdd(key, new ValueSlot<TValue>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Disposing a slot sets its event first, so threads blocked in WaitCore on it wake up.
            foreach (ValueSlot<TValue> value in _slots.Values)
            {
                value.Dispose();
            }
            _slots.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(TKey key)
        {
            if (_slots.TryRemove(key, out var slot))
            {
                slot.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetValue(TKey key, TValue value)
        {
            if (_slots.TryGetValue(key, out var slot))
            {
                // The value is stored before the event is set, so a woken waiter reads it. For
                // example, after SetValue(k, 5), a thread blocked in Wait(k) returns 5.
                slot.SetValue(value);
                slot.GetEvent().Set();
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SignalKey(TKey key)
        {
            if (_slots.TryGetValue(key, out var slot))
            {
                // Waiters wake without any change to the value, so they get the earlier value or
                // default.
                slot.GetEvent().Set();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TValue Wait(TKey key)
        {
            return WaitCore(key, Timeout.Infinite, CancellationToken.None);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TValue WaitFor(TKey key, int timeout)
        {
            return WaitCore(key, timeout, CancellationToken.None);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TValue WaitWithToken(TKey key, CancellationToken cancellationToken)
        {
            return WaitCore(key, Timeout.Infinite, cancellationToken);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TValue WaitCore(TKey key, int timeout, CancellationToken cancellationToken)
        {
            if (_slots.TryGetValue(key, out var slot))
            {
                // The wait result is ignored. On timeout the current value, or default if none was
                // set, is returned. Cancellation throws OperationCanceledException. A slot removed
                // meanwhile is set as it is disposed, so the wait ends with the value it held.
                try
                {
                    slot.GetEvent().Wait(timeout, cancellationToken);
                }
                catch (ObjectDisposedException)
                {
                }
                return slot.GetValue();
            }
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public KeyedValueStore()
        {
            _slots = new ConcurrentDictionary<TKey, ValueSlot<TValue>>();
        }
    }
}
