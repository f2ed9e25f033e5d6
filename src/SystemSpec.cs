/*
 * Describes a machine's operating system and hardware as an immutable record. The firmware variable
 * that holds a board's virtualization setting is looked up in VirtualizationDatabase.
 */
using Google.Play.Games.Logging;
using System;
using System.Collections.Generic;
using System.Management;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// Record equality compares every member. The collection members are compared by reference, not
    /// by their contents.
    /// </summary>
    public partial record SystemSpec(
        OperatingSystem OperatingSystem,
        string OsVersion,
        string SystemManufacturer,
        string SystemModel,
        string MotherboardManufacturer,
        string MotherboardModel,
        string BiosVendor,
        string BiosDefaultVersion,
        IEnumerable<string> BiosVersions,
        BiosType SystemBiosType,
        CpuManufacturer CpuManufacturer,
        string Processor,
        ulong? ProcessorId,
        int NumPhysicalCores,
        int NumLogicalCores,
        int SystemMemoryMb,
        bool SystemVirtualizationEnabled,
        bool HasSecondLevelAddressTranslation,
        bool HyperVEnabled,
        DriveType SlowestDriveType,
        long UserAppDataFolderDriveFreeSpaceMb,
        bool IsAdministrator,
        IList<DisplayCardSpec> CardSpecs)
    {
        /// <summary>
        /// True if either source reports virtualization. For example, SystemVirtualizationEnabled
        /// false and HyperVEnabled true gives true.
        /// </summary>
        public bool VirtualizationEnabled => SystemVirtualizationEnabled || HyperVEnabled;
    }
}
