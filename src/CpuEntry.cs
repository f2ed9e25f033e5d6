/*
 * Builds a description of one processor from a dictionary of named processor properties. The
 * constructor casts each value to its expected type and maps the two firmware flags to TriState.
 * It then parses the hex ProcessorId text and splits it into family and model numbers. If that
 * text is missing or not valid hex, it logs a warning and leaves all three fields null. The
 * parameterless constructor leaves every property at its default so callers can fill them through
 * the setters.
 */
using System.Collections.Generic;
using System.Globalization;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public class CpuEntry
    {
        public CpuEntry()
        {
        }

        public static readonly Logger _log = Logger.ForEnclosingType();

        /// <summary>
        /// A null dictionary makes every lookup null, so the hex parse fails and the warning path
        /// runs. A value boxed as a different type than the cast expects throws
        /// InvalidCastException.
        /// </summary>
        public CpuEntry(IReadOnlyDictionary<string, object> processor)
        {
            CpuManufacturerString = (string)processor?.GetOrNull("Manufacturer");
            CpuManufacturer = CpuEntryUtil.ParseCpuManufacturer(CpuManufacturerString);
            CpuVersion = (string)processor?.GetOrNull("Name");
            NumCores = (uint?)processor?.GetOrNull("NumberOfCores");
            NumLogicalProcessors = (uint?)processor?.GetOrNull("NumberOfLogicalProcessors");
            CurrentClockSpeedMhz = (uint?)processor?.GetOrNull("CurrentClockSpeed");
            MaxClockSpeedMhz = (uint?)processor?.GetOrNull("MaxClockSpeed");
            IsVirtualizationEnabled = Retriever.ToTriState((bool?)processor?.GetOrNull("VirtualizationFirmwareEnabled"));
            HasSecondLevelAddressTranslation = Retriever.ToTriState((bool?)processor?.GetOrNull("SecondLevelAddressTranslationExtensions"));

            string processorIdText = (string)processor?.GetOrNull("ProcessorId");
            // HexNumber accepts bare hex digits only, with no "0x" prefix. Text longer than 16
            // digits overflows, so TryParse returns false.
            if (ulong.TryParse(processorIdText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong processorId))
            {
                ParseProcessorId(processorId, out uint family, out uint model);
                ProcessorId = processorId;
                ProcessorFamily = family;
                ProcessorModel = model;
            }
            else
            {
                _log.Warn($"CpuEntry: failed to parse processorId {processorIdText} as hex");
                ProcessorId = null;
                ProcessorFamily = null;
                ProcessorModel = null;
            }
        }

        public string CpuManufacturerString { get; set; }

        public CpuManufacturer CpuManufacturer { get; set; }

        public string CpuVersion { get; set; }

        public uint? NumCores { get; set; }

        public uint? NumLogicalProcessors { get; set; }

        public uint? CurrentClockSpeedMhz { get; set; }

        public uint? MaxClockSpeedMhz { get; set; }

        public TriState IsVirtualizationEnabled { get; set; }

        public TriState HasSecondLevelAddressTranslation { get; set; }

        public ulong? ProcessorId { get; set; }

        public uint? ProcessorFamily { get; set; }

        public uint? ProcessorModel { get; set; }

        public bool HasNumCores => NumCores.HasValue;

        public bool HasNumLogicalProcessors => NumLogicalProcessors.HasValue;

        public bool HasProcessorId => ProcessorId.HasValue;

        /// <summary>
        /// Reads bit fields from the low bits of the ID and ignores the low nibble. Example
        /// 0x000906EA gives model 0xE and family 6, and the extended model 9 makes the model 14 +
        /// 9*16 = 158.
        /// </summary>
        private static void ParseProcessorId(ulong processorId, out uint family, out uint model)
        {
            // Parse family and model from processor ID
            // https://wiki.osdev.org/CPUID
            // https://en.wikichip.org/wiki/intel/cpuid
            // AMD - https://en.wikichip.org/wiki/amd/cpuid
            model = (uint)((processorId >> 4) & 0xF);
            family = (uint)((processorId >> 8) & 0xF);
            // The extended model bits count only for families 6 and 15. For other families the
            // model is the 4-bit value alone.
            if (family == 6 || family == 0xF)
            {
                ulong extModel = (processorId >> 16) & 15;
                model += (uint)(extModel << 4);
            }
            // Example 0x00A20F12 gives family 15 and model 1 + 2*16 = 33, and the extended family
            // 0xA raises the family to 25.
            if (family == 0xF)
            {
                ulong extFamily = (processorId >> 20) & 255;
                family += (uint)extFamily;
            }
        }
    }
}
