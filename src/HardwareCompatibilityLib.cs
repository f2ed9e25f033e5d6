/*
 * Turns raw results from the native hardware interop into managed values, with logging and
 * fallbacks. Adapter lookups by index go through two static caches, one for the plain path and one
 * for the V6 path, each guarded by a lock on itself. A cached null records an index whose lookup
 * failed, so it is not retried until ClearCache empties both caches. Raw adapters are mapped into
 * DxgiAdapterInfo, which copies the native name and driver strings and frees their memory. Refresh
 * rate and flip-model queries fall back to fixed answers when the native call fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Google.Draroro.Utils;
using Google.Draroro.Utils.Timing;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public partial class HardwareCompatibilityLib : IHardwareCompatibilityLib
    {
        /// <summary>
        /// Logs under the fixed "HardwareInfo" tag rather than the class name.
        /// </summary>
        private static readonly Logger _log = Logger.ForTag("HardwareInfo");
        /// <summary>
        /// Cache the adapter info so that we do not have to read adapter info repeatedly.
        /// </summary>
        private static readonly Dictionary<uint, DxgiAdapterInfo> _rawAdapterCache =
            new Dictionary<uint, DxgiAdapterInfo>();

        /// <summary>
        /// Both caches are static, so every instance of this class shares them and one instance's
        /// failure or ClearCache affects all others.
        /// </summary>
        private static readonly Dictionary<uint, DxgiAdapterInfo> _rawAdapterCacheV6 =
            new Dictionary<uint, DxgiAdapterInfo>();

        /// <summary>
        /// Keys are PCI vendor ids; several ids map to the same name, and any id not
        /// listed becomes "Unknown" through GetVendorName.
        /// </summary>
        private static readonly Dictionary<uint, string> _vendorIdToName = new Dictionary<uint, string>
        {
            [AMD.VendorId] = "AMD",
            [4112] = "Imagination Technologies",
            [4130] = "AMD",
            [NVidia.VendorId] = "Nvidia",
            [5045] = "ARM",
            [MicrosoftDeviceInfo.BasicRenderDriverVendorId] = "Microsoft",
            [5692] = "Intel",
            [20803] = "Qualcomm",
            [Intel.VendorId] = "Intel",
            [32903] = "Intel"
        };

        private const int DefaultRefreshRateHz = 60; //Safe to assume a default
        private const int RefreshRateMin = 30; //Devices with refresh rate under 30 hz are not supported.
        /// <summary>
        /// GetHighestActiveRefreshRate accepts readings from 30 to 1000 inclusive and replaces
        /// anything else, or a failed call, with 60.
        /// </summary>
        private const int RefreshRateMax = 1000; //Make sure we are not reading out crazy values

        private readonly IHardwareCompatibilityInterop _hardwareCompatibilityInterop;

        /// <summary>
        /// The interop is the only dependency; all native calls go through it.
        /// </summary>
        public HardwareCompatibilityLib(IHardwareCompatibilityInterop hardwareCompatibilityInterop)
        {
            _hardwareCompatibilityInterop = Require.NotNull(hardwareCompatibilityInterop);
        }

        /// <summary>
        /// count is zeroed before the call to meet the out rule and give the native side a known
        /// start; a nonzero status is logged in hex and returned unchanged to the caller.
        /// </summary>
        private int GetDxgiAdapterInfoCount(out uint count)
        {
            count = 0;
            var result = _hardwareCompatibilityInterop.AdapterCount(ref count);
            if (result != 0)
            {
                _log.Warn($"Failed to get gpu adapter count: 0x{result:X}");
            }

            return result;
        }

        private int GetDxgiAdapterInfoCountV6(out uint count)
        {
            count = 0;
            var result = _hardwareCompatibilityInterop.AdapterCountV6(ref count);
            if (result != 0)
            {
                _log.Warn($"Failed to get gpu adapter v6 count: 0x{result:X}");
            }

            return result;
        }

        /// <summary>
        /// The lock spans both the lookup and the native call, so concurrent callers are serialized
        /// and each index is read from native code at most once until the cache is cleared; a cache
        /// hit may return null.
        /// </summary>
        private DxgiAdapterInfo GetDxgiAdapterInfo(uint index)
        {
            using (Lock.On(_rawAdapterCache))
            {
                if (_rawAdapterCache.TryGetValue(index, out var adapter))
                {
                    return adapter;
                }

                try
                {
                    var rawAdapter = default(IHardwareCompatibilityInterop.RawAdapter);
                    var result = _hardwareCompatibilityInterop.GetAdapter(index, ref rawAdapter);
                    if (result != 0)
                    {
                        _log.Warn($"Failed to get gpu adapter: 0x{result:X}");
                        // A failing status is cached as null, so later calls for this index return
                        // null without calling native code again.
                        _rawAdapterCache[index] = null;

                        return null;
                    }

                    // MapRawAdapter frees the native strings, so caching its result is also what
                    // keeps the same pointers from being read and freed twice.
                    adapter = MapRawAdapter(rawAdapter);
                    _rawAdapterCache[index] = adapter;

                    return adapter;
                }
                catch (Exception e)
                {
                    // Any exception is logged and turned into null; only an
                    // AccessViolationException leaves the index uncached, so the next call retries
                    // the native read.
                    _log.Warn($"Failed to get gpu adapter: {e}");
                    //NOTE: if an AccessViolationException, do not cache!
                    if (!(e is AccessViolationException))
                    {
                        //Cache a null value indicating no adapter at that index
                        _rawAdapterCache[index] = null;
                    }

                    return null;
                }
            }
        }


        /// <summary>
        /// Same logic as GetDxgiAdapterInfo, but with the V6 native call and its own cache and
        /// lock, so the two paths never share entries.
        /// </summary>
        private DxgiAdapterInfo GetDxgiAdapterInfoV6(uint index)
        {
            using (Lock.On(_rawAdapterCacheV6))
            {
                if (_rawAdapterCacheV6.TryGetValue(index, out var adapter))
                {
                    return adapter;
                }

                try
                {
                    var rawAdapter = default(IHardwareCompatibilityInterop.RawAdapter);
                    var result = _hardwareCompatibilityInterop.GetAdapterV6(index, ref rawAdapter);
                    if (result != 0)
                    {
                        _log.Warn($"Failed to get gpu adapter v6: 0x{result:X}");
                        _rawAdapterCacheV6[index] = null;

                        return null;
                    }

                    adapter = MapRawAdapter(rawAdapter);
                    _rawAdapterCacheV6[index] = adapter;

                    return adapter;
                }
                catch (Exception e)
                {
                    _log.Warn($"Failed to get gpu adapter v6: {e}");
                    //NOTE: if an AccessViolationException, do not cache!
                    if (!(e is AccessViolationException))
                    {
                        //Cache a null value indicating no adapter at that index
                        _rawAdapterCacheV6[index] = null;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// The native status is not checked; the caller gets the struct as the native call left it,
        /// starting from its default all-zero fields.
        /// </summary>
        IHardwareCompatibilityLib.Cpuid IHardwareCompatibilityLib.GetCpuid(uint function, uint subfunction)
        {
            var cpuid = new IHardwareCompatibilityLib.Cpuid();
            _hardwareCompatibilityInterop.GetCpuid(function, subfunction, ref cpuid);
            return cpuid;
        }

        private static string GetVendorName(uint vendorId)
        {
            if (!_vendorIdToName.TryGetValue(vendorId, out string name))
            {
                return "Unknown";
            }

            return name;
        }

        /// <summary>
        /// PtrToStringAnsi returns null for a zero pointer and FreeCoTaskMem ignores one, so a
        /// missing string becomes null here and "Unknown" in MapRawAdapter; the native side must
        /// have allocated the memory with the COM task allocator.
        /// </summary>
        private static string ConvertToStringAndFree(IntPtr ptr)
        {
            var result = Marshal.PtrToStringAnsi(ptr);
            Marshal.FreeCoTaskMem(ptr);
            return result;
        }

        /// <summary>
        /// Name and DriverVersion default to "Unknown", which later fails both version parsers in
        /// the driver strategies and yields not blocklisted and the Unknown currentness status.
        /// </summary>
        private static DxgiAdapterInfo MapRawAdapter(IHardwareCompatibilityInterop.RawAdapter rawAdapter)
        {
            return new DxgiAdapterInfo
            {
                Name = ConvertToStringAndFree(rawAdapter.Name) ?? "Unknown",
                Luid = rawAdapter.Luid,
                DeviceId = rawAdapter.DeviceId,
                VendorId = rawAdapter.VendorId,
                Vendor = GetVendorName(rawAdapter.VendorId),
                SubSysId = rawAdapter.SubSysId,
                Revision = rawAdapter.Revision,
                DedicatedSystemMemory = rawAdapter.DedicatedSystemMemory,
                DedicatedVideoMemory = rawAdapter.DedicatedVideoMemory,
                Software = rawAdapter.Software,
                Uma = rawAdapter.Uma,
                DriverVersion = ConvertToStringAndFree(rawAdapter.DriverVersion) ?? "Unknown",
                OutputCount = rawAdapter.OutputCount
            };
        }

        /// <summary>
        /// The interface members are explicit and only forward to the private methods, so callers
        /// must hold the object as IHardwareCompatibilityLib.
        /// </summary>
        DxgiAdapterInfo IHardwareCompatibilityLib.GetDxgiAdapterInfo(uint index)
        {
            return GetDxgiAdapterInfo(index);
        }

        DxgiAdapterInfo IHardwareCompatibilityLib.GetDxgiAdapterInfoV6(uint index)
        {
            return GetDxgiAdapterInfoV6(index);
        }

        int IHardwareCompatibilityLib.GetDxgiAdapterInfoCount(out uint count)
        {
            return GetDxgiAdapterInfoCount(out count);
        }

        int IHardwareCompatibilityLib.GetDxgiAdapterInfoCountV6(out uint count)
        {
            return GetDxgiAdapterInfoCountV6(out count);
        }

        /// <summary>
        /// Each cache is cleared under its own lock, one after the other, so the next lookup of any
        /// index, including ones cached as null, calls native code again.
        /// </summary>
        void IHardwareCompatibilityLib.ClearCache()
        {
            using (Lock.On(_rawAdapterCache))
            {
                _rawAdapterCache.Clear();
            }

            using (Lock.On(_rawAdapterCacheV6))
            {
                _rawAdapterCacheV6.Clear();
            }
        }

        bool IHardwareCompatibilityLib.GetDxgiFlipModelSupported(long? luid)
        {
            return GetDxgiFlipModelSupportedInternal(luid,
                                                     _hardwareCompatibilityInterop.GetDxgiFlipModelSupported,
                                                     "get_dxgi_flip_model_supported");
        }

        bool IHardwareCompatibilityLib.GetDxgiFlipModelSupportedV6(long? luid)
        {
            return GetDxgiFlipModelSupportedInternal(luid,
                                                     _hardwareCompatibilityInterop.GetDxgiFlipModelSupportedV6,
                                                     "get_dxgi_flip_model_supported_v6");
        }

        /// <summary>
        /// A null LUID counts as supported without a native call; otherwise only status 0 means
        /// supported, and any other code is logged with the function name and gives false.
        /// </summary>
        private bool GetDxgiFlipModelSupportedInternal(long? luid, Func<long, int> getFlipSupportedFunc, string funcName)
        {
            if (luid == null)
            {
                return true;
            }

            var result = getFlipSupportedFunc((long)luid);
            if (result != 0)
            {
                _log.Warn($"{funcName} luid = {luid} failed with code {result}.");
            }

            return result == 0;
        }

        /// <summary>
        /// The native reading is checked against the range, e.g. 144 is returned as is, while 24,
        /// 1200 or a failed call all give 60.
        /// </summary>
        uint IHardwareCompatibilityLib.GetHighestActiveRefreshRate()
        {
            uint refreshRate = 0;
            var result = _hardwareCompatibilityInterop.GetHighestActiveRefreshRate(ref refreshRate);
            if (result != 0)
            {
                _log.Warn($"get_highest_active_refresh_rate failed with code {result}. Returning default.");
                return DefaultRefreshRateHz;
            }

            if (RefreshRateMin > refreshRate || refreshRate > RefreshRateMax)
            {
                _log.Warn($"get_highest_active_refresh_rate returned dubious value {refreshRate}");
                return DefaultRefreshRateHz;
            }

            return refreshRate;
        }
    }
}
