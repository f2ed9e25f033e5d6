/*
 * Exercises the GPU adapter, CPU feature and refresh-rate code in two ways. Some tests run against
 * the real interop on the machine running them, which must offer an llvmpipe software adapter, a
 * /proc/cpuinfo file and a CPUID instruction. Others use small fakes in this file that script each
 * native answer. V1Lib feeds DxgiAdapterInfoProvider a fixed queue of adapters while every V6
 * entry point fails, and RefreshInterop scripts one refresh-rate call. The remaining tests build
 * GpuAdapter, GpuEntry and GpuDriverObserver values directly and check the names and flags derived
 * from vendor and device ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Google.Draroro.HardwareInfo.Tests
{
    public class GpuAdapterTests
    {
        /// <summary>A library whose V6 entry points fail and whose V1 adapters are given.</summary>
        private sealed class V1Lib : IHardwareCompatibilityLib
        {
            /// <summary>
            /// Records every luid passed to the V1 flip-model query, so a test can check which
            /// entry point answered and how often.
            /// </summary>
            public readonly List<long?> FlipQueriesV1 = new();
            private readonly Queue<DxgiAdapterInfo?> _adapters;

            public V1Lib(params DxgiAdapterInfo?[] adapters) => _adapters = new(adapters);

            public IHardwareCompatibilityLib.Cpuid GetCpuid(uint function, uint subfunction = 0) => default;
            public DxgiAdapterInfo GetDxgiAdapterInfo(uint index) => _adapters.Dequeue()!;
            public DxgiAdapterInfo GetDxgiAdapterInfoV6(uint index) => throw new InvalidOperationException();
            /// <summary>
            /// Reports five V1 adapters while the V6 count below returns a negative, failing
            /// result; that failure is what moves the provider onto the V1 path.
            /// </summary>
            public int GetDxgiAdapterInfoCount(out uint count) { count = 5; return 0; }
            public int GetDxgiAdapterInfoCountV6(out uint count) { count = 0; return unchecked((int)0x80004005); }
            public void ClearCache() { }
            public bool GetDxgiFlipModelSupported(long? luid) { FlipQueriesV1.Add(luid); return true; }
            public bool GetDxgiFlipModelSupportedV6(long? luid) => throw new InvalidOperationException();
            public uint GetHighestActiveRefreshRate() => 60;
        }

        /// <summary>
        /// Scripts only the refresh-rate call; every other entry point returns 1, a non-zero
        /// result.
        /// </summary>
        private sealed class RefreshInterop : IHardwareCompatibilityInterop
        {
            private readonly int _result;
            private readonly uint _rate;
            public RefreshInterop(int result, uint rate) => (_result, _rate) = (result, rate);
            public int AdapterCount(ref uint count) => 1;
            public int AdapterCountV6(ref uint count) => 1;
            public int GetAdapter(uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter) => 1;
            public int GetAdapterV6(uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter) => 1;
            public int GetCpuid(uint function, uint subfunction, ref IHardwareCompatibilityLib.Cpuid cpuid) => 1;
            /// <summary>
            /// Returns the scripted rate together with the scripted result code, so a test can pair
            /// a plausible rate with a failure or an odd rate with success.
            /// </summary>
            public int GetHighestActiveRefreshRate(ref uint refreshRate) { refreshRate = _rate; return _result; }
            public int GetDxgiFlipModelSupported(long luid) => 1;
            public int GetDxgiFlipModelSupportedV6(long luid) => 1;
        }

        /// <summary>
        /// Shared library over the real interop, used by the tests that read this machine.
        /// </summary>
        private static readonly IHardwareCompatibilityLib Lib = new HardwareCompatibilityLib(new HardwareCompatibilityInterop());

        /// <summary>
        /// Splits the flags line of /proc/cpuinfo into a set of flag names, the kernel's view of
        /// the CPU that the library's CPUID answers are checked against.
        /// </summary>
        private static HashSet<string> CpuFlags() => File.ReadLines("/proc/cpuinfo")
            .First(l => l.StartsWith("flags")).Split(':')[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).ToHashSet();

        [Fact]
        public void HardwareCompatibilityLibListsThisMachinesAdapters()
        {
            // Clears cached adapter data first so the count and the adapter come from a fresh
            // native query.
            Lib.ClearCache();
            Assert.Equal(0, Lib.GetDxgiAdapterInfoCountV6(out var count));
            Assert.True(count >= 1);
            var adapter = Lib.GetDxgiAdapterInfoV6(0);
            Assert.StartsWith("llvmpipe", adapter.Name);
            Assert.True(adapter.Software);
            Assert.True(Lib.GetDxgiFlipModelSupportedV6(adapter.Luid));
        }

        [Fact]
        public async Task DxgiAdapterInfoProviderDropsSoftwareAdaptersOfThisMachine()
        {
            // Every adapter this machine reports is dropped, because the llvmpipe one is a
            // software adapter.
            Assert.Empty(await new DxgiAdapterInfoProvider(Lib).GetDxgiAdapterInfoAsync(true));
        }

        [Fact]
        public async Task DxgiProviderFallsBackToV1RetriesAndFilters()
        {
            // The V1 count is five but six entries are queued, so the last one is reached only
            // through one extra call: the null first answer is retried. The software adapter, the
            // one with vendor 0x1414 and device 0x008c, and the second adapter with luid 4 are all
            // dropped, leaving the luid 4 and luid 1 adapters in that order.
            var lib = new V1Lib(
                null,
                new DxgiAdapterInfo { Name = "Software", Luid = 2, Software = true },
                new DxgiAdapterInfo { Name = "Basic Render", Luid = 3, VendorId = 0x1414, DeviceId = 0x008c },
                new DxgiAdapterInfo { Name = "Radeon", Luid = 4, VendorId = 0x1002 },
                new DxgiAdapterInfo { Name = "Radeon again", Luid = 4, VendorId = 0x1002 },
                new DxgiAdapterInfo { Name = "Retried", Luid = 1, VendorId = 0x8086 });
            var provider = new DxgiAdapterInfoProvider(lib);

            var adapters = await provider.GetDxgiAdapterInfoAsync();

            Assert.Equal(new[] { "Radeon", "Retried" }, adapters.Select(a => a.Name));
            // The flip-model query for luid 4 goes through the V1 entry point exactly once, since
            // the V6 one throws.
            Assert.True(provider.GetDxgiFlipModelSupported(4));
            Assert.Equal(new long?[] { 4 }, lib.FlipQueriesV1);
        }

        [Fact]
        public void CpuidReadsTheProcessorAndDecidesFeatureSupport()
        {
            var leaf0 = Lib.GetCpuid(0);
            // CPUID leaf 0 returns the vendor string as twelve ASCII bytes held in EBX, EDX and
            // ECX in that order; each 32-bit register becomes its four little-endian bytes.
            var vendor = string.Concat(new[] { leaf0.Ebx, leaf0.Edx, leaf0.Ecx }
                .Select(r => System.Text.Encoding.ASCII.GetString(BitConverter.GetBytes(r))));
            Assert.Contains($"vendor_id\t: {vendor}", File.ReadAllLines("/proc/cpuinfo"));

            var flags = CpuFlags();
            // Minimal support is expected exactly when all six flags are present; "pni" is the
            // cpuinfo name for SSE3.
            Assert.Equal(new[] { "sse2", "pni", "ssse3", "sse4_1", "sse4_2", "popcnt" }.All(flags.Contains),
                Retriever.IsMinimalCpuFeaturesSupported(Lib));
            Assert.Equal(flags.Contains("aes"), Retriever.IsVmSnapshottingSupported(Lib));
        }

        /// <summary>
        /// The first row sets ECX bits 0, 9, 12, 19, 20 and 23 and EDX bit 26, and it passes. The
        /// second row clears ECX bit 20 (0x00100000) and the third clears all of EDX, so one
        /// missing bit is enough to fail.
        /// </summary>
        [Theory]
        [InlineData(0x00981201u, 0x04000000u, true)]
        [InlineData(0x00881201u, 0x04000000u, false)] // no SSE4.1
        [InlineData(0x00981201u, 0x00000000u, false)] // no SSE2
        public void MinimalCpuFeaturesNeedEveryBit(uint ecx, uint edx, bool supported)
        {
            // This overload takes the ECX and EDX values directly instead of reading them from the
            // processor.
            Assert.Equal(supported, Retriever.IsMinimalCpuFeaturesSupported(new V1Lib(), ecx, edx));
        }

        [Fact]
        public void SnapshottingNeedsAesNi()
        {
            // ECX bit 25 alone is enough and every bit except 25 is not, so the answer rests on
            // that bit alone.
            Assert.True(Retriever.IsVmSnapshottingSupported(new V1Lib(), 1u << 25));
            Assert.False(Retriever.IsVmSnapshottingSupported(new V1Lib(), ~(1u << 25)));
        }

        /// <summary>
        /// A rate of 144 with result 0 is kept. A rate of 25 with result 0 falls outside the
        /// accepted range, and 144 with a non-zero result counts as a failure; both give 60.
        /// </summary>
        [Theory]
        [InlineData(0, 144u, 144u)]
        [InlineData(0, 25u, 60u)]
        [InlineData(1, 144u, 60u)]
        public void RefreshRateOutsideTheSaneRangeOrFailedIsSixty(int result, uint rate, uint expected)
        {
            IHardwareCompatibilityLib lib = new HardwareCompatibilityLib(new RefreshInterop(result, rate));
            Assert.Equal(expected, lib.GetHighestActiveRefreshRate());
        }

        [Fact]
        public void GpuDriverObserverNotifiesOnlyChangedFetches()
        {
            var observer = new GpuDriverObserver();
            var seen = new List<IList<GpuDriverData>>();
            // Each published list is recorded so the test can count how many fetches reached
            // subscribers.
            using var subscription = observer.GpuDriversData.Subscribe(d => { seen.Add(d); return Task.CompletedTask; });
            var intel = new GpuAdapter { VendorId = 0x8086, DeviceId = 0x3EA0, DriverVersion = "31.0.101.4552" };

            // The second, identical update publishes nothing; only the first fetch and the one
            // with a changed driver version get through.
            observer.UpdateGpuDriversData(new[] { intel });
            observer.UpdateGpuDriversData(new[] { intel });
            observer.UpdateGpuDriversData(new[] { intel with { DriverVersion = "31.0.101.5000" } });

            Assert.Equal(new[] { "31.0.101.4552", "31.0.101.5000" }, seen.Select(d => d.Single().DriverVersion));
            // An adapter given no cab file ends up with an empty CabFilePath, not null.
            Assert.Equal("", observer.GpuDriversData.GetCurrentState().Single().CabFilePath);
        }

        /// <summary>
        /// Rows with vendor 0x1002 are split by device id into RDNA, pre-RDNA, legacy and unknown;
        /// the other vendors keep a plain name.
        /// </summary>
        [Theory]
        [InlineData(0x10DEu, 0x2484u, "Nvidia", "Nvidia")]
        [InlineData(0x8086u, 0x3EA0u, "Intel", "Intel")]
        [InlineData(0x1002u, 0x73BFu, "AMD", "AMD_RDNA")]
        [InlineData(0x1002u, 0x67DFu, "AMD", "AMD_preRDNA")]
        [InlineData(0x1002u, 0x9400u, "AMD", "AMD_legacy")]
        [InlineData(0x1002u, 0x0001u, "AMD", "AMD_unknown")]
        [InlineData(0x5143u, 0x0001u, "Qualcomm", "Qualcomm")]
        public void ManufacturerStrings(uint vendorId, uint deviceId, string manufacturer, string withArchitecture)
        {
            // Every row sets the same Vendor string, yet the expected names follow VendorId, so
            // the id decides the name.
            var gpu = new GpuAdapter { VendorId = vendorId, DeviceId = deviceId, Vendor = "Qualcomm" };
            Assert.Equal(manufacturer, gpu.GetGpuManufacturerString());
            Assert.Equal(withArchitecture, gpu.GetGpuManufacturerStringWithArchitecture());
        }

        [Fact]
        public void AmdArchitectureOfAnAdapterAlsoFollowsTheRdnaExtension()
        {
            // Device 0x0001 is in none of the id lists, so only the shader-atomic-float-2
            // extension flag can make this adapter RDNA.
            var rdnaByExtension = new GpuAdapter
            {
                VendorId = 0x1002, DeviceId = 0x0001,
                DeviceProperties = new VulkanDeviceProperties { VkExtShaderAtomicFloat2Supported = true },
            };
            Assert.Equal("AMD_RDNA", rdnaByExtension.GetGpuManufacturerStringWithArchitecture());
            // With default device properties the same adapter counts as pre-RDNA.
            Assert.True((rdnaByExtension with { DeviceProperties = new VulkanDeviceProperties() }).IsAmdPreRdnaDevice);
        }

        /// <summary>
        /// GpuEntry uses only the id lists and the vendor; the same device id under vendor 0x8086
        /// matches none of them.
        /// </summary>
        [Theory]
        [InlineData(0x1002u, 0x73BFu, true, false, false)]
        [InlineData(0x1002u, 0x67DFu, false, true, false)]
        [InlineData(0x1002u, 0x9400u, false, false, true)]
        [InlineData(0x8086u, 0x73BFu, false, false, false)]
        public void GpuEntryArchitectureComesFromTheIdLists(uint vendorId, uint deviceId, bool rdna, bool preRdna, bool legacy)
        {
            var entry = new GpuEntry { VendorId = vendorId, DeviceId = deviceId };
            Assert.Equal((rdna, preRdna, legacy), (entry.IsAmdRdnaDevice(), entry.IsAmdPreRdnaDevice(), entry.IsAmdLegacyDevice()));
        }
    }
}
