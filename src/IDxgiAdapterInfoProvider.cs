using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Client-facing interface describing adapter information query.
  /// </summary>
  public interface IDxgiAdapterInfoProvider {
    /// <summary>
    /// Gets the information from DXGI about the adapters.
    /// </summary>
    /// <param name="refreshCache">If true, force a re-query from DXGI.</param>
    /// <param name="cancellationToken">Cancellation token to cancel operation.</param>
    /// <returns>The <see cref="DxgiAdapterInfo"/> contains the requested info.</returns>
    Task<List<DxgiAdapterInfo>> GetDxgiAdapterInfoAsync(
      bool refreshCache = false,
      CancellationToken cancellationToken = default);

    // Gets whether flip model is supported.
    bool GetDxgiFlipModelSupported(long luid);
  }
}
