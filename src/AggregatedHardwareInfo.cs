/*
 * Holds one snapshot of the machine's hardware and operating-system details as init-only
 * properties, so every value is set in an object initializer and cannot be changed afterwards.
 * Newtonsoft.Json serializes all of them except the audio device list, which the JsonIgnore
 * attribute keeps out of the output.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Draroro.HardwareInfo
{
    public class AggregatedHardwareInfo
    {
        /// <summary>
        /// Kept out of the JSON output, so a copy deserialized from that output has this list left
        /// null.
        /// </summary>
        [JsonIgnore] public List<AudioDeviceEntry> AudioDeviceEntries { get; init; }

        public BiosEntry BiosEntry { get; init; }

        public BiosType BiosType { get; init; }

        public ComputerSystem ComputerSystem { get; init; }

        public List<CpuEntry> CpuEntries { get; init; }

        public List<DiskEntry> DiskEntries { get; init; }

        public List<DiskVolumeEntry> DiskVolumeEntries { get; init; }

        /// <summary>
        /// Nullable, so "no reading" stays distinct from a real zero megabytes free.
        /// </summary>
        public ulong? FreeVirtualMemoryMb { get; init; }

        public List<GpuAdapter> GpuAdapters { get; init; }

        public List<GpuEntry> GpuEntries { get; init; }

        public bool HwGpuSchedulerEnabled { get; init; }

        public TriState IsWhpxPresent { get; init; }

        public List<MemoryEntry> MemoryEntries { get; init; }

        public MotherboardEntry MotherboardEntry { get; init; }

        public OperatingSystem OperatingSystem { get; init; }

        public List<PageFileSettingEntry> PageFileSettingEntries { get; init; }

        public PageFileState PageFileState { get; init; }

        public int RamSizeMb { get; init; }

        public string UserDataDriveLetter { get; init; }

        public List<VulkanDevice> VulkanDevices { get; init; }
    };
}
