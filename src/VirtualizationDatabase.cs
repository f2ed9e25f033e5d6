/*
 * Maps known
 * motherboard and BIOS version pairs to the firmware variable, and the bit offset inside it, that
 * holds the virtualization setting. GetFirmwareVariable looks up the exact motherboard and BIOS
 * version strings and returns null for any pair not in the table. Every motherboard key has the
 * form "manufacturer:model", so callers must build their key the same way.
 */
using System;
using System.Collections.Generic;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// A database of motherboard+BIOS version combos known to be capable of virtualization on Windows.
    /// Compatible motherboards have firmware that can be modified to enable virtualization.
    /// </summary>
    public static class VirtualizationDatabase
    {
        /// <summary>
        /// A firmware variable that can be set to enable virtualization.
        /// </summary>
        public sealed class FirmwareVariable
        {
            /// <summary>
            /// The UEFI variable name.
            /// </summary>
            public string Name { get; }
            /// <summary>
            /// The GUID that owns the UEFI variable.
            /// </summary>
            public Guid Guid { get; }
            /// <summary>
            /// The bit offset of the virtualization flag in the UEFI variable.
            /// </summary>
            public uint BitOffset { get; }
            /// <summary>
            /// The flag name for the virtualization flag.
            /// </summary>
            public string FlagName { get; }

            public FirmwareVariable(string name, Guid guid, uint bitOffset, string flagName)
            {
                Name = name;
                Guid = guid;
                BitOffset = bitOffset;
                FlagName = flagName;
            }
        }

        // Recent MSI B550M
        /// <summary>
        /// Keys are matched with the default ordinal, case-sensitive string comparison, so "1.80"
        /// and "1.8" are different versions.
        /// </summary>
        private const string MotherboardNameMsiMagB550MMortarWifi = "Micro-Star International Co., Ltd.:MAG B550M MORTAR WIFI (MS-7C94)";
        private const string BiosVersionMsiMagB550MMortarWifi = "1.80";
        internal const string FlagNameMsiMagB550MMortarWifi = "enable_v12n_msi_b550m";

        // ASUS B450M
        private const string MotherboardNameAsusPrimeB450MA = "ASUSTeK COMPUTER INC.:PRIME B450M-A";
        private const string BiosVersionAsusPrimeB450MA = "3802";
        internal const string FlagNameAsusPrimeB450MA = "enable_v12n_asus_prime_b450ma";

        // MSI B450M
        private const string MotherboardNameMsiB450MMortarMax = "Micro-Star International Co., Ltd.:B450M MORTAR MAX (MS-7B89)";
        /// <summary>
        /// Each BIOS version of a motherboard needs its own entry, because offsets can differ
        /// between versions.
        /// </summary>
        private const string BiosVersionB450MMortarMax2H0 = "2.H0";
        private const string BiosVersionB450MMortarMax2I1 = "2.I1";
        private const string BiosVersionB450MMortarMax2D2 = "2.D2";
        internal const string FlagNameMsiB450MMortarMax = "enable_v12n_msi_b450m_mortar_max";

        // ASUSTeK H510ME
        private const string MotherboardNameAsusTekPrimeH510ME = "ASUSTeK COMPUTER INC.:PRIME H510M-E";
        private const string BiosVersionAsusTekPrimeH510ME = "1601";
        internal const string FlagNameAsusTekPrimeH510ME = "enable_v12n_asus_prime_510me_v2";

        // ASUSTeK H510MK
        private const string MotherboardNameAsusTekPrimeH510MK = "ASUSTeK COMPUTER INC.:PRIME H510M-K";
        /// <summary>
        /// Shares its version text with another board's constant. The key is the full pair, so the
        /// two entries don't clash.
        /// </summary>
        private const string BiosVersionAsusTekPrimeH510MK1601 = "1601";
        private const string BiosVersionAsusTekPrimeH510MK1203 = "1203";
        internal const string FlagNameAsusTekPrimeH510MK = "enable_v12n_asus_prime_510mk";

        // ASUSTeK A320MK
        private const string MotherboardNameAsusTekPrimeA320MK = "ASUSTeK COMPUTER INC.:PRIME A320M-K";
        private const string BiosVersionAsusTekPrimeA320MK6042 = "6042";
        internal const string FlagNameAsusTekPrimeA320MK = "enable_v12n_asus_prime_a320mk";

        // ASUSTeK Ex-A320MGAMING
        private const string MotherboardNameAsusTekPrimeEXA320MGAMING = "ASUSTeK COMPUTER INC.:EX-A320M-GAMING";
        private const string BiosVersionAsusTekPrimeEXA320MGAMING6042 = "6042";
        internal const string FlagNameAsusTekPrimeEXA320MGAMING = "enable_v12n_asus_prime_ex_a320m_gaming";

        private static readonly Logger _log = Logger.ForEnclosingType();

        private static readonly Dictionary<(string, string), FirmwareVariable> _map = new Dictionary<(string, string), FirmwareVariable>
        {
            {
                (MotherboardNameMsiMagB550MMortarWifi, BiosVersionMsiMagB550MMortarWifi),
                new FirmwareVariable(
                    "Setup",
                    Guid.Parse("ec87d643-eba4-4bb5-a1e5-3f3e36b20da9"),
                    2712,
                    FlagNameMsiMagB550MMortarWifi)
            },
            {
                (MotherboardNameAsusPrimeB450MA, BiosVersionAsusPrimeB450MA),
                new FirmwareVariable(
                    "Setup",
                    Guid.Parse("ec87d643-eba4-4bb5-a1e5-3f3e36b20da9"),
                    656,
                    FlagNameAsusPrimeB450MA)
            },
            {
                (MotherboardNameMsiB450MMortarMax, BiosVersionB450MMortarMax2H0),
                new FirmwareVariable(
                    "Setup",
                    Guid.Parse("ec87d643-eba4-4bb5-a1e5-3f3e36b20da9"),
                    2728,
                    FlagNameMsiB450MMortarMax)
            },
            {
                (MotherboardNameMsiB450MMortarMax, BiosVersionB450MMortarMax2I1),
                new FirmwareVariable(
                    "Setup",
                    Guid.Parse("ec87d643-eba4-4bb5-a1e5-3f3e36b20da9"),
                    2728,
                    FlagNameMsiB450MMortarMax)
            },
            {
                (MotherboardNameMsiB450MMortarMax, BiosVersionB450MMortarMax2D2),
                new FirmwareVariable(
                    "Setup",
                    Guid.Parse("ec87d643-eba4-4bb5-a1e5-3f3e36b20da9"),
                    2721,
                    FlagNameMsiB450MMortarMax)
            },
            {
                (MotherboardNameAsusTekPrimeH510ME, BiosVersionAsusTekPrimeH510ME),
                new FirmwareVariable(
                    "CpuSetup",
                    Guid.Parse("b08f97ff-e6e8-4193-a997-5e9e9b0adb32"),
                    1488,
                    FlagNameAsusTekPrimeH510ME)
            },
            {
                (MotherboardNameAsusTekPrimeH510MK, BiosVersionAsusTekPrimeH510MK1203),
                new FirmwareVariable(
                    "CpuSetup",
                    Guid.Parse("b08f97ff-e6e8-4193-a997-5e9e9b0adb32"),
                    1488,
                    FlagNameAsusTekPrimeH510MK)
            },
            {
                (MotherboardNameAsusTekPrimeH510MK, BiosVersionAsusTekPrimeH510MK1601),
                new FirmwareVariable(
                    "CpuSetup",
                    Guid.Parse("b08f97ff-e6e8-4193-a997-5e9e9b0adb32"),
                    1488,
                    FlagNameAsusTekPrimeH510MK)
            },
            {
                (MotherboardNameAsusTekPrimeA320MK, BiosVersionAsusTekPrimeA320MK6042),
                new FirmwareVariable(
                    "Setup",
                    Guid.Parse("ec87d643-eba4-4bb5-a1e5-3f3e36b20da9"),
                    656,
                    FlagNameAsusTekPrimeA320MK)
            },
            {
                (MotherboardNameAsusTekPrimeEXA320MGAMING, BiosVersionAsusTekPrimeEXA320MGAMING6042),
                new FirmwareVariable(
                    "Setup",
                    Guid.Parse("ec87d643-eba4-4bb5-a1e5-3f3e36b20da9"),
                    656,
                    FlagNameAsusTekPrimeEXA320MGAMING)
            },
        };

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
