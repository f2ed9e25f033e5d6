using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils;
using Google.Draroro.Utils.Timing;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// Provider of hardware information.
    /// </summary>
    public class HardwareInfoProvider : IHardwareInfoProvider
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        /// <summary>
        /// Default expiration time span.
        /// </summary>
        private static readonly TimeSpan _defaultExpirationTimeSpan =
            TimeSpan.FromMinutes(5);

        private readonly IClock _clock;
        private readonly ObjectCache _cache;

        /// <summary>
        /// Provides the hardware information expiration time.
        /// </summary>
        public TimeSpan ExpirationTimeSpan { get; set; } = _defaultExpirationTimeSpan;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clock">Where to get time from.</param>
        public HardwareInfoProvider(IClock clock)
        {
            _clock = Require.NotNull(clock);
            _cache = MemoryCache.Default;
        }

        /// <summary>
        /// Gets the list of detected audio devices.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected audio devices, or an empty list.</returns>
        public Task<List<AudioDeviceEntry>> GetAudioDeviceEntriesAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "audioDeviceEntries",
                forceRefresh,
                () => Retriever.GetAudioEntryFromWmi().ToList(),
                _clock.Now + ExpirationTimeSpan,
                token);
        }

        /// <summary>
        /// Gets the BIOS.
        /// </summary>
        /// <param name="unused">Unused.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>BIOS value.</returns>
        public Task<BiosEntry> GetBiosEntryAsync(bool unused, CancellationToken token)
        {
            return GetHardwareInfoTask(
                "biosEntry",
                false /* force refresh */,
                Retriever.GetBiosEntryFromWmi,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the BIOS type.
        /// </summary>
        /// <param name="unused">Unused.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>BIOS type value.</returns>
        public Task<BiosType> GetBiosTypeAsync(bool unused, CancellationToken token)
        {
            return GetHardwareInfoTask(
                "biosType",
                false /* force refresh */,
                Retriever.GetBiosType,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        public Task<ComputerSystem> GetComputerSystemAsync(
            bool unused,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "computerSystem",
                false /* force refresh */,
                Retriever.GetComputerSystemEntryFromWmi,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the list of detected CPUs.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected CPUs, or an empty list.</returns>
        public Task<List<CpuEntry>> GetCpuEntriesAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "cpuEntries",
                forceRefresh,
                () => Retriever.GetCpuEntriesFromWmi().ToList(),
                _clock.Now + ExpirationTimeSpan,
                token);
        }

        /// <summary>
        /// Gets the list of detected disks.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected disks, or an empty list.</returns>
        public Task<List<DiskEntry>> GetDiskEntriesAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "diskEntries",
                forceRefresh,
                () => Retriever.GetDiskEntriesFromWmi().ToList(),
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the list of detected disk volumes.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected disk volumes, or an empty list.</returns>
        public Task<List<DiskVolumeEntry>> GetDiskVolumeEntriesAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "diskVolumeEntries",
                forceRefresh,
                () => Retriever.GetDiskVolumeEntriesFromWmi(null).ToList(),
                _clock.Now + ExpirationTimeSpan,
                token);
        }

        /// <summary>
        /// Gets the amount of free virtual memory in MB.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Free virtual memory in MB, or
        /// <c>null</c> if it cannot be determined.</returns>
        public Task<ulong?> GetFreeVirtualMemoryMbAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "freeVirtualMemoryMbKey",
                forceRefresh,
                Retriever.GetFreeVirtualMemoryFromWmi,
                _clock.Now + ExpirationTimeSpan,
                token);
        }

        /// <summary>
        /// Gets the list of detected GPU adapters.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected GPU adapters, or an empty list.</returns>
        public Task<List<GpuAdapter>> GetGpuAdaptersAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "gpuAdapters",
                forceRefresh,
                () => Retriever.GetGpuAdapters(true, 15000u).ToList(),
                _clock.Now + ExpirationTimeSpan,
                token);
        }

        /// <summary>
        /// Gets the list of detected GPUs.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected GPUs, or an empty list.</returns>
        public Task<List<GpuEntry>> GetGpuEntriesAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "gpuEntries",
                forceRefresh,
                () => Retriever.GetGpuEntriesFromWmi().ToList(),
                _clock.Now + ExpirationTimeSpan,
                token);
        }

        public Task<bool> GetHwGpuSchedulerEnabledAsync(
            bool unused,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "hwGpuSchedulerEnabled",
                false /* force refresh */,
                Retriever.GetHwGpuSchedulerEnabled,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets whether WHPX is present.
        /// </summary>
        /// <param name="unused">Unused.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>TriState value.</returns>
        public Task<TriState> GetIsWhpxPresentAsync(bool unused, CancellationToken token)
        {
            return GetHardwareInfoTask(
                "isWhpxPresent",
                false /* force refresh */,
                Retriever.IsWhpxPresent,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the list of detected memory devices.
        /// </summary>
        /// <param name="unused">Unused.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected memory devices, or an empty list.</returns>
        public Task<List<MemoryEntry>> GetMemoryEntriesAsync(
            bool unused,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "memoryEntries",
                false /* forceRefresh */,
                () => Retriever.GetMemoryEntriesFromWmi().ToList(),
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the motherboard information.
        /// </summary>
        /// <param name="unused">Unused.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Motherboard information.</returns>
        public Task<MotherboardEntry> GetMotherboardEntryAsync(
            bool unused,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "motherboardEntry",
                false /* force refresh */,
                Retriever.GetMotherboardEntryFromWmi,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the operating system.
        /// </summary>
        /// <param name="unused">Unused.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Operating system.</returns>
        public Task<OperatingSystem> GetOperatingSystemAsync(
            bool unused,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "operatingSystem",
                false /* force refresh */,
                Retriever.GetOperatingSystem,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the list of detected page file settings.
        /// </summary>
        /// <param name="unused">Unused.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected page file settings, or an empty list.</returns>
        public Task<List<PageFileSettingEntry>> GetPageFileSettingEntriesAsync(
            bool unused,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "pageFileSettingEntries",
                false /* forceRefresh */,
                () => Retriever.GetPageFileSettingEntriesFromWmi().ToList(),
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the current page file state.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Page file state.</returns>
        public Task<PageFileState> GetPageFileStateAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "pageFileState",
                forceRefresh,
                Retriever.GetPageFileState,
                _clock.Now + ExpirationTimeSpan,
                token);
        }

        /// <summary>
        /// Gets the amount of RAM in MB.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Amount of RAM in MB.</returns>
        public Task<int> GetRamSizeMbAsync(bool forceRefresh, CancellationToken token)
        {
            return GetHardwareInfoTask(
                "ramSizeMb",
                forceRefresh,
                Retriever.GetRamSizeMb,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the user data drive letter.
        /// </summary>
        /// <param name="unused">Unused.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>User data drive letter.</returns>
        public Task<string> GetUserDataDriveLetterAsync(bool unused, CancellationToken token)
        {
            return GetHardwareInfoTask(
                "userDataDriveLetter",
                false /* force refresh */,
                Retriever.GetUserDataDriveLetter,
                ObjectCache.InfiniteAbsoluteExpiration,
                token);
        }

        /// <summary>
        /// Gets the list of detected Vulkan devices.
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of detected Vulkan devices, or an empty list.</returns>
        public Task<List<VulkanDevice>> GetVulkanDevicesAsync(
            bool forceRefresh,
            CancellationToken token)
        {
            return GetHardwareInfoTask(
                "vulkanDevices",
                forceRefresh,
                VulkanDevice.GetVulkanDeviceList,
                _clock.Now + ExpirationTimeSpan,
                token);
        }

        private Task<T> GetHardwareInfoTask<T>(
            string key,
            bool forceRefresh,
            Func<T> retrieveHardwareInfo,
            DateTimeOffset expirationTime,
            CancellationToken token)
        {
            if (_cache.Contains(key))
            {
                var hwInfoTask = (Task<T>)_cache.Get(key);
                if (!forceRefresh || !hwInfoTask.IsCompleted)
                {
                    return hwInfoTask;
                }
            }

            var task = RetrieveHardwareInfoAsync(key, retrieveHardwareInfo, token);
            
            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = expirationTime
            };

            _cache.Set(key, task, policy);
            return task;
        }

        private Task<T> RetrieveHardwareInfoAsync<T>(
            string key,
            Func<T> retrieveHardwareInfo,
            CancellationToken token)
        {
            return Task.Run(
                () =>
                {
                    var start = _clock.Now;
                    var result = retrieveHardwareInfo();
                    _log.Debug($"retrieved {key} (took {(_clock.Now - start).TotalMilliseconds} ms)");
                    return result;
                },
                token);
        }

        /// <summary>
        /// Gets aggregated hardware information.
        /// </summary>
        /// <param name="type">Which hardware info to collect.</param>
        /// <param name="forceRefresh">Whether to force refresh for the hardware info.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Aggregated hardware information.</returns>
        public async Task<AggregatedHardwareInfo> GetAggregatedHardwareInfoAsync(
            IHardwareInfoProvider.CollectionType type, bool forceRefresh, CancellationToken token)
        {
            var audioDeviceEntriesTask = type == IHardwareInfoProvider.CollectionType.All
                                             ? GetAudioDeviceEntriesAsync(forceRefresh, token)
                                             : Task.FromResult(new List<AudioDeviceEntry>());
            var biosEntryTask = GetBiosEntryAsync(forceRefresh, token);
            var biosTypeTask = GetBiosTypeAsync(forceRefresh, token);
            var computerSystemTask = GetComputerSystemAsync(forceRefresh, token);
            var cpuEntriesTask = GetCpuEntriesAsync(forceRefresh, token);
            var diskEntriesTask = GetDiskEntriesAsync(forceRefresh, token);
            var diskVolumeEntriesTask = GetDiskVolumeEntriesAsync(forceRefresh, token);
            var freeVirtualMemoryMbTask = GetFreeVirtualMemoryMbAsync(forceRefresh, token);
            var gpuAdaptersTask = type == IHardwareInfoProvider.CollectionType.All ||
                                   type == IHardwareInfoProvider.CollectionType.AllExceptAudioDevices ?
                                       GetGpuAdaptersAsync(forceRefresh, token) :
                                       Task.FromResult(new List<GpuAdapter>());
            var gpuEntriesTask = GetGpuEntriesAsync(forceRefresh, token);
            var hwGpuSchedulerEnabledTask = GetHwGpuSchedulerEnabledAsync(forceRefresh, token);
            var isWhpxPresentTask = GetIsWhpxPresentAsync(forceRefresh, token);
            var memoryEntriesTask = GetMemoryEntriesAsync(forceRefresh, token);
            var motherboardEntryTask = GetMotherboardEntryAsync(forceRefresh, token);
            var operatingSystemTask = GetOperatingSystemAsync(forceRefresh, token);
            var pageFileSettingEntriesTask = GetPageFileSettingEntriesAsync(forceRefresh, token);
            var pageFileStateTask = GetPageFileStateAsync(forceRefresh, token);
            var ramSizeMbTask = GetRamSizeMbAsync(forceRefresh, token);
            var userDataDriveLetterTask = GetUserDataDriveLetterAsync(forceRefresh, token);
            var vulkanDevicesTask = GetVulkanDevicesAsync(forceRefresh, token);

            return new AggregatedHardwareInfo
            {
                AudioDeviceEntries = await audioDeviceEntriesTask,
                BiosEntry = await biosEntryTask,
                BiosType = await biosTypeTask,
                ComputerSystem = await computerSystemTask,
                CpuEntries = await cpuEntriesTask,
                DiskEntries = await diskEntriesTask,
                DiskVolumeEntries = await diskVolumeEntriesTask,
                FreeVirtualMemoryMb = await freeVirtualMemoryMbTask,
                GpuAdapters = await gpuAdaptersTask,
                GpuEntries = await gpuEntriesTask,
                HwGpuSchedulerEnabled = await hwGpuSchedulerEnabledTask,
                IsWhpxPresent = await isWhpxPresentTask,
                MemoryEntries = await memoryEntriesTask,
                MotherboardEntry = await motherboardEntryTask,
                OperatingSystem = await operatingSystemTask,
                PageFileSettingEntries = await pageFileSettingEntriesTask,
                PageFileState = await pageFileStateTask,
                RamSizeMb = await ramSizeMbTask,
                UserDataDriveLetter = await userDataDriveLetterTask,
                VulkanDevices = await vulkanDevicesTask
            };
        }
    }
}
