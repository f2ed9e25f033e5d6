/*
 * Tests of the graphics driver rules: the blocklist strategy, which judges a device by vendor,
 * device ID and driver version; the currentness strategy, which grades a driver version; and
 * Nexus, which picks the best rendering GPU and the CAB file for it. Driver versions are passed as
 * dotted strings, and an unparsable "Unknown" is expected to be neither blocked nor graded. The
 * Nexus tests build adapters as copies of one AMD record altered with "with". They write empty CAB
 * files under Dir, whose presence is what the tests rely on.
 */
using System;
using System.IO;
using Xunit;

namespace Google.Draroro.HardwareInfo.Tests
{
    public class DriverRuleTests : HostTest
    {
        /// <summary>
        /// For vendor 0x8086 with device 0x1234, the rows block 5018 and below and pass 5019.
        /// Version 27.20.100.8476 is blocked on device 0x3EA0 but not on 0x3EA1, so the rule
        /// depends on the device as well as the version. Vendor 0x10DE is not blocked here.
        /// </summary>
        [Theory]
        [InlineData(0x8086u, 0x1234u, "23.20.16.5017", true)]
        [InlineData(0x8086u, 0x1234u, "23.20.16.5018", true)]
        [InlineData(0x8086u, 0x1234u, "23.20.16.5019", false)]
        [InlineData(0x8086u, 0x3EA0u, "27.20.100.8476", true)]
        [InlineData(0x8086u, 0x3EA1u, "27.20.100.8476", false)]
        [InlineData(0x10DEu, 0x1234u, "1.0", false)]
        [InlineData(0x8086u, 0x1234u, "Unknown", false)]
        public void BlocklistRules(uint vendorId, uint deviceId, string driverVersion, bool blocked)
        {
            var properties = new VulkanDeviceProperties { VendorId = vendorId, DeviceId = deviceId };
            var adapter = new DxgiAdapterInfo { DriverVersion = driverVersion };

            Assert.Equal(blocked, new GraphicsDriverBlockStrategy().IsDeviceDriverBlocklisted(properties, adapter));
        }

        [Fact]
        public void MissingVulkanPropertiesAreNotBlocklisted()
        {
            // The null! passes a null VulkanDeviceProperties past the nullable annotation, and the
            // strategy is expected to answer false rather than throw.
            Assert.False(new GraphicsDriverBlockStrategy().IsDeviceDriverBlocklisted(null!, new DxgiAdapterInfo { DriverVersion = "1.0" }));
        }

        /// <summary>
        /// The rows grade versions from oldest to newest as Ancient, Outdated, OlderThanOs and
        /// Current, with 30.0.100.9955 older than the OS on this build.
        /// </summary>
        [Theory]
        [InlineData("23.20.16.5018", GpuAdapter.DriverCurrentnessStatus.Ancient)]
        [InlineData("26.20.100.7000", GpuAdapter.DriverCurrentnessStatus.Outdated)]
        [InlineData("30.0.100.9955", GpuAdapter.DriverCurrentnessStatus.OlderThanOs)]
        [InlineData("31.0.101.4552", GpuAdapter.DriverCurrentnessStatus.Current)]
        [InlineData("Unknown", GpuAdapter.DriverCurrentnessStatus.Unknown)]
        public void CurrentnessRulesOnBuild19045(string driverVersion, GpuAdapter.DriverCurrentnessStatus status)
        {
            Assert.Equal(status, new GraphicsDriverCurrentnessStrategy()
                .GetDriverCurrentnessStatus(new DxgiAdapterInfo { DriverVersion = driverVersion }));
        }

        [Fact]
        public void CurrentnessSkipsTheOsCheckOnAnUnlistedBuild()
        {
            // The .reg text, with CRLF line breaks, sets the build number to 26100. With no rule
            // for that build, the same 30.0.100.9955 that the previous test grades OlderThanOs is
            // expected to be Current.
            UseRegistry("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion]\r\n\"CurrentBuildNumber\"=\"26100\"\r\n");

            Assert.Equal(GpuAdapter.DriverCurrentnessStatus.Current, new GraphicsDriverCurrentnessStrategy()
                .GetDriverCurrentnessStatus(new DxgiAdapterInfo { DriverVersion = "30.0.100.9955" }));
        }
    }

    public class NexusTests : HostTest
    {
        /// <summary>
        /// Every Nexus test starts from this AMD adapter (vendor 0x1002, driver 31.0.21001.45002,
        /// guest ANGLE supported) and derives variants with "with", which leaves this instance
        /// unchanged.
        /// </summary>
        private static readonly GpuAdapter Amd = new()
        {
            VendorId = 0x1002, DeviceId = 0x67DF, GuestAngleSupported = true, DriverVersion = "31.0.21001.45002",
            DeviceProperties = new VulkanDeviceProperties(),
        };

        /// <summary>
        /// The test below expects drivers under 31.0.12000.0, and drivers in the range 31.0.22000.0
        /// to 31.0.22999.0, to be turned away by this spec. Both of its flags are false.
        /// </summary>
        private static readonly Nexus.GpuSpec PreRdna = new(0x1002, false, false, new Version("31.0.12000.0"),
            new DenyListWithRanges((new Version("31.0.22000.0"), new Version("31.0.22999.0"))));

