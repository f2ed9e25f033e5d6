/*
 * Declares asynchronous reads of the machine's hardware: BIOS, CPU, disks, memory, GPU adapters,
 * Vulkan devices, page file and more. Every getter takes a bool flag, named forceRefresh on some
 * and unused on others, and a cancellation token. GetAggregatedHardwareInfoAsync returns all of
 * them in one AggregatedHardwareInfo, and its CollectionType argument decides whether audio
 * devices are gathered.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Cached access to the machine's hardware information.
  /// </summary>
  public interface IHardwareInfoProvider {
    // Which parts GetAggregatedHardwareInfoAsync collects.
    public enum CollectionType {
      /// <summary>
      /// Collects every part, audio device entries included.
      /// </summary>
      All,
      /// <summary>
      /// Collects every part except the audio device entries.
      /// </summary>
      AllExceptAudioDevices,
    }

    Task<List<AudioDeviceEntry>> GetAudioDeviceEntriesAsync(bool forceRefresh, CancellationToken token);

    Task<BiosEntry> GetBiosEntryAsync(bool unused, CancellationToken token);

    Task<BiosType> GetBiosTypeAsync(bool unused, CancellationToken token);

    Task<ComputerSystem> GetComputerSystemAsync(bool unused, CancellationToken token);

    Task<List<CpuEntry>> GetCpuEntriesAsync(bool forceRefresh, CancellationToken token);

    Task<List<DiskEntry>> GetDiskEntriesAsync(bool forceRefresh, CancellationToken token);

    Task<List<DiskVolumeEntry>> GetDiskVolumeEntriesAsync(bool forceRefresh, CancellationToken token);

    /// <summary>
    /// The result is nullable, so callers must handle a missing value; the amount is in megabytes.
    /// </summary>
    Task<ulong?> GetFreeVirtualMemoryMbAsync(bool forceRefresh, CancellationToken token);

    Task<List<GpuAdapter>> GetGpuAdaptersAsync(bool forceRefresh, CancellationToken token);

    Task<List<GpuEntry>> GetGpuEntriesAsync(bool forceRefresh, CancellationToken token);

    Task<bool> GetHwGpuSchedulerEnabledAsync(bool unused, CancellationToken token);

    /// <summary>
    /// TriState adds Unknown to yes and no, so an answer that could not be found is not reported as
    /// no.
    /// </summary>
    Task<TriState> GetIsWhpxPresentAsync(bool unused, CancellationToken token);

    Task<List<MemoryEntry>> GetMemoryEntriesAsync(bool unused, CancellationToken token);

    Task<MotherboardEntry> GetMotherboardEntryAsync(bool unused, CancellationToken token);

    Task<OperatingSystem> GetOperatingSystemAsync(bool unused, CancellationToken token);

    Task<List<PageFileSettingEntry>> GetPageFileSettingEntriesAsync(bool unused, CancellationToken token);

    Task<PageFileState> GetPageFileStateAsync(bool forceRefresh, CancellationToken token);

    /// <summary>
    /// Unlike the free virtual memory getter, this result is a non-nullable int in megabytes.
    /// </summary>
    Task<int> GetRamSizeMbAsync(bool forceRefresh, CancellationToken token);

    Task<string> GetUserDataDriveLetterAsync(bool unused, CancellationToken token);

    Task<List<VulkanDevice>> GetVulkanDevicesAsync(bool forceRefresh, CancellationToken token);

    Task<AggregatedHardwareInfo> GetAggregatedHardwareInfoAsync(CollectionType type, bool forceRefresh,
      CancellationToken token);
  }
}
