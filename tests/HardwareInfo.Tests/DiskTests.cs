/*
 * Tests of the disk side of hardware info on the machine that runs them: which volumes count as
 * fixed, how the drive provider reads serials and buses, what the native disk list and native
 * logger report, when the disk space notifier fires, and how raw WMI codes map to the metric
 * enums. Several tests compare their results against the real root file system "/". Others feed
 * made-up sysfs, mount or WMI data, written with Write under Dir.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using Google.Draroro.HardwareInfo.HardwareInfoSourceNative;
using Google.Draroro.Utils.SystemNative;
using Google.Play.Games.Metrics;
using Testably.Abstractions;
using Xunit;

namespace Google.Draroro.HardwareInfo.Tests
{
    public class DiskTests : HostTest
    {
        /// <summary>This machine's drives, with the root one on NVMe and every other one on USB.</summary>
        private sealed class RootOnNvme : IDriveInfoProvider
        {
            public IEnumerable<IDriveInfo> GetDrives() => new RealFileSystem().DriveInfo.GetDrives();
            /// <summary>
            /// A fixed serial keeps the expected volume ID predictable: the assertions below expect
            /// it joined to the drive name as "0000ABCD_DRIVE_LETTER_/".
            /// </summary>
            public string GetVolumeSerial(IDriveInfo driveInfo) => "0000ABCD";
            /// <summary>
            /// Only the drive named "/" is on NVMe. With every other drive on USB, the test expects
            /// the root volume alone to count as fixed.
            /// </summary>
            public BusType GetVolumeBusType(IDriveInfo driveInfo) => driveInfo.Name == "/" ? BusType.Nvme : BusType.Usb;
        }

        [Fact]
        public void FixedVolumesAreThoseOnInternalBuses()
        {
            var module = new DriveInfoModule(new RootOnNvme());

            var volume = Assert.Single(module.GetFixedVolumeInfo());

            Assert.Equal("0000ABCD_DRIVE_LETTER_/", volume.VolumeId);
            Assert.Equal(new DriveInfo("/").TotalSize, volume.TotalSizeBytes);
            // Lookup takes the full volume ID and returns that same object, while the bare serial
            // "0000ABCD" matches nothing.
            Assert.Same(volume, module.GetVolumeForSerial("0000ABCD_DRIVE_LETTER_/"));
            Assert.Null(module.GetVolumeForSerial("0000ABCD"));
        }

        [Fact]
        public void FixedVolumesIncludeAMadeUpNvmeDiskMountedAtRoot()
        {
            // A sysfs size counts 512-byte sectors, so this is 1953525168 × 512 =
            // 1,000,204,886,016 bytes, and rotational 0 marks a non-spinning disk. The volume's
            // size is still checked against the real root file system, not against this figure.
            Write("block/nvme0n1/size", "1953525168\n");
            Write("block/nvme0n1/queue/rotational", "0\n");
            UseNative("HARDWAREINFO_SYS_BLOCK", Path.Combine(Dir, "block"));
            // Write returns the file's path. The mounts line, in /proc/mounts field order (device,
            // mount point, type, options, dump and pass), puts partition 2 of the made-up disk at
            // "/".
            UseNative("HARDWAREINFO_MOUNTS", Write("mounts", "/dev/nvme0n1p2 / ext4 rw 0 0\n"));

            var volumes = new DriveInfoModule(new DriveInfoProvider(new RealFileSystem(), Kernel32NativeMethods.Instance))
                .GetFixedVolumeInfo();

            Assert.Equal(new DriveInfo("/").TotalSize, Assert.Single(volumes, v => v.Name == "/").TotalSizeBytes);
        }

        [Fact]
        public void DriveInfoProviderReadsSerialAndBusOfThisMachine()
        {
            IDriveInfoProvider provider = new DriveInfoProvider(new RealFileSystem(), Kernel32NativeMethods.Instance);

            var root = provider.GetDrives().Single(d => d.Name == "/");

            Assert.Matches("^[0-9A-F]{8}$", provider.GetVolumeSerial(root));
            // The bus the provider reads must agree with the native disk entry that lists "/"
            // among its drive letters.
            var rootDisk = DiskInfoRetrieverCpp.GetDiskEntries().Single(d => d.DriveLetters.Contains("/"));
            Assert.Equal(rootDisk.Bus, provider.GetVolumeBusType(root));
        }

        [Fact]
        public void NativeDiskInfoListsTheBlockDevices()
        {
            var disks = DiskInfoRetrieverCpp.GetDiskEntries();

            // The expected count is every entry in /sys/block except loop, ram and zram devices,
            // so the native list must hold exactly that many disks.
            var blockDevices = Directory.GetDirectories("/sys/block").Select(Path.GetFileName)
                .Where(n => !n!.StartsWith("loop") && !n.StartsWith("ram") && !n.StartsWith("zram")).ToList();
            Assert.Equal(blockDevices.Count, disks.Count);
            var root = Assert.Single(disks, d => d.DriveLetters.Contains("/"));
            // The disk holding "/" must be at least as large as the file system on it, since a
            // partition cannot exceed its disk.
            Assert.True(root.DiskSizeBytes >= (ulong)new DriveInfo("/").TotalSize);
            Assert.NotEqual(MediaType.Unknown, root.Media);
        }

        [Fact]
        public void NativeLogsReachTheCallback()
        {
            var logs = new List<(int, string)>();
            LoggerCpp.SetLogCallbackForTests((severity, message) => logs.Add((severity, message)));

            LoggerCpp.LogTest();

            Assert.Contains(logs, l => l.Item2.Contains("HardwareInfoSourceNative log test"));
        }

        [Fact]
        public void DiskSpaceNotifierRaisesForAMatchingChangedVolume()
        {
            string Volumes(ulong c, ulong d) =>
                $"{{ \"Win32_Volume\": [ {{ \"DriveLetter\": \"C:\", \"FreeSpace\": {c} }}, {{ \"DriveLetter\": \"D:\", \"FreeSpace\": {d} }} ] }}";
            // Both volumes start at 5000 free, above the 1000 threshold, and the file is written
            // before the notifier exists.
            UseHost(null, Write("wmi.json", Volumes(5000, 5000)));
            var raised = new List<DiskSpaceEventNotifier.DiskSpaceChangedEventArgs>();
            using var arrived = new ManualResetEventSlim();
            using var notifier = new DiskSpaceEventNotifier("C", DiskSpaceEventNotifier.Comparison.LessThan, 1000);
            notifier.DiskSpaceChangedEvent += (_, e) => { raised.Add(e); arrived.Set(); };

            // Both volumes drop below 1000, yet the test expects a single event, for C with 400
            // free, because the notifier was made for drive "C" only.
            Write("wmi.json", Volumes(400, 300));

            // The test allows up to 45 seconds for the rewritten file to be picked up.
            Assert.True(arrived.Wait(45000));
            var e = Assert.Single(raised);
            Assert.Equal(("C", 400ul), (e.DriveLetter, e.FreeSpace));
        }

        [Theory]
        [InlineData((ushort)3, MediaType.Hdd, DiskMediaType.Hdd)]
        [InlineData((ushort)4, MediaType.Ssd, DiskMediaType.Ssd)]
        [InlineData((ushort)5, MediaType.Scm, DiskMediaType.Scm)]
        [InlineData((ushort)0, MediaType.Unknown, DiskMediaType.Ummtunknown)]
        public void MediaTypeConversions(ushort wmiValue, MediaType media, DiskMediaType metric)
        {
            Assert.Equal(media, DiskEntryUtil.ConvertToMediaType(wmiValue));
            Assert.Equal(metric, MetricsUtils.ConvertToMediaType(media));
        }

        [Theory]
        [InlineData((ushort)7, BusType.Usb, DiskInterfaceType.Usb)]
        [InlineData((ushort)11, BusType.Sata, DiskInterfaceType.Sata)]
        [InlineData((ushort)15, BusType.FileBackedVirtual, DiskInterfaceType.FileBackedVirtual)]
        [InlineData((ushort)17, BusType.Nvme, DiskInterfaceType.Nvme)]
        [InlineData((ushort)99, BusType.Unknown, DiskInterfaceType.UmmtusbrqpuiUnknown)]
        public void BusTypeConversions(ushort wmiValue, BusType bus, DiskInterfaceType metric)
        {
            Assert.Equal(bus, DiskEntryUtil.ConvertToBusType(wmiValue));
            Assert.Equal(metric, MetricsUtils.ConvertToDiskInterfaceType(bus));
        }
    }
}
