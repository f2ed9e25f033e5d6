using System.Collections.Generic;

namespace Google.Draroro.HardwareInfo
{
    public class SystemSpec
    {
        public SystemSpec(
            OperatingSystem os,
            string osVersion,
            string systemManufacturer,
            string systemModel,
            string motherboardManufacturer,
            string motherboardModel,
            string biosVendor,
            string biosDefaultVersion,
            List<string> biosVersions,
            BiosType biosType,
            string processor,
            ulong? processorId,
            int numPhysicalCores,
            int numLogicalCores,
            int systemMemoryMb,
            bool virtualizationEnabled,
            bool hasSecondLevelAddressTranslation,
            bool hyperVEnabled,
            DriveType cDriveType,
            long cFreeDriveSpaceMb,
            bool isAdministrator,
            List<DisplayCardSpec> cardSpecs)
        {
            OperatingSystem = os;
            OsVersion = osVersion;
            SystemManufacturer = systemManufacturer;
            SystemModel = systemModel;
            MotherboardManufacturer = motherboardManufacturer;
            MotherboardModel = motherboardModel;
            BiosVendor = biosVendor;
            BiosDefaultVersion = biosDefaultVersion;
            BiosVersions = biosVersions;
            SystemBiosType = biosType;
            Processor = processor;
            ProcessorId = processorId;
            NumPhysicalCores = numPhysicalCores;
            NumLogicalCores = numLogicalCores;
            SystemMemoryMb = systemMemoryMb;
            SystemVirtualizationEnabled = virtualizationEnabled;
            VirtualizationEnabled = virtualizationEnabled || hyperVEnabled;
            HasSecondLevelAddressTranslation = hasSecondLevelAddressTranslation;
            HyperVEnabled = hyperVEnabled;
            CDriveType = cDriveType;
            CFreeDriveSpaceMb = cFreeDriveSpaceMb;
            IsAdministrator = isAdministrator;
            CardSpecs = cardSpecs;
        }

        public OperatingSystem OperatingSystem { get; }
        public string OsVersion { get; }
        public string SystemManufacturer { get; }
        public string SystemModel { get; }
        public string MotherboardManufacturer { get; }
        public string MotherboardModel { get; }
        public string BiosVendor { get; }
        public string BiosDefaultVersion { get; }
        public List<string> BiosVersions { get; }
        public BiosType SystemBiosType { get; }
        public string Processor { get; }
        public ulong? ProcessorId { get; }
        public int NumPhysicalCores { get; }
        public int NumLogicalCores { get; }
        public int SystemMemoryMb { get; }
        public bool SystemVirtualizationEnabled { get; }
        public bool VirtualizationEnabled { get; }
        public bool HasSecondLevelAddressTranslation { get; }
        public bool HyperVEnabled { get; }
        public DriveType CDriveType { get; }
        public long CFreeDriveSpaceMb { get; }
        public bool IsAdministrator { get; }
        public IReadOnlyList<DisplayCardSpec> CardSpecs { get; }
    }
}
