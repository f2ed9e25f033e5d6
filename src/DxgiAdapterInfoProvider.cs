/*
 * Lists the system's graphics adapters through a hardware compatibility library. It tries the V6
 * entry points first and falls back to V1 when the V6 count call does not return S_OK. The public
 * fetch picks an adapter count and a per-index getter, then passes both to one shared loop. That
 * loop queues every index, retries each index that comes back null once more, and drops software
 * adapters, the basic render driver and repeated LUIDs. The V6-or-V1 choice is kept in a flag that
 * the flip-model query reads later, so that query follows whichever path the last fetch took.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
  /// <summary>
  /// Contains methods for fetching information about DXGIAdpaters.
  /// </summary>
  public class DxgiAdapterInfoProvider : IDxgiAdapterInfoProvider, IGpuAdapterRetriever
  {
    /// <summary>
    /// Delegate for GetDxgiAdapterInfo methods.
    /// Allows for different overloads to be passed in to
    /// <see cref="GetDxgiAdapterInfoInternalAsync(uint, GetAdapterInfoDelegate, CancellationToken)" />.
    /// </summary>
    private delegate DxgiAdapterInfo GetAdapterInfoDelegate(uint index);

    private readonly IHardwareCompatibilityLib _hardwareCompatibilityLib;
    /// <summary>
    /// Starts true, so a flip-model query made before any fetch goes to the V6 call. Each fetch
    /// then resets it from the V6 count result.
    /// </summary>
    private bool _isV6Supported = true;

    private static readonly Logger _log = Logger.ForEnclosingType();

    /// <summary>
    /// Constructs a new <see cref="DxgiAdapterInfoProvider"/>.
    /// </summary>
    /// <param name="hardwareCompatibilityLib">Library to abstract the dependency loading.</param>
    public DxgiAdapterInfoProvider(IHardwareCompatibilityLib hardwareCompatibilityLib)
    {
      _hardwareCompatibilityLib = hardwareCompatibilityLib;
    }

    /// <summary>
    /// Fetches the list of DXGIAdapter from the system.
    /// Uses the V6 methods when available and falls back to V1 otherwise.
    /// </summary>
    /// <param name="refreshCache">A flag that allows the user to re-fetch the DXGIAdapterInfo</param>
    /// <returns>List of <see cref="DxgiAdapterInfo"/> containing information about the DXGIAdapters on the device.</returns>
    public async Task<List<DxgiAdapterInfo>> GetDxgiAdapterInfoAsync(bool refreshCache = false, CancellationToken cancellationToken = default)
    {
      if (refreshCache)
      {
        // Runs before either count call, so both the V6 and the V1 path come after the clear.
        _hardwareCompatibilityLib.ClearCache();
      }
      var adapterCountResult = _hardwareCompatibilityLib.GetDxgiAdapterInfoCountV6(out uint adapterCount);
      if (adapterCountResult == (int)HResult.S_OK)
      {
        _isV6Supported = true;
        // The V6 getter is passed as a method group matching the delegate. The loop then calls it
        // once per queued index.
        return await GetDxgiAdapterInfoInternalAsync(adapterCount, _hardwareCompatibilityLib.GetDxgiAdapterInfoV6, cancellationToken);
      }

      _isV6Supported = false;
      // The X format prints the HRESULT int as hexadecimal. For example, -2147467259 prints as
      // 0x80004005.
      _log.Warn($"Failed to get adapter count from V6 lib: HRESULT 0x{adapterCountResult:X}. Falling back to V1.");

      adapterCountResult = _hardwareCompatibilityLib.GetDxgiAdapterInfoCount(out adapterCount);
      if (adapterCountResult != (int)HResult.S_OK)
      {
        _log.Warn($"Failed to get adapter count from lib: HRESULT 0x{adapterCountResult:X}");
        // When both count calls fail, the caller gets an empty list rather than an exception, and
        // the flag stays false.
        return new List<DxgiAdapterInfo>();
      }
      return await GetDxgiAdapterInfoInternalAsync(adapterCount, _hardwareCompatibilityLib.GetDxgiAdapterInfo, cancellationToken);
    }

    private static bool IsMicrosoftBasicRenderDriver(DxgiAdapterInfo adapter)
    {
      // An adapter is treated as the basic render driver only when both its vendor ID and its
      // device ID match.
      return adapter.VendorId == MicrosoftDeviceInfo.BasicRenderDriverVendorId && adapter.DeviceId == MicrosoftDeviceInfo.BasicRenderDriverDeviceId;
    }

    /// <summary>
    /// Asynchronous method to fetch the DXGIAdapterInfo using different GetDxgiAdapterInfo methods.
    /// Any empty adapters found will be retried again by the method.
    /// </summary>
    /// <param name="adapterCount">The amount of DXGI Adapters to fetch</param>
    /// <param name="getAdapterInfo">Function(DxgiAdapterInfo) to fetch the adapter from</param>
    /// <returns><see cref="List{DxgiAdapterInfo}"/></returns>
    private async Task<List<DxgiAdapterInfo>> GetDxgiAdapterInfoInternalAsync(uint adapterCount, GetAdapterInfoDelegate getAdapterInfo, CancellationToken cancellationToken)
    {
      var dxgiAdapterList = new List<DxgiAdapterInfo>();

      _log.Debug($"Starts to fetch the DxgiAdapterInfo.");
      // Yields through an empty pool task. Because of ConfigureAwait(false), if the continuation
      // does not complete synchronously, it is not marshalled back to the caller's context for the
      // blocking getter calls below.
      await Task.Run(() => { }).ConfigureAwait(false);

      _log.Debug($"{adapterCount} DXGI adapter(s) found.");

      // Queues indices 0 to adapterCount-1 in order; a count of 3 queues 0, 1, 2. A count above
      // int.MaxValue turns negative in the cast, and Enumerable.Range then throws.
      var adapterRequests = new ConcurrentQueue<int>(Enumerable.Range(0, (int)adapterCount));
      // Holds indices that have returned null at least once. An index is re-queued only on its
      // first null, so each index is tried at most twice.
      var retryIndices = new HashSet<int>();
      // Counts every getter call, retries included, and is used only in the debug log.
      int numAttempts = 0;

      while (adapterRequests.TryDequeue(out var counter))
      {
        // Checked before each getter call. Cancelling throws OperationCanceledException and
        // discards the adapters gathered so far.
        cancellationToken.ThrowIfCancellationRequested();

        _log.Debug($"Try to retrieve the DxgiAdapterInfo for index {counter}. Already called GetDxgiAdapterInfo", $"{numAttempts} time(s)");
        ++numAttempts;

        // Suppose the count is 2 and index 1 first returns null. The calls then go 0, 1, and
        // finally 1 again from the back of the queue.
        var adapter = getAdapterInfo((uint)counter);
        if (adapter is null)
        {
          _log.Debug($"Failed to retrieve the DxgiAdapterInfo for index {counter}. Will try again.");
          if (!retryIndices.Contains(counter))
          {
            adapterRequests.Enqueue(counter);
          }
          retryIndices.Add(counter);
          continue;
        }

        // Software adapters are dropped without a log entry. Only hardware adapters reach the next
        // two filters.
        if (!adapter.Software)
        {
          // Ignore Microsoft Basic Render Driver
          if (IsMicrosoftBasicRenderDriver(adapter))
          {
            _log.Warn("Ignoring Microsoft Basic Render Driver.");
            continue;
          }

          // check if duplicated
          if (dxgiAdapterList.Exists(a => a.Luid == adapter.Luid))
          {
            _log.Warn("DXGIAdapter with the same LUID replicated.");
            continue;
          }

          dxgiAdapterList.Add(adapter);
        }
      }
      return dxgiAdapterList;
    }

    /// <summary>
    /// The adapters of <see cref="Retriever.GetGpuAdapters"/>, for <see cref="Retriever.GetSystemSpecAsync"/>.
    /// </summary>
    public Task<IList<GpuAdapter>> GetAsync(CancellationToken cancellationToken = default)
    {
      return Task.Run(() => (IList<GpuAdapter>)Retriever.GetGpuAdapters(true, 15000u), cancellationToken);
    }

    /// <summary>
    /// Fetches whether the adapter with the corresponding LUID supports the flip model presentation.
    /// </summary>
    /// <param name="luid">The LUID of the DXGIAdapter</param>
    /// <returns>True if flip model is supported, false otherwise.</returns>
    public bool GetDxgiFlipModelSupported(long luid)
    {
      // Follows the path chosen by the most recent fetch. If V6 counting failed at that time, the
      // V1 query is used.
      if (!_isV6Supported)
      {
        return _hardwareCompatibilityLib.GetDxgiFlipModelSupported(luid);
      }
      return _hardwareCompatibilityLib.GetDxgiFlipModelSupportedV6(luid);
    }
  }
}
