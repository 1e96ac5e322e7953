using System;
using System.Threading;
using DisposeTools;
using System.Runtime.CompilerServices;

namespace SignalSlots
{
    /// <summary>
    /// Holds one value plus a manual-reset event that tells waiters the value is ready.
    /// </summary>
    internal class ValueSlot<TValue> : IDisposable
    {
        private TValue _value;

        private readonly ManualResetEventSlim _event;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TValue GetValue()
        {
            return _value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetValue(TValue value)
        {
            _value = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ManualResetEventSlim GetEvent()
        {
            return _event;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Only the event is disposed. The stored value is left untouched. The event is set
            // first, so threads still waiting on it are released.
            GetEvent().Set();
            DisposableExtensions.DisposeSafely(GetEvent());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueSlot()
        {
            // The event starts unset, so waits block until SetValue or SignalKey sets it.
            _event = new ManualResetEventSlim();
        }
    }
}
