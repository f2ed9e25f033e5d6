/*
 * Turns property bags from system management query results into immutable records for audio
 * devices and their drivers, the BIOS, the computer system, physical disks, volumes and graphics
 * adapters. Each constructor reads named keys through GetOrNull and casts the boxed values, so a
 * null bag leaves every field null or default. DiskEntry also takes a lookup from device id to
 * drive letters, built elsewhere, so each disk can list its letters. Raw disk media and bus codes
 * are mapped to enums that serialize to JSON as names.
 */
using Google.Draroro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Google.Draroro.HardwareInfo
{
    public class AudioDeviceEntry
    {
        public AudioDeviceEntry()
        {
        }

        /// <summary>
        /// The device and its driver come from two separate bags, and either may be null on its
        /// own, which leaves only that half of the properties null.
        /// </summary>
        public AudioDeviceEntry(
            IReadOnlyDictionary<string, object>? audioInformation,
            IReadOnlyDictionary<string, object>? driverEntry)
        {
            DeviceManufacturer = (string?)audioInformation?.GetOrNull("Manufacturer");
            DeviceName = (string?)audioInformation?.GetOrNull("Name");
            Status = (string?)audioInformation?.GetOrNull("Status");
            // Unboxing to ushort? or uint? needs the boxed value to be exactly that type or null,
            // so a boxed int here would throw InvalidCastException rather than convert.
            StatusInfo = (ushort?)audioInformation?.GetOrNull("StatusInfo");
            ConfigManagerErrorCode = (uint?)audioInformation?.GetOrNull("ConfigManagerErrorCode");

            DriverName = (string?)driverEntry?.GetOrNull("DriverName");
            DriverVersion = (string?)driverEntry?.GetOrNull("DriverVersion");
            DriverProviderName = (string?)driverEntry?.GetOrNull("DriverProviderName");
        }

        public string? DeviceManufacturer { get; set; }

        public string? DeviceName { get; set; }

        public string? Status { get; set; }

        public ushort? StatusInfo { get; set; }

        public uint? ConfigManagerErrorCode { get; set; }

        public string? DriverName { get; set; }

        public string? DriverVersion { get; set; }

        public string? DriverProviderName { get; set; }
    }

    public class BiosEntry
    {
        public BiosEntry()
        {
        }

        public BiosEntry(IReadOnlyDictionary<string, object>? bios)
        {
            Manufacturer = (string)bios?.GetOrNull("Manufacturer");

            DefaultVersion = (string)bios?.GetOrNull("Version");
            SmBiosVersion = (string)bios?.GetOrNull("SMBIOSBIOSVersion");
            // BIOSVersion holds several strings, so the value must be a string array for this cast
            // to succeed.
            Versions = (string[])bios?.GetOrNull("BIOSVersion");
        }

        public string? Manufacturer { get; set; }

        public string? DefaultVersion { get; set; }

        public string? SmBiosVersion { get; set; }

        public string[]? Versions { get; set; }
    }

    public class ComputerSystem
    {
        public ComputerSystem()
        {
        }

        public ComputerSystem(IReadOnlyDictionary<string, object>? computerSystem)
        {
            Manufacturer = (string?)computerSystem?.GetOrNull("Manufacturer");
            Model = (string?)computerSystem?.GetOrNull("Model");

            // A null bag passes a null bool into Retriever.ToTriState, which decides the stored
            // state.
            AutomaticManagedPageFile = Retriever.ToTriState((bool?)computerSystem?.GetOrNull("AutomaticManagedPagefile"));
        }

        public string? Manufacturer { get; set; }

        public string? Model { get; set; }

        public TriState AutomaticManagedPageFile { get; set; }
    }

    /// <summary>
    /// Object capturing all disk-level information.
    /// </summary>
    public class DiskEntry
    {
        public DiskEntry()
        {
            DriveLetters = new List<string>();
        }

        public DiskEntry(IReadOnlyDictionary<string, object>? physicalDisk, ILookup<string, string> deviceIdToDriveLetters)
        {
            Name = (string?)physicalDisk?.GetOrNull("FriendlyName");

            // Raw codes become enums through the switches below: for example, a MediaType of 4
            // gives Ssd, while 0 or a missing bag gives Unknown.
            Media = ConvertToMediaType((ushort?)physicalDisk?.GetOrNull("MediaType"));
            Bus = ConvertToBusType((ushort?)physicalDisk?.GetOrNull("BusType"));

            DiskSizeBytes = (ulong?)physicalDisk?.GetOrNull("Size");

            DeviceId = (string?)physicalDisk?.GetOrNull("DeviceId");
            // The list is empty when DeviceId is null or empty, the lookup is null, or the lookup
            // has no such key. Otherwise the letters are copied into a new list, so a device id
            // mapped to "C" and "D" yields both.
            DriveLetters = !string.IsNullOrEmpty(DeviceId) && deviceIdToDriveLetters != null && deviceIdToDriveLetters.Contains(DeviceId) ? deviceIdToDriveLetters[DeviceId].ToList() : new List<string>();
        }

        public static MediaType ConvertToMediaType(ushort? mediaType) => mediaType switch
        {
            3 => MediaType.Hdd,
            4 => MediaType.Ssd,
            5 => MediaType.Scm,
            _ => MediaType.Unknown
        };

        /// <summary>
        /// The enum's numbers stop matching the raw codes after Mmc (FileBackedVirtual is 14 in the
        /// enum but code 15 here), so values must go through this switch and never a plain cast.
        /// Code 0, code 14 and anything above 17 fall to Unknown.
        /// </summary>
        public static BusType ConvertToBusType(ushort? busType) => busType switch
        {
            1 => BusType.Scsi,
            2 => BusType.Atapi,
            3 => BusType.Ata,
            4 => BusType.Type1394,
            5 => BusType.Ssa,
            6 => BusType.FibreChannel,
            7 => BusType.Usb,
            8 => BusType.Raid,
            9 => BusType.Iscsi,
            10 => BusType.Sas,
            11 => BusType.Sata,
            12 => BusType.Sd,
            13 => BusType.Mmc,
            15 => BusType.FileBackedVirtual,
            16 => BusType.StorageSpaces,
            17 => BusType.Nvme,
            _ => BusType.Unknown
        };

        public string? Name { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum's name, such as "Ssd", instead of its number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MediaType Media { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public BusType Bus { get; set; }

        public ulong? DiskSizeBytes { get; set; }

        public string? DeviceId { get; set; }

        public IReadOnlyCollection<string> DriveLetters { get; set; }
    }

    public class DiskVolumeEntry
    {
        public DiskVolumeEntry()
        {
        }

        public DiskVolumeEntry(IReadOnlyDictionary<string, object>? win32Volume)
        {
            // Removes trailing colons, so "C:" is stored as "C". A null value stays null.
            DriveLetter = ((string?)win32Volume?.GetOrNull("DriveLetter"))?.TrimEnd(':');
            DeviceId = (string?)win32Volume?.GetOrNull("DeviceID");
            FileSystem = (string?)win32Volume?.GetOrNull("FileSystem");
            Capacity = (ulong?)win32Volume?.GetOrNull("Capacity");
            FreeSpace = (ulong?)win32Volume?.GetOrNull("FreeSpace");
        }

        public string? DriveLetter { get; set; }

        public string? DeviceId { get; set; }

        public string? FileSystem { get; set; }

        public ulong? Capacity { get; set; }

        public ulong? FreeSpace { get; set; }
    }

    /// <summary>
    /// Object capturing all GPU-level information.
    /// </summary>
    public class GpuEntry
    {
        public GpuEntry()
        {
        }

        public GpuEntry(
            IReadOnlyDictionary<string, object>? videoController)
        {
            Name = (string?)videoController?.GetOrNull("Name");
            DriverVersion = (string?)videoController?.GetOrNull("DriverVersion");
            // Stored as uint, so this field can hold at most 4294967295 bytes.
            AdapterRamBytes = (uint?)videoController?.GetOrNull("AdapterRAM");
            Manufacturer = (string?)videoController?.GetOrNull("AdapterCompatibility");
        }

        public string? Name { get; set; }

        public string? DriverVersion { get; set; }

        public uint? AdapterRamBytes { get; set; }

        public string? Manufacturer { get; set; }

        public uint VendorId { get; set; }

        public uint DeviceId { get; set; }
    }
}
