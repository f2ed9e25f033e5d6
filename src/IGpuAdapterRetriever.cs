using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Interface to allow retrieval of a list of <c>GpuAdapter</c>s.
  /// </summary>
  public interface IGpuAdapterRetriever {
    /// <summary>
    /// Asynchronously enumerates the current video subsystems.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token that cancels the asynchronous operation.</param>
    /// <returns> A collection of <c>GpuAdapter</c>s.</returns>
    Task<IList<GpuAdapter>> GetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets whether flip model is supported.
    /// </summary>
    /// <param name="luid">luid of adapter to query.</param>
    /// <returns>True if flip model is supported.</returns>
    bool GetDxgiFlipModelSupported(long luid);
  }
}
