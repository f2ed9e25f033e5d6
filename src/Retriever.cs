/*
 * Gathers a Windows machine's hardware and system facts through WMI queries, plus a few native
 * calls, registry reads and CPUID checks, and turns each result row into a typed entry. Each row's
 * properties are first copied into a dictionary, and only the non-null ones are assigned to the
 * entry. Most public getters catch their own failures, log a warning and return an empty or
 * default value, so one failing query does not stop the others. GetSystemSpecAsync is the main
 * path: it starts the GPU adapter lookup on a worker thread, runs the other getters one after
 * another, awaits the GPU result, and passes everything to GetSystemSpec. GetSystemSpec derives
 * summary strings, the slower drive type, free space and admin status, then logs the finished
 * spec. Disk data joins two queries, linking drive letters to physical disks by disk number.
 */
using Google.Draroro.HardwareInfo;
using Google.Draroro.Utils;
using Google.Draroro.Utils.SystemNative;
using Google.Play.Games.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

#nullable enable

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// Holds no state beyond the logger and two compiled regexes, so every method can be called
    /// independently and in any order.
    /// </summary>
    public static class Retriever
    {
        /// <summary>
        /// The assignment step handed to Set: each factory pairs a WMI property name with a lambda
        /// that stores the cast value into its entry.
        /// </summary>
        private delegate void Setter<in T>(T value);

        private static readonly Logger _log = Logger.ForEnclosingType();

        /// <summary>
        /// Captures the single uppercase drive letter inside a Dependent reference of
        /// Win32_LogicalDiskToPartition; the pattern is unanchored, so text such as
        /// Win32_LogicalDisk.DeviceID="C:" anywhere in the path yields "C", without the colon.
        /// </summary>
        private static readonly Regex _logicalDiskDriveLetterRegex =
            new Regex("Win32_LogicalDisk.DeviceID=\"([A-Z]):\"", RegexOptions.Compiled);

        /// <summary>
        /// Captures the disk number inside an Antecedent reference, so
        /// Win32_DiskPartition.DeviceID="Disk #0, Partition #1" yields "0"; that text becomes the
        /// key later compared against MSFT_PhysicalDisk DeviceId values.
        /// </summary>
        private static readonly Regex _partitionDeviceIdRegex = new Regex(
            "Win32_DiskPartition.DeviceID=\"Disk #(\\d+),", RegexOptions.Compiled);

        /// <summary>
        /// Three-way mapping for values WMI may omit: null gives Unknown, false gives No, true
        /// gives Yes.
        /// </summary>
        public static TriState ToTriState(this bool? value)
        {
            if (value == null)
            {
                return TriState.Unknown;
            }

            if (!value.Value)
            {
                return TriState.No;
            }

            return TriState.Yes;
        }

        /// <summary>
        /// TryGetValue leaves the out value at its default when the key is absent, so a missing key
        /// returns null instead of throwing.
        /// </summary>
        public static object GetOrNull(
            this IReadOnlyDictionary<string, object> d, string key)
        {
            d.TryGetValue(key, out object value);
            return value;
        }

        /// <summary>
        /// Integer division truncates at each step: 1,610,612,736 bytes gives 1536, and anything
        /// under 1,048,576 bytes gives 0.
        /// </summary>
        public static ulong BytesToMegabytes(this ulong bytes)
        {
            return bytes / 1024 / 1024;
        }

        /// <summary>
        /// One entry per Win32_Processor row. ToList forces the query to run inside the try block,
        /// so enumeration errors are caught here and become an empty sequence instead of reaching
        /// the caller.
        /// </summary>
        public static IEnumerable<CpuEntry> GetCpuEntriesFromWmi()
        {
            try
            {
                return GetManagementObjects(@"Select
                  Manufacturer,
                  Name,
                  NumberOfCores,
                  NumberOfLogicalProcessors,
                  CurrentClockSpeed,
                  MaxClockSpeed,
                  VirtualizationFirmwareEnabled,
                  SecondLevelAddressTranslationExtensions,
                  ProcessorId
                from Win32_Processor")
                    .Select(CreateCpuEntry)
                    .ToList();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve CPU information from WMI. {x:full}");
                return Enumerable.Empty<CpuEntry>();
            }
        }

        /// <summary>
        /// Only video controllers whose Availability equals 3 are returned. PNPDeviceID is selected
        /// so CreateGpuEntry can parse vendor and device numbers from it.
        /// </summary>
        public static IEnumerable<GpuEntry> GetGpuEntriesFromWmi()
        {
            try
            {
                return GetManagementObjects(
                        @"Select Name, DriverVersion, AdapterRAM, AdapterCompatibility, PNPDeviceID
                from Win32_VideoController where Availability=3")
                    .Select(CreateGpuEntry)
                    .ToList();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve GPU information from WMI. {x:full}");
                return Enumerable.Empty<GpuEntry>();
            }
        }

        /// <summary>
        /// Joins two WMI sources: partition-to-logical-disk links give the disk number and drive
        /// letter of each mounted partition, and physical disks are then matched to those letters
        /// by DeviceId.
        /// </summary>
        public static IEnumerable<DiskEntry> GetDiskEntriesFromWmi()
        {
            try
            {
                // A lookup rather than a dictionary, because one disk with several lettered
                // partitions maps to several letters, for example "0" mapping to "C" and "D". A
                // link whose text does not match exactly once gives null from SingleCapture.
                var diskDeviceIdToDriveLetters = GetManagementObjects(
                        @"Select Antecedent, Dependent from Win32_LogicalDiskToPartition")
                    .ToLookup(
                        diskPartitionLink => SingleCapture(_partitionDeviceIdRegex, diskPartitionLink["Antecedent"]),
                        diskPartitionLink => SingleCapture(_logicalDiskDriveLetterRegex, diskPartitionLink["Dependent"]));

                // MSFT_PhysicalDisk is queried in the Storage namespace rather than the default
                // one; each physical disk receives the letters found for its DeviceId.
                return GetManagementObjects(
                        @"Root\Microsoft\Windows\Storage",
                        @"Select
                  FriendlyName,
                  MediaType,
                  BusType,
                  Size,
                  DeviceId
                from MSFT_PhysicalDisk")
                    .Select(physicalDisk =>
                        CreateDiskEntry(physicalDisk, diskDeviceIdToDriveLetters))
                    .ToList();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve disk information from WMI. {x:full}");
                return Enumerable.Empty<DiskEntry>();
            }
        }

        /// <summary>
        /// One entry per installed memory module row; GetRamSizeMb sums these capacities when the
        /// native memory call gives nothing.
        /// </summary>
        public static IEnumerable<MemoryEntry> GetMemoryEntriesFromWmi()
        {
            try
            {
                return GetManagementObjects(
                        @"Select PartNumber, ConfiguredClockSpeed, Capacity from Win32_PhysicalMemory")
                    .Select(CreateMemoryEntry)
                    .ToList();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve memory information from WMI. {x:full}");
                return Enumerable.Empty<MemoryEntry>();
            }
        }

        /// <summary>
        /// With no letter, every volume is returned. With a letter such as "D", the query gains
        /// where DriveLetter='D:', so callers pass the bare letter without a colon.
        /// </summary>
        public static IEnumerable<DiskVolumeEntry> GetDiskVolumeEntriesFromWmi(
            string driveLetter = null)
        {
            try
            {
                var query =
                    @"Select DriveLetter, DeviceID, FileSystem, Capacity, FreeSpace from Win32_Volume";

                if (!string.IsNullOrEmpty(driveLetter))
                {
                    // Backslashes are doubled before quotes are escaped, so the backslash added in
                    // front of a quote is not doubled a second time.
                    var escapedDriveLetter = driveLetter.Replace("\\", "\\\\").Replace("'", "\\'");
                    query = $"{query} where DriveLetter='{escapedDriveLetter}:'";
                }

                return GetManagementObjects(query)
                    .Select(CreateDiskVolumeEntry)
                    .ToList();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve disk volume information from WMI. {x:full}");
                return Enumerable.Empty<DiskVolumeEntry>();
            }
        }

        /// <summary>
        /// Runs two queries: sound devices first, then signed-driver rows for exactly those device
        /// IDs. The results are joined by DeviceID so each audio entry carries its driver's name,
        /// version and provider.
        /// </summary>
        public static IEnumerable<AudioDeviceEntry> GetAudioEntryFromWmi()
        {
            try
            {
                const string queryString =
                    @"Select DeviceID, Manufacturer, Name, Status, StatusInfo, ConfigManagerErrorCode
                From Win32_SoundDevice
                Where DeviceID is not null";

                var audioDevices = GetManagementObjects(queryString).ToList();

                // Returning here also avoids building a driver query whose Where clause would be
                // empty.
                if (audioDevices.Count == 0)
                {
                    _log.Warn($"No audio devices found.");
                    return Enumerable.Empty<AudioDeviceEntry>();
                }

                // Produces DeviceID='A' OR DeviceID='B' for every device. Then every backslash in
                // the whole condition is doubled, because backslash is an escape character inside
                // WQL string literals.
                var idCondition = string.Join(
                    " OR ",
                    audioDevices.Select(audioDevice =>
                        $"DeviceID='{audioDevice["DeviceID"]}'")).Replace("\\", "\\\\");

                const string driverQueryString =
                    @"Select DriverName, DriverVersion, DriverProviderName, DeviceId
                 From Win32_PnpSignedDriver
                 Where ";

                var driverObjects = GetManagementObjects(driverQueryString + idCondition);
                // Keys are the boxed DeviceID values, compared with default string equality, so
                // the audio device's ID must match the driver's ID exactly. Two driver rows with
                // the same ID make ToDictionary throw, which ends in the catch with an empty
                // result.
                var driverDict = driverObjects.ToDictionary(driver => driver["DeviceID"]);

                return audioDevices.Select(audioDevice =>
                {
                    driverDict.TryGetValue(
                        audioDevice["DeviceID"],
                        out var driverDevice);

                    // A device with no matching driver row is paired with a new ManagementClass
                    // instead of null, because CreateAudioDeviceEntry rejects a null driver
                    // object.
                    return CreateAudioDeviceEntry(audioDevice,
                        driverDevice ?? new ManagementClass());
                }).ToList();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve audio device information from WMI. {x:full}");
                return Enumerable.Empty<AudioDeviceEntry>();
            }
        }

        /// <summary>
        /// Returns true whenever the query runs, even with no rows, in which case motherboardEntry
        /// is null. False is returned only when an exception occurred.
        /// </summary>
        public static bool TryGetMotherboardEntryFromWmi(
            out MotherboardEntry? motherboardEntry)
        {
            try
            {
                motherboardEntry = GetManagementObjects(
                        @"Select Manufacturer, Product from Win32_BaseBoard")
                    .Select(CreateMotherboardEntry)
                    .FirstOrDefault();

                return true;
            }
            catch (Exception x)
            {
                motherboardEntry = null;
                _log.Warn($"Failed to retrieve motherboard information from WMI. {x:full}");
                return false;
            }
        }

        /// <summary>
        /// The first motherboard row, or an empty entry when there is none or the query fails.
        /// </summary>
        public static MotherboardEntry GetMotherboardEntryFromWmi()
        {
            TryGetMotherboardEntryFromWmi(out var motherboardEntry);
            return motherboardEntry ?? new MotherboardEntry();
        }

        /// <summary>
        /// The bare drive letter, such as "C", of the user's local application data folder.
        /// </summary>
        public static string GetUserDataDriveLetter()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return (System.IO.Path.GetPathRoot(folder) ?? "").TrimEnd('\\', ':');
        }

        /// <summary>
        /// Every hardware adapter of the native library, joined by LUID with the properties of its
        /// Vulkan device when backend calls are enabled, and rated by the driver strategies. Listing
        /// the Vulkan devices may take fallbackTimeoutInMilliseconds; past that the adapters go
        /// without Vulkan properties.
        /// </summary>
        public static List<GpuAdapter> GetGpuAdapters(bool backendCallsEnabled, uint fallbackTimeoutInMilliseconds)
        {
            var adapters = new List<HardwareCompatibilityLib.Adapter>();
            var adapterCount = HardwareCompatibilityLib.AdapterCount() ?? 0;
            for (uint i = 0; i < adapterCount; i++)
            {
                var adapter = HardwareCompatibilityLib.GetAdapter(i);
                if (adapter.HasValue && !adapter.Value.Software)
                {
                    adapters.Add(adapter.Value);
                }
            }

            var vulkanDevices = new List<VulkanDeviceProperties>();
            if (backendCallsEnabled)
            {
                var devicesTask = Task.Run(() =>
                {
                    using var vulkan = new Vulkan.Factory(new VulkanDriverInfoProvider()).Create();
                    return vulkan?.GetDevices().ToList() ?? new List<VulkanDeviceProperties>();
                });
                if (devicesTask.Wait(TimeSpan.FromMilliseconds(fallbackTimeoutInMilliseconds)))
                {
                    vulkanDevices = devicesTask.Result;
                }
                else
                {
                    _log.Warn($"Vulkan devices were not listed within {fallbackTimeoutInMilliseconds} ms.");
                }
            }

            var integratedGpuFound = vulkanDevices.Any(d => !d.Discrete);
            var currentnessStrategy = new GraphicsDriverCurrentnessStrategy();
            var blockStrategy = new GraphicsDriverBlockStrategy();
            return adapters.Select(adapter =>
            {
                var dxgiAdapterInfo = new DxgiAdapterInfo { Name = adapter.Name, DriverVersion = adapter.DriverVersion };
                var vulkan = vulkanDevices.FirstOrDefault(d => d.UniqueIdentifier.Luid == adapter.Luid);
                return new GpuAdapter(adapter, vulkan, integratedGpuFound,
                    currentnessStrategy.GetDriverCurrentnessStatus(dxgiAdapterInfo))
                {
                    VulkanBlocklisted = blockStrategy.IsDeviceDriverBlocklisted(vulkan, dxgiAdapterInfo),
                };
            }).ToList();
        }

        /// <summary>
        /// Returns null when there is no row or the property is absent. The cast unboxes the raw
        /// WMI value, so a value of another numeric type throws and is logged as a failure.
        /// </summary>
        public static ulong? GetFreeVirtualMemoryFromWmi()
        {
            try
            {
                return GetManagementObjects(
                        @"Select FreeVirtualMemory from Win32_OperatingSystem")
                    .Select(os =>
                        (ulong?)GetKeyValuePairs(os)?.GetOrNull("FreeVirtualMemory"))
                    .Select(kilobytes => kilobytes / 1024)
                    .FirstOrDefault();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve free virtual memory from WMI. {x:full}");
                return null;
            }
        }

        /// <summary>
        /// Feeds page file usage rows, configured settings, and whether the system manages the page
        /// file itself into CreatePageFileState. The three getters catch their own errors, so this
        /// catch mainly covers CreatePageFileState.
        /// </summary>
        public static PageFileState GetPageFileState()
        {
            try
            {
                var computerSystem = GetComputerSystemEntryFromWmi();

                return PageFileStateUtil.CreatePageFileState(
                    GetPageFileUsageEntriesFromWmi(),
                    GetPageFileSettingEntriesFromWmi(),
                    computerSystem.AutomaticManagedPageFile == TriState.Yes);
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve page file state from WMI. {x:full}");
                return new PageFileState();
            }
            
        }

        /// <summary>
        /// Each usage entry is built from the full property dictionary of its row rather than
        /// through Set.
        /// </summary>
        public static IList<PageFileUsageEntry> GetPageFileUsageEntriesFromWmi()
        {
            try
            {
                return GetManagementObjects(
                        @"Select Name, AllocatedBaseSize, CurrentUsage from Win32_PageFileUsage")
                    .Select(pageFileUsage => new PageFileUsageEntry(GetKeyValuePairs(pageFileUsage)))
                    .ToList();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve page file usage information from WMI. {x:full}");
                return new List<PageFileUsageEntry>();
            }
        }

        public static IList<PageFileSettingEntry> GetPageFileSettingEntriesFromWmi()
        {
            try
            {
                return GetManagementObjects(
                        @"Select Name, InitialSize, MaximumSize from Win32_PageFileSetting")
                    .Select(CreatePageFileSettingEntry)
                    .ToList();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve page file setting information from WMI. {x:full}");
                return new List<PageFileSettingEntry>();
            }
        }

        /// <summary>
        /// Thin wrapper so callers get the operating system the same way as the other facts.
        /// </summary>
        public static OperatingSystem GetOperatingSystem()
        {
            return OperatingSystemUtil.GetOperatingSystem();
        }

        /// <summary>
        /// Falls back to a new ComputerSystem both when no row comes back and on failure, so
        /// callers never receive null.
        /// </summary>
        public static ComputerSystem GetComputerSystemEntryFromWmi()
        {
            try
            {
                return GetManagementObjects(@"Select Manufacturer, Model, AutomaticManagedPagefile from Win32_ComputerSystem")
                    .Select(CreateComputerSystem)
                    .FirstOrDefault() ?? new ComputerSystem();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve computer system information from WMI. {x:full}");
                return new ComputerSystem();
            }
        }

        /// <summary>
        /// Same fallback as the computer system query: an empty BiosEntry when there is no row or
        /// the query fails.
        /// </summary>
        public static BiosEntry GetBiosEntryFromWmi()
        {
            try
            {
                return GetManagementObjects(@"Select Manufacturer, Version, BIOSVersion, SMBIOSBIOSVersion from Win32_BIOS")
                    .Select(CreateBiosEntry)
                    .FirstOrDefault() ?? new BiosEntry();
            }
            catch (Exception x)
            {
                _log.Warn($"Failed to retrieve BIOS information from WMI. {x:full}");
                return new BiosEntry();
            }
        }

        /// <summary>
        /// Prefers the native installed-memory call, which reports kilobytes: 16,777,216 KB gives
        /// 16384 MB. A zero result is treated like a failure, and the method falls back to summing
        /// WMI module capacities.
        /// </summary>
        public static int GetRamSizeMb()
        {
            var succeeded =
                Kernel32NativeMethods.Instance.GetPhysicallyInstalledSystemMemory(
                    out var totalMemoryInKilobytes);

            if (succeeded && totalMemoryInKilobytes != 0)
            {
                return (int)(totalMemoryInKilobytes / 1024);
            }

            _log.Warn(
                $"GetPhysicallyInstalledSystemMemory failed: {Marshal.GetLastWin32Error()}"
            );

            // Each module is rounded down to whole MB before summing, so two 8 GiB modules give
            // 8192 + 8192 = 16384. If the WMI getter failed, it returned an empty list and the sum
            // is 0.
            var ramSizeMb = GetMemoryEntriesFromWmi().Sum(m => (int)m.CapacityBytes.GetValueOrDefault().BytesToMegabytes());
            if (ramSizeMb == 0)
            {
                _log.Warn($"Could not read memory size from WMI. Returning 0.");
            }

            return ramSizeMb;
        }

        /// <summary>
        /// Converts the hypervisor check into Yes or No for the spec's isWhpx flag.
        /// </summary>
        public static TriState IsWhpxPresent()
        {
            return ToTriState(WhpxApi.IsHypervisorPresent());
        }

        /// <summary>
        /// Two-valued overload, so a plain bool never maps to Unknown.
        /// </summary>
        private static TriState ToTriState(bool value)
        {
            if (!value)
            {
                return TriState.No;
            }

            return TriState.Yes;
        }

        /// <summary>
        /// GetFirmwareType writes into firmwareType only on success. A failed call, or any firmware
        /// type other than BIOS or UEFI, gives BiosType.Unknown.
        /// </summary>
        public static BiosType GetBiosType()
        {
            var firmwareType = IKernel32NativeMethods.FirmwareType.FirmwareTypeUnknown;
            if (Kernel32NativeMethods.Instance.GetFirmwareType(ref firmwareType))
            {
                return firmwareType switch
                {
                    IKernel32NativeMethods.FirmwareType.FirmwareTypeBios => BiosType.Legacy,
                    IKernel32NativeMethods.FirmwareType.FirmwareTypeUefi => BiosType.Uefi,
                    _ => BiosType.Unknown
                };
            }

            return BiosType.Unknown;
        }

        /// <summary>
        /// The two drive arguments are compared with bare letters such as "C", as produced by the
        /// drive-letter regex and by the volume factory's colon trimming, so a value like "C:"
        /// finds no match.
        /// </summary>
        public static async Task<SystemSpec> GetSystemSpecAsync(
            IGpuAdapterRetriever gpuAdapterRetriever,
            string userAppDataFolderDrive,
            string installFolderDrive)
        {
            // Runs on a worker thread so GPU enumeration overlaps with the WMI calls below. Any
            // exception becomes an empty array, so the later await never throws.
            var graphicsCardsTask = Task.Run(async () =>
            {
                try
                {
                    _log.Info("Calling IGpuAdapterRetriever.GetAsync()");
                    return await gpuAdapterRetriever.GetAsync();
                }
                catch (Exception e)
                {
                    _log.Error($"could not fetch gpu adapters: {e:full}");
                    return Array.Empty<GpuAdapter>();
                }
            });

            _log.Info("Calling GetOperatingSystem()");
            var os = GetOperatingSystem();
            _log.Info("Calling GetComputerSystemEntryFromWmi()");
            var computerSystemEntry = GetComputerSystemEntryFromWmi();
            _log.Info("Calling GetCpuEntriesFromWmi()");
            var cpuEntries = GetCpuEntriesFromWmi();
            _log.Info("Calling GetDiskEntriesFromWmi()");
            var diskEntries = GetDiskEntriesFromWmi();
            _log.Info("Calling GetDiskVolumeEntriesFromWmi()");
            var diskVolumeEntries = GetDiskVolumeEntriesFromWmi();
            _log.Info("Calling GetMotherboardEntryFromWmi()");
            // The success flag is ignored; a null motherboardEntry is handled later with
            // null-conditional access.
            TryGetMotherboardEntryFromWmi(out var motherboardEntry);
            _log.Info("Calling GetBiosEntryFromWmi()");
            var biosEntry = GetBiosEntryFromWmi();
            _log.Info("Calling GetBiosType()");
            var biosType = GetBiosType();
            var ramSizeMb = GetRamSizeMb();
            var isWhpxPresent = IsWhpxPresent();

            // Only the first processor row is used; with none, a blank CpuEntry is passed, and its
            // unset core counts later default to 1.
            return GetSystemSpec(
                os,
                computerSystemEntry,
                cpuEntries.FirstOrDefault() ?? new CpuEntry(),
                userAppDataFolderDrive,
                installFolderDrive,
                diskEntries,
                diskVolumeEntries,
                await graphicsCardsTask,
                motherboardEntry,
                biosEntry,
                biosType,
                ramSizeMb,
                isWhpxPresent);
        }

        /// <summary>
        /// Assembles the final spec from facts already gathered; its only further system query is
        /// the current user's identity for the admin check.
        /// </summary>
        public static SystemSpec GetSystemSpec(
            OperatingSystem os,
            ComputerSystem computerSystem,
            CpuEntry cpu,
            string userAppDataFolderDrive,
            string installFolderDrive,
            IEnumerable<DiskEntry> diskEntries,
            IEnumerable<DiskVolumeEntry> diskVolumeEntries,
            IEnumerable<GpuAdapter> gpuAdapters,
            MotherboardEntry? motherboardEntry,
            BiosEntry? biosEntry,
            BiosType biosType,
            int ramSizeMb,
            TriState isWhpxPresent)
        {
            // With MajorVersion 10, MinorVersion 0 and Build 22631, the text reads "<ProductName>
            // 64-bit (10.0,Build 22631) (<BuildLab>)".
            var osArch = os.Is64Bit ? "64" : "32";
            var osVersion = $"{os.ProductName} {osArch}-bit ({os.MajorVersion}.{os.MinorVersion}," +
                            $"Build {os.Build}) ({os.BuildLab})";

            // MaxClockSpeedMhz 3600 gives "~3.6GHz", and an unset speed gives "~0.0GHz".
            // Interpolation uses the current culture, so the decimal separator may be a comma.
            var cpuDesc = $"{cpu.CpuVersion} ({cpu.NumLogicalProcessors} CPUs), ~{cpu.MaxClockSpeedMhz / 1000.0:0.0}GHz";
            var diskEntryArray = diskEntries.ToArray();
            var userAppDataFolderDriveType = GetDriveType(userAppDataFolderDrive, diskEntryArray);
            var installFolderDriveType = GetDriveType(installFolderDrive, diskEntryArray);
            // Takes whichever of the two drive types has the lower enum value; when both drives
            // are the same kind the value is unchanged.
            var slowestDriveType = userAppDataFolderDriveType < installFolderDriveType ? userAppDataFolderDriveType : installFolderDriveType;

            long userAppDataFolderDriveFreeSpaceMB;
            // Single throws when no volume, or more than one, has this letter, and free space then
            // falls back to 0. Division truncates: 53,687,091,200 bytes gives 51200 MB.
            try
            {
                userAppDataFolderDriveFreeSpaceMB =
                    (long)diskVolumeEntries.Single(v => v.DriveLetter == userAppDataFolderDrive).FreeSpace / 1024 / 1024;
            }
            catch (Exception ex)
            {
                _log.Warn($"Error getting DiskVolumeEntry for drive {userAppDataFolderDrive}: {ex.Message}");
                userAppDataFolderDriveFreeSpaceMB = 0;
            }

            _log.Info("GetSystemSpecAsync: Calling WindowsIdentity.GetCurrent()");
            // The using declaration disposes the identity when the method returns, after the
            // claims below have been read.
            using var identity = WindowsIdentity.GetCurrent();

            _log.Info("GetSystemSpecAsync: Calling WindowsPrincipal(identity)()");
            // A substring test across the enabled group claims only: under UAC a non-elevated
            // administrator holds that SID as a deny-only claim, which does not count.
            bool isCurrentUserAdmin = new WindowsPrincipal(identity).UserClaims
                .Where(p => p.Type == ClaimTypes.GroupSid)
                .Any(p => p.Value.Contains("S-1-5-32-544"));  // S-1-5-32-544 = Administrators' SID

            // Each adapter from the GPU retriever becomes one display card spec, keeping the
            // retriever's order.
            var displayCardSpecs = gpuAdapters.Select(g => new DisplayCardSpec(g)).ToList();

            // Missing text fields become empty strings. Core and logical-processor counts default
            // to 1 when the CPU row never set them, and Convert.ToInt32 throws on a count above
            // int.MaxValue.
            var spec = new SystemSpec(
                os,
                osVersion,
                computerSystem.Manufacturer ?? "",
                computerSystem.Model ?? "",
                motherboardEntry?.Manufacturer ?? "",
                motherboardEntry?.Product ?? "",
                biosEntry.Manufacturer ?? "",
                biosEntry.SmBiosVersion ?? "",
                biosEntry.Versions?.ToList(),
                biosType,
                cpu.CpuManufacturer,
                cpuDesc,
                cpu.ProcessorId,
                Convert.ToInt32(cpu.HasNumCores ? cpu.NumCores : 1u),
                Convert.ToInt32(cpu.HasNumLogicalProcessors ? cpu.NumLogicalProcessors : 1u),
                ramSizeMb,
                cpu.IsVirtualizationEnabled == TriState.Yes,
                cpu.HasSecondLevelAddressTranslation == TriState.Yes,
                isWhpxPresent == TriState.Yes,
                slowestDriveType,
                userAppDataFolderDriveFreeSpaceMB,
                isCurrentUserAdmin,
                displayCardSpecs);

            // One multi-part log line listing every summary field, for diagnosing compatibility
            // decisions from logs.
            _log.Info("GetSystemSpecAsync: Returning result:",
                $"\n\tOsVersion: {spec.OsVersion}",
                $"\n\tSystemManufacturer: {spec.SystemManufacturer}",
                $"\n\tSystemModel: {spec.SystemModel}",
                $"\n\tMotherboardManufacturer: {spec.MotherboardManufacturer}",
                $"\n\tMotherboardModel: {spec.MotherboardModel}",
                $"\n\tBiosVendor: {spec.BiosVendor}",
                $"\n\tBiosDefaultVersion: {spec.BiosDefaultVersion}",
                $"\n\tBiosVersions: {string.Join(", ", spec.BiosVersions)}",
                $"\n\tMotherboardModel: {spec.MotherboardModel}",
                $"\n\tCpuManufacturer: {spec.CpuManufacturer}",
                $"\n\tProcessor: {spec.Processor}",
                $"\n\tProcessorId: {spec.ProcessorId:X}",
                $"\n\tNumPhysicalCores: {spec.NumPhysicalCores}",
                $"\n\tNumLogicalCores: {spec.NumLogicalCores}",
                $"\n\tSystemMemoryMb: {spec.SystemMemoryMb}",
                $"\n\tSystemVirtualizationEnabled: {spec.SystemVirtualizationEnabled}",
                $"\n\tVirtualizationEnabled: {spec.VirtualizationEnabled}",
                $"\n\tHasSecondLevelAddressTranslation: {spec.HasSecondLevelAddressTranslation}",
                $"\n\tHyperVEnabled: {spec.HyperVEnabled}",
                $"\n\tSlowestDriveType: {spec.SlowestDriveType}",
                $"\n\tuserAppDataFolderDriveFreeSpaceMb: {spec.UserAppDataFolderDriveFreeSpaceMb}",
                $"\n\tIsAdministrator: {spec.IsAdministrator}",
                $"\n\tNum CardSpecs: {spec.CardSpecs.Count}"
                );

            // Each display card is logged separately; a missing cab file path prints as N/A.
            foreach (DisplayCardSpec item in spec.CardSpecs)
            {
                _log.Info("GetSystemSpecAsync: DisplayCardSpec:",
                    $"\n\tAdapterLuid: {item.AdapterLuid}",
                    $"\n\tName: {item.Name}",
                    $"\n\tManufacturer: {item.Manufacturer}",
                    $"\n\tDedicatedSystemMemoryMb: {item.DedicatedSystemMemoryMb}",
                    $"\n\tDedicatedVideoMemoryMb: {item.DedicatedVideoMemoryMb}",
                    $"\n\tDriverVersion: {item.DriverVersion}",
                    $"\n\tDeviceId: {item.DeviceId}",
                    $"\n\tVendorId: {item.VendorId}",
                    $"\n\tIsIntegrated: {item.IsIntegrated}",
                    $"\n\tSupportsVulkan: {item.SupportsVulkan}",
                    $"\n\tDriverTooOldForVulkan: {item.DriverTooOldForVulkan}",
                    $"\n\tNexusCabFilePath: {item.NexusCabFile ?? "N/A"}");
            }

            return spec;
        }

        /// <summary>
        /// Single throws when no disk, or more than one, lists this letter, and the result is then
        /// Unknown. SCM media and any unlisted media type also map to Unknown.
        /// </summary>
        private static DriveType GetDriveType(string driveLetter, DiskEntry[] diskEntries)
        {
            try
            {
                return diskEntries.Single(d => d.DriveLetters.Contains(driveLetter)).Media switch
                {
                    MediaType.Ssd => DriveType.Ssd,
                    MediaType.Hdd => DriveType.Hdd,
                    MediaType.Scm => DriveType.Unknown,
                    _ => DriveType.Unknown
                };
            }
            catch (Exception ex)
            {
                _log.Warn($"Error getting DiskEntry for drive {driveLetter}: {ex.Message}");
                return DriveType.Unknown;
            }
        }

        /// <summary>
        /// Reads HwSchMode from ControlSet001 through the 64-bit registry view, defaulting to 0
        /// when absent. Only the value 2 counts as enabled, and any read error gives false.
        /// </summary>
        public static bool GetHwGpuSchedulerEnabled()
        {
            try
            {
                const string regkey = @"SYSTEM\ControlSet001\Control\GraphicsDrivers";
                const string value = "HwSchMode";
                return RegistryUtil.GetRegistryInt(
                    regkey,
                    value,
                    0,
                    RegistryHive.LocalMachine,
                    RegistryView.Registry64) == 2;
            }
            catch (Exception e)
            {
                _log.Warn($"Failed to retrieve HW GPU scheduler status. {e:full}");
                return false;
            }
        }

        /// <summary>
        /// Every listed feature bit of CPUID leaf 1 must be set. When given, injectedEcx and
        /// injectedEdx replace the real register values, but GetCpuid is still called, so the
        /// library must work even then.
        /// </summary>
        public static bool IsMinimalCpuFeaturesSupported(IHardwareCompatibilityLib hardwareCompatibilityLib,
            uint? injectedEcx = null, uint? injectedEdx = null)
        {
            try
            {
                // Each tuple pairs a feature name for the log with its bit position in the
                // register.
                var reqEdxBits = new List<(string, int)>
                {
                    ("SSE2", 26)
                };
                var reqEcxBits = new List<(string, int)>
                {
                    ("SSE3", 0),
                    ("SSSE3", 9),
                    ("SSE4.1", 19),
                    ("SSE4.2", 20),
                    ("POPCNT", 23)
                };

                var leaf1 = hardwareCompatibilityLib.GetCpuid(1u);
                var ecx = injectedEcx ?? leaf1.Ecx;
                var edx = injectedEdx ?? leaf1.Edx;

                List<string> result = new List<string>();
                result.AddRange(ValidateBits(ecx, reqEcxBits));
                result.AddRange(ValidateBits(edx, reqEdxBits));

                // Any cleared bit fails the check, and the names are logged together; an ECX value
                // with only bit 20 clear logs "SSE4.2".
                if (result.Any())
                {
                    _log.Error($"CPU does not support required bits: {string.Join(",",result)}");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                _log.Warn($"Failed to check minimal CPU features. {e:full}");
                return false;
            }
        }

        /// <summary>
        /// Widens the register and shifts 1 as a ulong, then keeps the names whose bit is zero.
        /// Register 0x1 checked against SSE3 at 0 and SSSE3 at 9 yields only "SSSE3". The result is
        /// evaluated lazily, on enumeration.
        /// </summary>
        static IEnumerable<string> ValidateBits(uint register, IList<(string,int)> bits)
        {
            return bits.Where(item => (register & (1ul << item.Item2)) == 0ul).Select(item => item.Item1);
        }

        /// <summary>
        /// Only ECX bit 25 is required here. Unlike the minimal check, a missing bit is logged at
        /// Info level, and any exception gives false.
        /// </summary>
        public static bool IsVmSnapshottingSupported(IHardwareCompatibilityLib hardwareCompatibilityLib,
            uint? injectedEcx = null)
        {
            try
            {
                var reqEcxBits = new List<(string Name, int BitPos)>
                {
                    ("AESNI", 25)
                };
                var leaf1 = hardwareCompatibilityLib.GetCpuid(1u);
                var ecx = injectedEcx ?? leaf1.Ecx;
                List<string> result = new List<string>();
                result.AddRange(ValidateBits(ecx,reqEcxBits));

                if (result.Any())
                {
                    _log.Info($"CPU does not support bits required by snapshotting: ", $"{string.Join(",",result)}");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                _log.Warn($"Failed to check VM snapshotting support. {e:full}");
                return false;
            }
        }

        /// <summary>
        /// Looks for AvastSvc.exe or AVGSvc.exe running in session 0. Each version is read from its
        /// 64-bit registry key only when that process was found; otherwise the version field stays
        /// unset.
        /// </summary>
        public static IncompatibleSoftware GetIncompatibleSoftware()
        {
            try
            {
                var avast = GetManagementObjects(
                    @"SELECT * FROM Win32_Process WHERE SessionId=0 AND Name='AvastSvc.exe'")
                    .Any();

                var avg = GetManagementObjects(
                    @"SELECT * FROM Win32_Process WHERE SessionId=0 AND Name='AVGSvc.exe'")
                    .Any();

                var result = new IncompatibleSoftware();

                if (avast)
                {
                    try
                    {
                        // Version.Parse then ToString normalizes the text. The "0.0" default for a
                        // missing value parses to "0.0"; non-numeric text throws, is logged, and
                        // leaves the field unset.
                        result.AvastVersion = Version.Parse(
                            RegistryUtil.GetRegistryString(
                            @"SOFTWARE\Avast Software\Avast",
                            "Version",
                            "0.0",
                            RegistryHive.LocalMachine,
                            RegistryView.Registry64)).ToString();
                    }
                    catch (Exception ex)
                    {
                        _log.Warn($"Error decoding Avast version: {ex.Message}");
                    }
                }

                if (avg)
                {
                    try
                    {
                        // Same parsing as the first version read; a failure here leaves only the
                        // second version unset and does not affect the first result.
                        result.AvgVersion = Version.Parse(
                            RegistryUtil.GetRegistryString(
                            @"SOFTWARE\AVG\Antivirus",
                            "Version",
                            "0.0",
                            RegistryHive.LocalMachine,
                            RegistryView.Registry64)).ToString();
                    }
                    catch (Exception ex)
                    {
                        _log.Warn($"Error decoding AVG version: {ex.Message}");
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                _log.Warn($"Failed to retrieve incompatible software information. {e:full}");
                return new IncompatibleSoftware();
            }
        }

        /// <summary>
        /// The query-only searcher uses the default local WMI namespace. Cast is deferred, so
        /// objects are read when callers enumerate; callers call ToList, ToLookup, ToDictionary or
        /// Any inside their try blocks, so read errors are caught there.
        /// The searcher and its results are disposed when the enumeration ends.
        /// </summary>
        static IEnumerable<ManagementObject> GetManagementObjects(string queryString)
        {
            using var searcher = new ManagementObjectSearcher(queryString);
            using var results = searcher.Get();
            foreach (var managementObject in results.Cast<ManagementObject>())
            {
                yield return managementObject;
            }
        }

        /// <summary>
        /// Same as the overload above, but runs in an explicit namespace, as the storage query
        /// needs.
        /// </summary>
        static IEnumerable<ManagementObject> GetManagementObjects(string scope, string queryString)
        {
            using var searcher = new ManagementObjectSearcher(scope, queryString);
            using var results = searcher.Get();
            foreach (var managementObject in results.Cast<ManagementObject>())
            {
                yield return managementObject;
            }
        }

        /// <summary>
        /// Returns null unless the regex matches exactly once. Groups also counts the whole match,
        /// so a pattern with one capture group has a count of 2. A null input makes Matches throw,
        /// and the error reaches the disk getter's catch.
        /// </summary>
        static string? SingleCapture(Regex regex, object input)
        {
            var matches = regex.Matches((string)input);
            if (matches.Count != 1)
            {
                return null;
            }

            var groups = matches[0].Groups;
            if (groups.Count != 2)
            {
                return null;
            }

            return groups[1].Value;
        }

        /// <summary>
        /// Copies every property name and value of a WMI object. A null object yields an empty
        /// dictionary, so callers can still read from it.
        /// </summary>
        private static IReadOnlyDictionary<string, object> GetKeyValuePairs(
            this ManagementBaseObject managementBaseObject)
        {
            var keyValuePairs = new Dictionary<string, object>();
            if (managementBaseObject == null)
            {
                return keyValuePairs;
            }

            foreach (var property in managementBaseObject.Properties)
            {
                keyValuePairs[property.Name] = property.Value;
            }

            return keyValuePairs;
        }

        /// <summary>
        /// Leaves the entry unchanged when the dictionary is null, the key is absent, or the value
        /// is null. (T)value is an unboxing cast, so T must match the WMI value's exact type: a
        /// boxed uint read as ulong throws InvalidCastException, which empties the whole list in
        /// the calling getter.
        /// </summary>
        private static void Set<T>(
            IReadOnlyDictionary<string, object>? properties,
            string propertyName,
            Setter<T> setter)
        {
            if (properties == null || !properties.TryGetValue(propertyName, out var value) ||
                value == null)
            {
                return;
            }

            setter((T)value);
        }

        /// <summary>
        /// BIOSVersion arrives as a string array, and every element is appended to the entry's
        /// Versions list.
        /// </summary>
        public static BiosEntry CreateBiosEntry(ManagementObject wmiObject)
        {
            var properties = Require.NotNull(wmiObject).GetKeyValuePairs();
            var entry = new BiosEntry();
            Set<string>(properties, "Manufacturer", v => entry.Manufacturer = v);
            Set<string>(properties, "Version", v => entry.DefaultVersion = v);
            Set<string>(properties, "SMBIOSBIOSVersion", v => entry.SmBiosVersion = v);
            Set<string[]>(properties, "BIOSVersion", v => entry.Versions = v);

            return entry;
        }

        /// <summary>
        /// Merges device fields from the sound-device row with driver fields from the matching
        /// signed-driver row. Both objects must be non-null, so the caller passes a new
        /// ManagementClass when no driver row exists.
        /// </summary>
        public static AudioDeviceEntry CreateAudioDeviceEntry(ManagementObject audioWmiObject,
            ManagementObject driverWmiObject)
        {
            var audioProps = Require.NotNull(audioWmiObject).GetKeyValuePairs();
            var driverProps = Require.NotNull(driverWmiObject).GetKeyValuePairs();
            var entry = new AudioDeviceEntry();
            Set<string>(audioProps, "Manufacturer", v => entry.DeviceManufacturer = v);
            Set<string>(audioProps, "Name", v => entry.DeviceName = v);
            Set<string>(audioProps, "Status", v => entry.Status = v);
            Set<string>(driverProps, "DriverName", v => entry.DriverName = v);
            Set<string>(driverProps, "DriverVersion", v => entry.DriverVersion = v);
            Set<string>(driverProps, "DriverProviderName", v => entry.DriverProviderName = v);
            Set<ushort>(audioProps, "StatusInfo", v => entry.StatusInfo = v);
            Set<uint>(audioProps, "ConfigManagerErrorCode", v => entry.ConfigManagerErrorCode = v);

            return entry;
        }

        /// <summary>
        /// AutomaticManagedPagefile sets a Yes or No value only when WMI supplies it; otherwise the
        /// entry keeps its default, which GetPageFileState treats as not automatic.
        /// </summary>
        public static ComputerSystem CreateComputerSystem(ManagementObject wmiObject)
        {
            var properties = Require.NotNull(wmiObject).GetKeyValuePairs();
            var entry = new ComputerSystem();
            Set<string>(properties, "Manufacturer", v => entry.Manufacturer = v);
            Set<string>(properties, "Model", v => entry.Model = v);
            Set<bool>(properties, "AutomaticManagedPagefile", v => entry.AutomaticManagedPageFile = ToTriState(v));

            return entry;
        }

        /// <summary>
        /// Fills the entry from one processor row, then derives the manufacturer enum and the
        /// processor id, family and model from raw strings.
        /// </summary>
        public static CpuEntry CreateCpuEntry(ManagementObject wmiObject)
        {
            var properties = Require.NotNull(wmiObject).GetKeyValuePairs();
            var entry = new CpuEntry();
            Set<string>(properties, "Manufacturer",
                v => entry.CpuManufacturerString = v);
            Set<string>(properties, "Name",
                v => entry.CpuVersion = v.Trim());
            Set<uint>(properties, "NumberOfCores",
                v => entry.NumCores = v);
            Set<uint>(
                properties, "NumberOfLogicalProcessors", v => entry.NumLogicalProcessors = v);
            Set<uint>(properties, "CurrentClockSpeed",
                v => entry.CurrentClockSpeedMhz = v);
            Set<uint>(
                properties, "MaxClockSpeed", v => entry.MaxClockSpeedMhz = v);
            Set<bool>(properties, "VirtualizationFirmwareEnabled",
                v => entry.IsVirtualizationEnabled = ToTriState(v));
            Set<bool>(properties, "SecondLevelAddressTranslationExtensions",
                v => entry.HasSecondLevelAddressTranslation = ToTriState(v));

            // Runs after the Set calls because parsing needs the raw manufacturer string copied
            // above.
            entry.CpuManufacturer = CpuEntryUtil.ParseCpuManufacturer(entry.CpuManufacturerString);

            if (entry.CpuManufacturer == CpuManufacturer.Unknown)
            {
                _log.Error($"Found unrecognized CPU vendor: ${entry.CpuManufacturerString}");
            }

            // Starts empty so that a missing ProcessorId reaches the parser as an empty string,
            // fails, and only logs a warning.
            string processorIdString = "";
            Set<string>(properties, "ProcessorId",
                v => processorIdString = v);

            // On parse failure, ProcessorId, ProcessorFamily and ProcessorModel keep their
            // defaults.
            if (CpuEntryUtil.ParseProcessorId(processorIdString, out ulong processorId, out uint processorFamily, out uint processorModel))
            {
                entry.ProcessorId = processorId;
                entry.ProcessorFamily = processorFamily;
                entry.ProcessorModel = processorModel;
            }
            else
            {
                _log.Warn($"CpuEntry: failed to parse processorId {processorIdString} as hex");
            }

            return entry;
        }

        /// <summary>
        /// Builds one physical-disk entry and attaches its drive letters from the lookup. Disk "0"
        /// with lettered partitions C and D gets ["C","D"]; a disk with no lettered partition gets
        /// none, so GetDriveType cannot match it.
        /// </summary>
        public static DiskEntry CreateDiskEntry(
            ManagementObject wmiObject,
            ILookup<string, string> deviceIdToDriveLetters)
        {
            var properties = Require.NotNull(wmiObject).GetKeyValuePairs();
            var entry = new DiskEntry();
            Set<string>(properties, "FriendlyName", v => entry.Name = v);
            Set<ushort>(properties, "MediaType",
                v => entry.Media = DiskEntryUtil.ConvertToMediaType(v));
            Set<ushort>(properties, "BusType",
                v => entry.Bus = DiskEntryUtil.ConvertToBusType(v));
            Set<ulong>(properties, "Size", v => entry.DiskSizeBytes = v);
            Set<string>(properties, "DeviceId", v => entry.DeviceId = v);
            if (!string.IsNullOrEmpty(entry.DeviceId) && deviceIdToDriveLetters != null &&
                deviceIdToDriveLetters.Contains(entry.DeviceId))
            {
                entry.DriveLetters = deviceIdToDriveLetters[entry.DeviceId].ToList();
            }

            return entry;
        }

        /// <summary>
        /// DriveLetter "C:" is stored as "C" to match the bare letters used elsewhere; volumes
        /// without a letter keep the default.
        /// </summary>
        public static DiskVolumeEntry CreateDiskVolumeEntry(ManagementObject wmiObject)
        {
            var properties = Require.NotNull(wmiObject).GetKeyValuePairs();
            var entry = new DiskVolumeEntry();
            Set<string>(properties, "DriveLetter", v => entry.DriveLetter = v.TrimEnd(':'));
            Set<string>(properties, "DeviceID", v => entry.DeviceId = v);
            Set<string>(properties, "FileSystem", v => entry.FileSystem = v);
            Set<ulong>(properties, "Capacity", v => entry.Capacity = v);
            Set<ulong>(properties, "FreeSpace", v => entry.FreeSpace = v);

            return entry;
        }

        /// <summary>
        /// Null-checks the dictionary rather than the object, and GetKeyValuePairs returns an empty
        /// dictionary for null, so a null object yields a blank entry here instead of throwing.
        /// </summary>
        public static MemoryEntry CreateMemoryEntry(ManagementObject wmiObject)
        {
            var properties = Require.NotNull(GetKeyValuePairs(wmiObject));
            var entry = new MemoryEntry();
            Set<string>(properties, "PartNumber", v => entry.PartNumber = v);
            Set<uint>(properties, "ConfiguredClockSpeed",
                v => entry.ConfiguredClockSpeed = v);
            Set<ulong>(properties, "Capacity", v => entry.CapacityBytes = v);

            return entry;
        }

        /// <summary>
        /// Both fields stay unset when WMI omits them; GetSystemSpec then substitutes empty
        /// strings.
        /// </summary>
        public static MotherboardEntry CreateMotherboardEntry(
            ManagementObject wmiObject)
        {
            var properties = Require.NotNull(wmiObject).GetKeyValuePairs();
            var entry = new MotherboardEntry();
            Set<string>(properties, "Manufacturer", v => entry.Manufacturer = v);
            Set<string>(properties, "Product", v => entry.Product = v);

            return entry;
        }

        /// <summary>
        /// Fills the name and the initial and maximum sizes from one page file setting row for
        /// CreatePageFileState.
        /// </summary>
        public static PageFileSettingEntry CreatePageFileSettingEntry(
            ManagementObject wmiObject)
        {
            var properties = Require.NotNull(wmiObject).GetKeyValuePairs();
            var entry = new PageFileSettingEntry();
            Set<string>(properties, "Name", v => entry.Name = v);
            Set<uint>(properties, "InitialSize", v => entry.InitialSizeMb = v);
            Set<uint>(properties, "MaximumSize", v => entry.MaximumSizeMb = v);

            return entry;
        }

        /// <summary>
        /// Reads basic adapter fields, then parses vendor and device numbers from fixed offsets of
        /// PNPDeviceID; when that ID is null or empty, the numbers stay unset.
        /// </summary>
        public static GpuEntry CreateGpuEntry(ManagementObject wmiObject)
        {
            var properties = Require.NotNull(wmiObject).GetKeyValuePairs();
            var entry = new GpuEntry();
            Set<string>(properties, "Name", v => entry.Name = v);
            Set<string>(properties, "DriverVersion", v => entry.DriverVersion = v);
            Set<uint>(properties, "AdapterRAM", v => entry.AdapterRamBytes = v);
            Set<string>(properties, "AdapterCompatibility", v => entry.Manufacturer = v);

            string? pnpDeviceId = null;
            Set<string>(properties, "PNPDeviceID", v => pnpDeviceId = v);

            if (string.IsNullOrEmpty(pnpDeviceId))
            {
                return entry;
            }

            // Takes the four characters starting at index 8 as hex: "PCI\VEN_ABCD&DEV_1234&..."
            // gives 0xABCD, which is 43981. The length test guarantees those characters exist, and
            // non-hex text leaves VendorId unset.
            if (pnpDeviceId?.Length > 12)
            {
                if (uint.TryParse(pnpDeviceId.Remove(0, 8).Remove(4),
                    System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out uint vendorId))
                {
                    entry.VendorId = vendorId;
                }
            }

            // Takes the four characters starting at index 17: in the same example, "1234" gives
            // 0x1234, which is 4660. A length above 21 guarantees index 20 exists.
            if (pnpDeviceId?.Length > 21)
            {
                if (uint.TryParse(pnpDeviceId.Remove(0, 17).Remove(4),
                    System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out uint deviceId))
                {
                    entry.DeviceId = deviceId;
                }
            }

            return entry;
        }
    }
}