        [Fact]
        public void BestRenderingGpuPrefersTheOverrideThenDiscrete()
        {
            // An empty pre-RDNA CAB under Dir/image is what the qualifying adapters below need.
            // Pointing at a directory without it makes the selection return null.
            Write("image/odm_amd_pre_rdna.cab", "");
            var integrated = Amd with { Luid = 5 };
            var discrete = Amd with { Luid = 7, Discrete = TriState.Yes };
            // Luid 8 is blocklisted, Luid 9's driver falls in the denied range, Luid 10's driver
            // is below 31.0.12000.0, and Luid 11 reports the RDNA extension, whose CAB was not
            // written. That leaves Luid 5 and the discrete Luid 7.
            var adapters = new[]
            {
                integrated, discrete,
                Amd with { Luid = 8, Discrete = TriState.Yes, VulkanBlocklisted = true },
                Amd with { Luid = 9, Discrete = TriState.Yes, DriverVersion = "31.0.22100.1" },
                Amd with { Luid = 10, Discrete = TriState.Yes, DriverVersion = "31.0.11000.0" },
                Amd with { Luid = 11, Discrete = TriState.Yes, DeviceProperties = new VulkanDeviceProperties { VkExtShaderAtomicFloat2Supported = true } },
            };

            // With no override the discrete adapter wins over the integrated one, and with
            // override 5 the integrated one is returned.
            Assert.Equal(discrete, Nexus.GetBestRenderingGpu(adapters, new[] { PreRdna }, null, Dir));
            Assert.Equal(integrated, Nexus.GetBestRenderingGpu(adapters, new[] { PreRdna }, 5, Dir));
            // With no CAB directory nothing qualifies. In the last check adapters[4..] holds Luid
            // 10 and Luid 11. The test expects Luid 10 despite its old driver, while Luid 11 still
            // lacks its RDNA CAB.
            Assert.Null(Nexus.GetBestRenderingGpu(adapters, new[] { PreRdna }, null, Path.Combine(Dir, "none")));
            // Only the vendor and the CAB file count at the lower level.
            Assert.Equal(adapters[4], Nexus.GetBestRenderingGpu(adapters[4..], new[] { PreRdna }, null, Dir, Nexus.MatchLevel.AtLeastVendorMatch));
        }

        [Fact]
        public void BuiltInCabSpecNeedsTheAdaptersOwnCab()
        {
            var cab = Write("driver.cab", "");
            // This spec differs from PreRdna only in its first flag, and it has no deny list.
            var spec = new Nexus.GpuSpec(0x1002, true, false, new Version("31.0.12000.0"));

            // Without NexusCabFile the adapter fails, even though Dir holds driver.cab. With
            // NexusCabFile set to that file it passes, and turning off guest ANGLE makes it fail
            // again.
            Assert.False(Nexus.IsDriverCompatible(Amd, new[] { spec }, Dir));
            Assert.True(Nexus.IsDriverCompatible(Amd with { NexusCabFile = cab }, new[] { spec }, Dir));
            Assert.False(Nexus.IsDriverCompatible(Amd with { NexusCabFile = cab, GuestAngleSupported = false }, new[] { spec }, Dir));
        }

        [Fact]
        public void CabPathIsTheAdaptersOwnOrTheBundledOne()
        {
            var rdna = Amd with { DeviceProperties = new VulkanDeviceProperties { VkExtShaderAtomicFloat2Supported = true } };

            // An adapter's own CAB path is returned as given, here a bare file name. Otherwise
            // VkExtShaderAtomicFloat2Supported picks the bundled path under Dir/image: the RDNA
            // CAB when it is set, the pre-RDNA one when it is not.
            Assert.Equal("own.cab", Nexus.GetCabPath(Amd with { NexusCabFile = "own.cab" }, Dir));
            Assert.Equal(Path.Combine(Dir, "image", "odm_amd_pre_rdna.cab"), Nexus.GetCabPath(Amd, Dir));
            Assert.Equal(Path.Combine(Dir, "image", "odm_amd_rdna.cab"), Nexus.GetCabPath(rdna, Dir));
            // An Intel adapter gets no CAB path, and GetBundledCab with an empty directory gives
            // null.
            Assert.Null(Nexus.GetCabPath(Amd with { VendorId = 0x8086 }, Dir));
            Assert.Null(Nexus.GetBundledCab("", 0x1002, true));
            Assert.True(Nexus.IsSupportedDevice(Amd));
            Assert.False(Nexus.IsSupportedDevice(Amd with { VendorId = 0x8086 }));
        }

        [Fact]
        public void SupportedGpusMatchAnyAmdAndOneIntelDriver()
        {
            // Both Intel adapters share Luid 1 and differ only in their driver. With override 1
            // the test expects the one on 31.0.101.4552, the version GetRequiredDriverVersion
            // gives for 0x8086. Without an override it expects the discrete AMD adapter.
            var intel = Amd with { VendorId = 0x8086, DriverVersion = "31.0.101.4552", Luid = 1 };
            var adapters = new[] { intel with { DriverVersion = "31.0.101.5000" }, intel, Amd with { Discrete = TriState.Yes } };

            Assert.Equal(adapters[2], Nexus.GetBestRenderingGpu(adapters, null));
            Assert.Equal(intel, Nexus.GetBestRenderingGpu(adapters, 1));
            Assert.Equal("31.0.101.4552", Nexus.GetRequiredDriverVersion(0x8086));
            // AMD has no required driver version.
            Assert.Null(Nexus.GetRequiredDriverVersion(0x1002));
        }
    }
}
