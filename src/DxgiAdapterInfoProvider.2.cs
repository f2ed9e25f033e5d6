/*
 * Enumerates the machine's DXGI adapters through the hardware compatibility library, preferring
 * its V6 entry points and falling back to the older ones when the V6 count call fails. The chosen
 * path is stored in _isV6Supported, which GetDxgiFlipModelSupported later reads, so flip-model
 * queries use the same API version as the latest enumeration. Each index is fetched with at most
 * one retry. Software adapters, the basic render driver and repeated LUIDs are filtered out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public class DxgiAdapterInfoProvider : IDxgiAdapterInfoProvider
    {
        private readonly IHardwareCompatibilityLib _hardwareCompatibilityLib;
        /// <summary>
        /// Lets the V6 and V1 per-index fetch methods share one enumeration loop.
        /// </summary>
        private delegate DxgiAdapterInfo GetAdapterInfoDelegate(uint index);
        /// <summary>
        /// Starts true, so a flip-model query made before any enumeration goes to the V6 call.
        /// </summary>
        private bool _isV6Supported = true;

        public DxgiAdapterInfoProvider(IHardwareCompatibilityLib hardwareCompatibilityLib)
        {
            _hardwareCompatibilityLib = hardwareCompatibilityLib;
        }

        public async Task<List<DxgiAdapterInfo>> GetDxgiAdapterInfoAsync(bool refreshCache = false, System.Threading.CancellationToken cancellationToken = default)
        {
            if (refreshCache)
            {
                // Clearing first makes the count and per-index calls below fetch fresh data from
                // the library.
                _hardwareCompatibilityLib.ClearCache();
            }

            int hr = _hardwareCompatibilityLib.GetDxgiAdapterInfoCountV6(out var adapterCount);
            // An HRESULT of 0 means success; any other value, including positive ones, switches to
            // the V1 path.
            if (hr == 0)
            {
                _isV6Supported = true;
                return await GetDxgiAdapterInfoInternalAsync(
                    adapterCount,
                    _hardwareCompatibilityLib.GetDxgiAdapterInfoV6,
                    cancellationToken);
            }
            else
            {
                _isV6Supported = false;
                _log.Warn($"Failed to get adapter count from V6 lib: HRESULT 0x{hr:X}. Falling back to V1.");

                hr = _hardwareCompatibilityLib.GetDxgiAdapterInfoCount(out adapterCount);
                if (hr != 0)
                {
                    _log.Warn($"Failed to get adapter count from lib: HRESULT 0x{hr:X}");
                    // When both count calls fail, the caller gets an empty list rather than an
                    // exception.
                    return new List<DxgiAdapterInfo>();
                }

                return await GetDxgiAdapterInfoInternalAsync(
                    adapterCount,
                    _hardwareCompatibilityLib.GetDxgiAdapterInfo,
                    cancellationToken);
            }
        }

        private static bool IsMicrosoftBasicRenderDriver(DxgiAdapterInfo adapter)
        {
            // From https://devblogs.microsoft.com/directx/directx12-agility-sdk-1-606-4/#d3d12-driver-presence-checker
            // Vendor ID 0x1414: Microsoft Corporation.
            // Device ID 0x008c: Microsoft Basic Render Driver.
            return adapter.VendorId == 0x1414 && adapter.DeviceId == 0x008c;
        }

        private async Task<List<DxgiAdapterInfo>> GetDxgiAdapterInfoInternalAsync(
            uint adapterCount,
            GetAdapterInfoDelegate getAdapterInfo,
            System.Threading.CancellationToken cancellationToken)
        {
            List<DxgiAdapterInfo> adapters = new List<DxgiAdapterInfo>();

            _log.Debug("Starts to fetch the DxgiAdapterInfo.");
            // Awaiting an empty thread-pool task with ConfigureAwait(false) lets the blocking
            // fetch loop below continue off the caller's synchronization context.
            await Task.Run(() => { }).ConfigureAwait(false);
            _log.Debug($"{adapterCount} DXGI adapter(s) found.");

            // A queue lets failed indexes be retried after the rest; with three adapters and index
            // 1 failing once, the calls go 0, 1, 2, 1.
            var adapterQueue = new ConcurrentQueue<int>(Enumerable.Range(0, (int)adapterCount));
            var retryCounts = new Dictionary<int, int>();
            int totalInvocations = 0;

            while (adapterQueue.TryDequeue(out var index))
            {
                // Checked before each library call, so cancellation can land between adapters and
                // throws away any partial results.
                cancellationToken.ThrowIfCancellationRequested();

                _log.Debug(
                    $"Try to retrieve the DxgiAdapterInfo for index {index}. Already called GetDxgiAdapterInfo",
                    $"{totalInvocations} time(s)");
                totalInvocations++;

                var adapter = getAdapterInfo(index: (uint)index);
                if (adapter == null)
                {
                    _log.Debug($"Failed to retrieve the DxgiAdapterInfo for index {index}. Will try again.");

                    retryCounts.TryGetValue(index, out var retryCount);
                    retryCounts[index] = retryCount + 1;

                    // Only a first failure, read here as a count of 0, re-queues the index; a
                    // second failure leaves that adapter out of the result.
                    if (retryCount == 0)  // not retried yet
                    {
                        adapterQueue.Enqueue(index);
                    }
                    continue;
                }

                if (adapter.Software)
                {
                    continue;
                }

                if (IsMicrosoftBasicRenderDriver(adapter))
                {
                    _log.Warn("Ignoring Microsoft Basic Render Driver.");
                    continue;
                }

                // The first adapter seen with a given LUID is kept and later copies are skipped.
                if (adapters.Exists(a => a.Luid == adapter.Luid))
                {
                    _log.Warn("DXGIAdapter with the same LUID replicated.");
                    continue;
                }

                adapters.Add(adapter);
            }

            return adapters;
        }

        public bool GetDxgiFlipModelSupported(long luid)
        {
            if (!_isV6Supported)
            {
                return _hardwareCompatibilityLib.GetDxgiFlipModelSupported(luid);
            }
            else
            {
                return _hardwareCompatibilityLib.GetDxgiFlipModelSupportedV6(luid);
            }
        }

        private static readonly Logger _log = Logger.ForEnclosingType();
    }
}
