using System;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// Source of delays, so that timeouts can be driven by something other than the wall clock.
    /// </summary>
    public interface IDelayerLite
    {
        Task Delay(TimeSpan delay, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Delays on the system timer.
    /// </summary>
    public sealed class DelayerLite : IDelayerLite
    {
        public Task Delay(TimeSpan delay, CancellationToken cancellationToken)
        {
            return Task.Delay(delay, cancellationToken);
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task until the delayer's timeout passes. Returns true when the task ended
        /// first, false on timeout; cancellation throws.
        /// </summary>
        public static async Task<bool> WaitAsync(this Task task, TimeSpan timeout,
            CancellationToken cancellationToken, IDelayerLite delayer)
        {
            using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var delay = delayer.Delay(timeout, timeoutCancellation.Token);
            var first = await Task.WhenAny(task, delay).ConfigureAwait(false);
            timeoutCancellation.Cancel();
            cancellationToken.ThrowIfCancellationRequested();
            return first == task;
        }
    }
}
