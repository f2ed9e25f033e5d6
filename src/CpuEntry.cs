using System.Collections.Generic;
using System.Globalization;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public readonly struct CpuEntry
    {
        public static readonly Logger _log = Logger.ForEnclosingType();

        public CpuEntry(IReadOnlyDictionary<string, object> processor)
        {
            CpuManufacturer = (string)processor?.GetOrNull("Manufacturer");
            CpuVersion = (string)processor?.GetOrNull("Name");
            NumCores = (uint?)processor?.GetOrNull("NumberOfCores");
            NumLogicalProcessors = (uint?)processor?.GetOrNull("NumberOfLogicalProcessors");
            CurrentClockSpeedMhz = (uint?)processor?.GetOrNull("CurrentClockSpeed");
            MaxClockSpeedMhz = (uint?)processor?.GetOrNull("MaxClockSpeed");
            IsVirtualizationEnabled = Retriever.ToTriState((bool?)processor?.GetOrNull("VirtualizationFirmwareEnabled"));
            HasSecondLevelAddressTranslation = Retriever.ToTriState((bool?)processor?.GetOrNull("SecondLevelAddressTranslationExtensions"));

            string processorIdText = (string)processor?.GetOrNull("ProcessorId");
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

        public string CpuManufacturer { get; }

        public string CpuVersion { get; }

        public uint? NumCores { get; }

        public uint? NumLogicalProcessors { get; }

        public uint? CurrentClockSpeedMhz { get; }

        public uint? MaxClockSpeedMhz { get; }

        public TriState IsVirtualizationEnabled { get; }

        public TriState HasSecondLevelAddressTranslation { get; }

        public ulong? ProcessorId { get; }

        public uint? ProcessorFamily { get; }

        public uint? ProcessorModel { get; }

        private static void ParseProcessorId(ulong processorId, out uint family, out uint model)
        {
            // Parse family and model from processor ID
            // https://wiki.osdev.org/CPUID
            // https://en.wikichip.org/wiki/intel/cpuid
            // AMD - https://en.wikichip.org/wiki/amd/cpuid
            model = (uint)((processorId >> 4) & 0xF);
            family = (uint)((processorId >> 8) & 0xF);
            if (family == 6 || family == 0xF)
            {
                ulong extModel = (processorId >> 16) & 15;
                model += (uint)(extModel << 4);
            }
            if (family == 0xF)
            {
                ulong extFamily = (processorId >> 20) & 255;
                family += (uint)extFamily;
            }
        }
    }
}
