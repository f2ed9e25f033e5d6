/*
 * Describes a machine's operating system and hardware as an immutable record. Also maps known
 * motherboard and BIOS version pairs to the firmware variable, and the bit offset inside it, that
 * holds the virtualization setting. GetFirmwareVariable looks up the exact motherboard and BIOS
 * version strings and returns null for any pair not in the table. Every motherboard key has the
 * form "manufacturer:model", so callers must build their key the same way.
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
    public record SystemSpec(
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

    // Contains information to identify known hardware systems with defaults in virtualization support
    public static class VirtualizationDatabase
    {
        /// <summary>
        /// Keys are matched with the default ordinal, case-sensitive string comparison, so "1.80"
        /// and "1.8" are different versions.
        /// </summary>
        private const string MotherboardNameMsiMagB550MMortarWifi = "Micro-Star International Co., Ltd.:MAG B550M MORTAR WIFI (MS-7C94)";
        private const string BiosVersionMsiMagB550MMortarWifi = "1.80";

        private const string MotherboardNameAsusPrimeB450MA = "ASUSTeK COMPUTER INC.:PRIME B450M-A";
        private const string BiosVersionAsusPrimeB450MA = "3802";

        private const string MotherboardNameMsiB450MMortarMax = "Micro-Star International Co., Ltd.:B450M MORTAR MAX (MS-7B89)";
        /// <summary>
        /// Each BIOS version of a motherboard needs its own entry, because offsets can differ
        /// between versions.
        /// </summary>
        private const string BiosVersionB450MMortarMax2H0 = "2.H0";
        private const string BiosVersionB450MMortarMax2I1 = "2.I1";
        private const string BiosVersionB450MMortarMax2D2 = "2.D2";

        private const string MotherboardNameAsusTekPrimeH510ME = "ASUSTeK COMPUTER INC.:PRIME H510M-E";
        private const string BiosVersionAsusTekPrimeH510ME = "1601";

        private const string MotherboardNameAsusTekPrimeH510MK = "ASUSTeK COMPUTER INC.:PRIME H510M-K";
        /// <summary>
        /// Shares its version text with another board's constant. The key is the full pair, so the
        /// two entries don't clash.
        /// </summary>
        private const string BiosVersionAsusTekPrimeH510MK1601 = "1601";
        private const string BiosVersionAsusTekPrimeH510MK1203 = "1203";

        private const string MotherboardNameAsusTekPrimeA320MK = "ASUSTeK COMPUTER INC.:PRIME A320M-K";
        private const string BiosVersionAsusTekPrimeA320MK6042 = "6042";

        private const string MotherboardNameAsusTekPrimeEXA320MGAMING = "ASUSTeK COMPUTER INC.:EX-A320M-GAMING";
        private const string BiosVersionAsusTekPrimeEXA320MGAMING6042 = "6042";

        static readonly Logger _log = Logger.ForEnclosingType();

        /// <summary>
        /// A repeated key in this initializer throws when the type initializes, which makes every
        /// member of the class unusable.
        /// </summary>
        private static readonly Dictionary<(string, string), FirmwareVariable> _map = new Dictionary<(string, string), FirmwareVariable>
        {
            {(MotherboardNameMsiMagB550MMortarWifi, BiosVersionMsiMagB550MMortarWifi), new FirmwareVariable("Setup", Guid.Parse("EC87D643-EBA4-4BB5-A1E5-3F3E36B20DA9"), 0xA98) },
            {(MotherboardNameAsusPrimeB450MA, BiosVersionAsusPrimeB450MA), new FirmwareVariable("Setup", Guid.Parse("EC87D643-EBA4-4BB5-A1E5-3F3E36B20DA9"), 0x290) },
            {(MotherboardNameMsiB450MMortarMax, BiosVersionB450MMortarMax2H0), new FirmwareVariable("Setup", Guid.Parse("EC87D643-EBA4-4BB5-A1E5-3F3E36B20DA9"), 0xAA8) },
            {(MotherboardNameMsiB450MMortarMax, BiosVersionB450MMortarMax2I1), new FirmwareVariable("Setup", Guid.Parse("EC87D643-EBA4-4BB5-A1E5-3F3E36B20DA9"), 0xAA8) },
            {(MotherboardNameMsiB450MMortarMax, BiosVersionB450MMortarMax2D2), new FirmwareVariable("Setup", Guid.Parse("EC87D643-EBA4-4BB5-A1E5-3F3E36B20DA9"), 0xAA1) },
            {(MotherboardNameAsusTekPrimeH510ME, BiosVersionAsusTekPrimeH510ME), new FirmwareVariable("CpuSetup", Guid.Parse("b08f97ff-e6e8-4193-a997-5e9e9b0adb32"), 0x5D0) },
            {(MotherboardNameAsusTekPrimeH510MK, BiosVersionAsusTekPrimeH510MK1203), new FirmwareVariable("CpuSetup", Guid.Parse("b08f97ff-e6e8-4193-a997-5e9e9b0adb32"), 0x5D0) },
            {(MotherboardNameAsusTekPrimeH510MK, BiosVersionAsusTekPrimeH510MK1601), new FirmwareVariable("CpuSetup", Guid.Parse("b08f97ff-e6e8-4193-a997-5e9e9b0adb32"), 0x5D0) },
            {(MotherboardNameAsusTekPrimeA320MK, BiosVersionAsusTekPrimeA320MK6042), new FirmwareVariable("Setup", Guid.Parse("EC87D643-EBA4-4BB5-A1E5-3F3E36B20DA9"), 0x290) },
            {(MotherboardNameAsusTekPrimeEXA320MGAMING, BiosVersionAsusTekPrimeEXA320MGAMING6042), new FirmwareVariable("Setup", Guid.Parse("EC87D643-EBA4-4BB5-A1E5-3F3E36B20DA9"), 0x290) }
        };

        public sealed class FirmwareVariable
        {
            /// <summary>
            /// No arguments are validated. The values are stored as given and never change
            /// afterwards.
            /// </summary>
            public FirmwareVariable(string name, Guid guid, uint bitOffset)
            {
                Name = name;
                Guid = guid;
                BitOffset = bitOffset;
            }

            /// <summary>
            ///Gets the firmware variable name.
            ///</summary>
            public string Name { get; }

            /// <summary>
            /// Gets the firmware variable guid.
            /// </summary>
            public Guid Guid { get; }

            /// <summary>
            /// Gets the bit offset to the setting within the firmware variable.
            /// </summary>
            public uint BitOffset { get; }
        }

        /// <summary>
        /// Returns null when the pair is unknown, so callers must handle null before reading Name,
        /// Guid or BitOffset.
        /// </summary>
        public static FirmwareVariable GetFirmwareVariable(string motherboard, string biosVersion)
        {
            // A null argument is allowed inside the tuple key and simply misses the lookup.
            bool result = _map.TryGetValue((motherboard, biosVersion), out var firmwareVariable);
            // Logs both hits and misses, along with the inputs.
            _log.Info($"For parameters '{motherboard}', '{biosVersion}', found {result}");
            return firmwareVariable;
        }
    }
}
