using System.Globalization;

namespace Google.Draroro.HardwareInfo
{
    public static class CpuEntryUtil
    {
        /// <summary>
        /// Parses the input string into processorId, family and model as described by
        /// https://en.wikipedia.org/wiki/CPUID.
        /// </summary>
        public static bool ParseProcessorId(string processorIdString, out ulong processorId, out uint family, out uint model)
        {
            bool success = ulong.TryParse(
                processorIdString,
                NumberStyles.HexNumber,
                CultureInfo.InvariantCulture,
                out processorId);

            if (!success)
            {
                // Set return values to some default.
                family = model = 0;

                return false;
            }

            const ulong Low4Bits = 0x000F;

            // This is the low order 4 bits of the CPU Type (CPUID[].EAX[13:12]) concatonated with the
            // Model from the CPU Version Information. These 8 bits define the processor model.
            model = (uint)((processorId >> 4) & Low4Bits);

            // This is the low order 4 bits of the CPU Type (CPUID[].EAX[13:12]) concatonated with the
            // Family from the CPU Version Information. These 8 bits define the processor family.
            family = (uint)((processorId >> 8) & Low4Bits);

            // If the Family field is set to 06H or 0FH, the Extended Family and Extended Model fields are
            // used to calculate the display family and display model.  From
            // https://www.intel.com/content/dam/www/public/us/en/documents/application-notes/processor-identification-cpuid-instruction-note.pdf
            if (family == 6 || family == 15)
            {
                // This is the extended Model from the CPU Version Information.
                ulong extendedModel = (processorId >> 16) & Low4Bits;

                // Shift extendedModel left by 4 bits before a bit-wise or to combine with modelNumber.
                model += (uint)(extendedModel << 4);
            }

            const ulong Low8Bits = 0x00FF;

            // This is the Extended Family from the CPU Version Information.
            if (family == 15)
            {
                // If the display family is equal to 0FH, then processor family is equal to the sum of ExtendedFamily
                // and 0FH.
                ulong extendedFamily = (processorId >> 20) & Low8Bits;
                family += (uint)extendedFamily;
            }

            return true;
        }

        public static CpuManufacturer ParseCpuManufacturer(string manufacturer)
        {
            switch (manufacturer)
            {
                case "GenuineIntel":
                    return CpuManufacturer.Intel;
                case "AuthenticAMD":
                    return CpuManufacturer.Amd;
                default:
                    return CpuManufacturer.Unknown;
            }
        }
    }
}
