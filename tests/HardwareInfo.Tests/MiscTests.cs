/*
 * Covers the small helpers: OemDb, which passes virtualization return codes through from its
 * interop and turns an interop exception into 4; the firmware-variable lookup in
 * VirtualizationDatabase; CpuEntryUtil's parsing of processor ids and vendor strings; and the
 * snake-case JSON settings. Most OemDb tests use a fake interop driven by a delegate, and one
 * calls the real interop on this machine.
 */
using System;
using System.IO;
using Google.Play.Games.NewtonsoftJsonUtils;
using Newtonsoft.Json;
using Xunit;

namespace Google.Draroro.HardwareInfo.Tests
{
    public class MiscTests
    {
        /// <summary>
        /// Both entry points answer from the same delegate, so one delegate sets both return codes
        /// or makes both throw.
        /// </summary>
        private sealed class Interop : IOemDbInterop
        {
            private readonly Func<uint> _answer;
            public Interop(Func<uint> answer) => _answer = answer;
            public uint EnableVirtualizationForStage(int stage) => _answer();
            public uint IsAutomaticVirtualizationSupportedForStage(int stage) => _answer();
        }

        [Fact]
        public void OemDbAnswersFromTheFirmware()
        {
            // On a UEFI machine the real interop answers UNSUPPORTED_OEM, otherwise NOT_UEFI;
            // either way automatic support is false.
            var expected = Directory.Exists("/sys/firmware/efi") ? OemReturnCode.UNSUPPORTED_OEM : OemReturnCode.NOT_UEFI;
            var oemDb = new OemDb(new OemDbInterop());

            Assert.Equal((uint)expected, oemDb.EnableVirtualization(0));
            Assert.False(oemDb.IsAutomaticVirtualizationSupported(0));
        }

        [Theory]
        [InlineData(OemReturnCode.SUCCESS, true)]
        [InlineData(OemReturnCode.UNSUPPORTED_DEVICE, false)]
        [InlineData(OemReturnCode.V12N_WRITE, false)]
        public void OemDbPassesCodesOn(OemReturnCode code, bool supported)
        {
            var oemDb = new OemDb(new Interop(() => (uint)code));

            Assert.Equal((uint)code, oemDb.EnableVirtualization(1));
            // Of these three codes only SUCCESS counts as supported.
            Assert.Equal(supported, oemDb.IsAutomaticVirtualizationSupported(1));
        }

        [Fact]
        public void OemDbTurnsInteropFailureIntoCodeFour()
        {
            var oemDb = new OemDb(new Interop(() => throw new DllNotFoundException()));

            // An exception from the interop, here a missing native library, becomes code 4 and no
            // support.
            Assert.Equal(4u, oemDb.EnableVirtualization(1));
            Assert.False(oemDb.IsAutomaticVirtualizationSupported(1));
        }

        [Fact]
        public void FirmwareVariableIsFoundByBoardAndBiosVersion()
        {
            // The key is manufacturer and product joined by a colon, and the BIOS version must
            // match exactly: 3801 finds nothing.
            var variable = VirtualizationDatabase.GetFirmwareVariable("ASUSTeK COMPUTER INC.:PRIME B450M-A", "3802");

            Assert.Equal(("Setup", VirtualizationDatabase.FlagNameAsusPrimeB450MA), (variable.Name, variable.FlagName));
            Assert.Null(VirtualizationDatabase.GetFirmwareVariable("ASUSTeK COMPUTER INC.:PRIME B450M-A", "3801"));
            Assert.Null(VirtualizationDatabase.GetFirmwareVariable("Unknown board", "3802"));
        }

        /// <summary>
        /// The low 32 bits are the CPUID signature. For 000806EC the family is 6 and the extended
        /// model 8 goes before model E, giving 0x8E. For 00A20F10, family F plus extended family 0A
        /// gives 0x19, and the model is 0x21. For 0521, family 5 takes no extended model.
        /// </summary>
        [Theory]
        [InlineData("BFEBFBFF000806EC", 6u, 0x8Eu)]
        [InlineData("178BFBFF00A20F10", 0x19u, 0x21u)]
        [InlineData("0000000000000F41", 0xFu, 0x4u)]
        [InlineData("0000000000000521", 5u, 2u)]
        public void ProcessorIdGivesFamilyAndModel(string processorId, uint family, uint model)
        {
            Assert.True(CpuEntryUtil.ParseProcessorId(processorId, out var id, out var parsedFamily, out var parsedModel));
            // The id is the whole hex string read as an unsigned 64-bit value.
            Assert.Equal((Convert.ToUInt64(processorId, 16), family, model), (id, parsedFamily, parsedModel));
        }

        [Fact]
        public void UnparsableProcessorIdAndManufacturers()
        {
            Assert.False(CpuEntryUtil.ParseProcessorId("not hex", out _, out var family, out var model));
            // A failed parse leaves family and model at zero.
            Assert.Equal((0u, 0u), (family, model));
            Assert.Equal(CpuManufacturer.Intel, CpuEntryUtil.ParseCpuManufacturer("GenuineIntel"));
            Assert.Equal(CpuManufacturer.Amd, CpuEntryUtil.ParseCpuManufacturer("AuthenticAMD"));
            // Only the two listed vendor strings are recognised; any other gives Unknown.
            Assert.Equal(CpuManufacturer.Unknown, CpuEntryUtil.ParseCpuManufacturer("HygonGenuine"));
        }

        [Fact]
        public void JsonSettingsUseSnakeCase()
        {
            var value = new { DriverVersion = "1.0", IsAmdPreRdna = true };

            // PascalCase names become lower snake case; the compact settings add no whitespace,
            // while the indented ones indent by two spaces.
            Assert.Equal("{\"driver_version\":\"1.0\",\"is_amd_pre_rdna\":true}",
                JsonConvert.SerializeObject(value, NewtonsoftJson.SnakeCaseSerializerSettings));
            Assert.Contains("\n  \"driver_version\"",
                JsonConvert.SerializeObject(value, NewtonsoftJson.SnakeCaseIndentedSerializerSettings));
        }
    }
}
