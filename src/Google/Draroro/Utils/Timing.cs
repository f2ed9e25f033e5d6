using System;

namespace Google.Draroro.Utils.Timing
{
    /// <summary>Where the current time comes from.</summary>
    public interface IClock
    {
        DateTimeOffset Now { get; }
    }

    /// <summary>The system's wall clock.</summary>
    public sealed class SystemClock : IClock
    {
        public DateTimeOffset Now => DateTimeOffset.Now;
    }
}
