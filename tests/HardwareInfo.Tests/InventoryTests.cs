/*
 * Checks the inventory readers end to end against the sample registry, WMI and adapter files that
 * HostTest installs before each test, so most expected values here are contents of those files.
 * HardwareInfoProvider, Retriever and the smaller utility classes are each called directly and
 * their results compared with the sample. A few tests swap in a registry or WMI file they write
 * themselves, to show how a reader reacts when a value is missing or different. The BIOS type, RAM
 * size and hypervisor tests instead compare with what the Linux machine running them reports.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils.Timing;
using Xunit;

namespace Google.Draroro.HardwareInfo.Tests
{
    public class InventoryTests : HostTest
    {
        /// <summary>
        /// Fixed retriever returning a single adapter, so the system spec sees exactly one card.
        /// </summary>
        private sealed class Adapters : IGpuAdapterRetriever
        {
            public Task<IList<GpuAdapter>> GetAsync(CancellationToken cancellationToken = default) =>
                Task.FromResult<IList<GpuAdapter>>(new[] { new GpuAdapter { Name = "Radeon", VendorId = 0x1002 } });

            public bool GetDxgiFlipModelSupported(long luid) => false;
        }

        [Fact]
        public async Task AggregatedHardwareInfoReadsWmiRegistryAndMachine()
        {
            // CollectionType.All gathers every section in one call; each assertion below picks a
            // value from a different section.
            var info = await new HardwareInfoProvider(new SystemClock())
                .GetAggregatedHardwareInfoAsync(IHardwareInfoProvider.CollectionType.All, false, CancellationToken.None);

            Assert.Equal("American Megatrends Inc.", info.BiosEntry.Manufacturer);
            Assert.Equal(new[] { "ALASKA - 1072009", "3802" }, info.BiosEntry.Versions);
            Assert.Equal((6u, 142u), (info.CpuEntries[0].ProcessorFamily, info.CpuEntries[0].ProcessorModel));
            Assert.Equal(CpuManufacturer.Intel, info.CpuEntries[0].CpuManufacturer);
            var disk = Assert.Single(info.DiskEntries);
            Assert.Equal((MediaType.Ssd, BusType.Nvme, "C"), (disk.Media, disk.Bus, disk.DriveLetters.Single()));
            Assert.Equal(0x3EA0u, info.GpuEntries[0].DeviceId);
            Assert.Equal(2, info.MemoryEntries.Count);
            Assert.Equal("PRIME B450M-A", info.MotherboardEntry.Product);
            Assert.Equal(19045, info.OperatingSystem.Build);
            Assert.True(info.HwGpuSchedulerEnabled);
            Assert.True(info.PageFileState.IsAutomaticManagedPageFile);
            // RAM size comes from the machine rather than the sample, so only its sign is checked.
            Assert.True(info.RamSizeMb > 0);
            Assert.Contains(info.VulkanDevices, d => d.Name == "llvmpipe (software rasterizer)");
        }

        [Fact]
        public async Task AudioDevicesCarryTheirSignedDrivers()
        {
            var entries = await new HardwareInfoProvider(new SystemClock())
                .GetAudioDeviceEntriesAsync(false, CancellationToken.None);

            Assert.Equal(new[] { ("Realtek Audio", "RTKVHD64.sys", "6.0.8940.1", "Realtek Semiconductor Corp."),
                    ("NVIDIA High Definition Audio", "nvhda64v.sys", "1.3.40.14", "NVIDIA Corporation") },
                entries.Select(e => (e.DeviceName, e.DriverName, e.DriverVersion, e.DriverProviderName)));
        }

        [Fact]
        public async Task FreeVirtualMemoryIsConvertedFromKilobytes()
        {
            // The sample reports 9437184 KB free, which divided by 1024 gives 9216 MB.
            Assert.Equal(9437184ul / 1024, await new HardwareInfoProvider(new SystemClock())
                .GetFreeVirtualMemoryMbAsync(false, CancellationToken.None));
        }

        [Fact]
        public async Task AdaptersFileFeedsDxgiFlipModelAndGpuAdapters()
        {
            // Built over the real interop, which here reads its adapters from the file that
            // HostTest names in HARDWAREINFO_DXGI_ADAPTERS.
            var dxgi = new DxgiAdapterInfoProvider(new HardwareCompatibilityLib(new HardwareCompatibilityInterop()));

            var adapters = await dxgi.GetDxgiAdapterInfoAsync(true);

            // The file's header line is not an adapter and is skipped.
            Assert.Equal(new[] { ("NVIDIA GeForce RTX 3060", 12884901888ul, 0x397E1462u, 0xA1u, true),
                    ("Intel(R) UHD Graphics 620", 0ul, 0x8641462u, 2u, false) },
                adapters.Select(a => (a.Name, a.DedicatedVideoMemory, a.SubSysId, a.Revision, dxgi.GetDxgiFlipModelSupported(a.Luid))));
            // GetAsync turns the same adapters into GpuAdapter values and rates each driver; the
            // second adapter's driver is rated older than the OS.
            Assert.Equal(new[] { ("NVIDIA GeForce RTX 3060", GpuAdapter.DriverCurrentnessStatus.Current),
                    ("Intel(R) UHD Graphics 620", GpuAdapter.DriverCurrentnessStatus.OlderThanOs) },
                (await dxgi.GetAsync()).Select(g => (g.Name, g.DriverCurrentness)));
        }

        [Fact]
        public async Task SystemSpecJoinsTheDrivesOsAndAdapters()
        {
            // Both drive arguments name drive C.
            var spec = await Retriever.GetSystemSpecAsync(new Adapters(), "C", "C");

            Assert.Equal("Windows 10 Pro 64-bit (10.0,Build 19045) (19041.vb_release.191206-1406)", spec.OsVersion);
            Assert.Equal("ASUSTeK COMPUTER INC.", spec.MotherboardManufacturer);
            Assert.Equal(DriveType.Ssd, spec.SlowestDriveType);
            Assert.Equal(204800, spec.UserAppDataFolderDriveFreeSpaceMb);
            Assert.Equal(8, spec.NumLogicalCores);
            Assert.Single(spec.CardSpecs);
        }

        [Fact]
        public void IncompatibleSoftwareNeedsTheRunningServiceAndItsVersion()
        {
            Assert.Equal("22.1.6973", Retriever.GetIncompatibleSoftware().AvastVersion);

            // Replaces WMI with a file holding only the running process, leaving the registry as
            // it was; the version then comes back null, so the process alone is not enough.
            UseHost(Path.Combine(Sample, "registry.reg"), Write("wmi.json", "{ \"Win32_Process\": [ { \"Name\": \"AvastSvc.exe\", \"SessionId\": 1 } ] }"));
            Assert.Null(Retriever.GetIncompatibleSoftware().AvastVersion);
        }

        [Fact]
        public void OperatingSystemComesFromTheRegistry()
        {
            var os = Retriever.GetOperatingSystem();

            Assert.Equal((10, 0, 19045, "Windows 10 Pro"), (os.MajorVersion, os.MinorVersion, os.Build, os.ProductName));
            // Both readers must report the same BuildLab.
            Assert.Equal(os.BuildLab, OperatingSystemUtil.GetOperatingSystem().BuildLab);
        }

        [Fact]
        public void PageFileStatePairsUsageWithSettingsIgnoringCase()
        {
            // The sample yields exactly one page file, with its usage figures and its
            // system-managed setting merged.
            var pageFile = Assert.Single(Retriever.GetPageFileState().PageFiles);

            Assert.Equal(("C:\\pagefile.sys", true, 120u, 2432u),
                (pageFile.Name, pageFile.IsSystemManaged, pageFile.UsageMb, pageFile.AllocatedMb));
        }

        [Fact]
        public void PageFileStateRules()
        {
            // Usage entries are built from WMI-style property bags; the D: entry has no usage or
            // size properties at all.
            var usage = new List<PageFileUsageEntry>
            {
                new(new Dictionary<string?, object?> { ["Name"] = "C:\\pagefile.sys", ["CurrentUsage"] = 1u, ["AllocatedBaseSize"] = 2u }),
                new(new Dictionary<string?, object?> { ["Name"] = "D:\\pagefile.sys" }),
            };
            // These names differ from the usage names only in letter case, yet they pair up,
            // giving maximum sizes 4096 and 1024 in usage order.
            var fixedSize = new List<PageFileSettingEntry>
            {
                new() { Name = "c:\\PAGEFILE.SYS", MaximumSizeMb = 4096 },
                new() { Name = "d:\\pagefile.sys", MaximumSizeMb = 1024 },
            };

            // While the counts match, the third argument decides IsAutomaticManagedPageFile.
            var state = PageFileStateUtil.CreatePageFileState(usage, fixedSize, false);
            Assert.Equal(new uint[] { 4096, 1024 }, state.PageFiles.Select(p => p.MaximumSizeMb));
            Assert.False(state.IsAutomaticManagedPageFile);
            Assert.True(PageFileStateUtil.CreatePageFileState(usage, fixedSize, true).IsAutomaticManagedPageFile);

            // Counts that differ drop the settings, and every page file counts as system managed.
            state = PageFileStateUtil.CreatePageFileState(usage, fixedSize.Take(1).ToList(), false);
            Assert.All(state.PageFiles, p => Assert.True(p.IsSystemManaged));
            Assert.Equal(2, state.PageFiles.Count);
            // Automatic management is reported here even though false was passed.
            Assert.True(state.IsAutomaticManagedPageFile);
        }

        [Fact]
        public async Task UniqueSystemStringJoinsDiskSerialMacAndProcessorId()
        {
            // Disk serial, MAC address and processor id are concatenated with no separator.
            Assert.Equal("S4EUNX0N12345600:1A:2B:3C:4D:5E13829424153406998252",
                await SystemIdUtil.GetUniqueSystemStringAsync());
        }

        [Fact]
        public void HardwareGpuSchedulerFollowsHwSchMode()
        {
            Assert.True(Retriever.GetHwGpuSchedulerEnabled());

            // Rewrites the registry so that only HwSchMode = 1 is present, which reads as
            // disabled.
            UseRegistry("[HKEY_LOCAL_MACHINE\\SYSTEM\\ControlSet001\\Control\\GraphicsDrivers]\r\n\"HwSchMode\"=dword:00000001\r\n");
            Assert.False(Retriever.GetHwGpuSchedulerEnabled());
        }

        [Fact]
        public void BiosTypeAndRamSizeComeFromKernel32()
        {
            // A UEFI boot on Linux exposes /sys/firmware/efi, and the first line of /proc/meminfo
            // holds the total memory in kB.
            Assert.Equal(Directory.Exists("/sys/firmware/efi") ? BiosType.Uefi : BiosType.Legacy, Retriever.GetBiosType());
            var memKb = File.ReadLines("/proc/meminfo").First().Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[1];
            // The reported size must lie between the kernel's total and twice it, in MB; for
            // example, 16000000 kB gives a range of 15625 to 31250.
            Assert.InRange(Retriever.GetRamSizeMb(), long.Parse(memKb) / 1024, long.Parse(memKb) / 1024 * 2);
        }

        [Fact]
        public void WhpxPresenceFollowsTheHypervisor()
        {
            // The hypervisor is expected exactly when /dev/kvm exists, and IsWhpxPresent maps that
            // to Yes or No.
            var expected = File.Exists("/dev/kvm");
            Assert.Equal(expected, WhpxApi.IsHypervisorPresent());
            Assert.Equal(expected ? TriState.Yes : TriState.No, Retriever.IsWhpxPresent());
        }
    }
}
