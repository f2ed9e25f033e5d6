using System;
using System.Threading;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// Holds the monitor of an object until disposed: <c>using (Lock.On(obj)) { ... }</c>.
    /// </summary>
    public readonly struct Lock : IDisposable
    {
        private readonly object _target;

        private Lock(object target)
        {
            _target = target;
        }

        public static Lock On(object target)
        {
            Monitor.Enter(Require.NotNull(target));
            return new Lock(target);
        }

        public void Dispose()
        {
            Monitor.Exit(_target);
        }
    }

    /// <summary>
    /// A boolean that is read and replaced in one atomic step. A field of this type starts false.
    /// </summary>
    public struct AtomicBoolean
    {
        private int _value;

        /// <summary>Sets the new value and returns the one it replaced.</summary>
        public bool GetAndSet(bool value)
        {
            return Interlocked.Exchange(ref _value, value ? 1 : 0) == 1;
        }
    }
}
