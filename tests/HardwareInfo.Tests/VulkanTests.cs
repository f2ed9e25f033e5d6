/*
 * Tests the Vulkan side of the library. Devices are enumerated through the real loader on this
 * machine, which has an llvmpipe software driver installed. The in-process properties provider
 * gets its adapters from a fake DXGI provider. Other tests cover the rules that grade a set of
 * GpuAdapter values for Vulkan support, and the driver and implicit-layer discovery that reads the
 * registry file HostTest points at. Tests that need their own registry or manifest files write
 * them under the temporary directory and install a .reg file with UseRegistry before building the
 * object that reads it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils;
using Xunit;

namespace Google.Draroro.HardwareInfo.Tests
{
    public class VulkanTests : HostTest
    {
        /// <summary>
        /// Returns the adapters it was given whatever refreshCache says, and reports no flip-model
        /// support.
        /// </summary>
        private sealed class Dxgi : IDxgiAdapterInfoProvider
        {
            private readonly DxgiAdapterInfo[] _adapters;
            public Dxgi(params DxgiAdapterInfo[] adapters) => _adapters = adapters;
            public Task<List<DxgiAdapterInfo>> GetDxgiAdapterInfoAsync(bool refreshCache = false, CancellationToken cancellationToken = default) =>
                Task.FromResult(_adapters.ToList());
            public bool GetDxgiFlipModelSupported(long luid) => false;
        }

        /// <summary>
        /// Knows no drivers and sets no variables, so layer discovery has only the registry to go
        /// on.
        /// </summary>
        private sealed class Drivers : IVulkanDriverInfoProvider
        {
            public List<VulkanDriverInfo> GetVulkanDriverInfos() => new();
            public void SetEnvVariablesForMissingDrivers() { }
        }

        /// <summary>
        /// Only the DXGI adapters vary; driver discovery, the currentness strategy and the Vulkan
        /// factory are the real ones.
        /// </summary>
        private static VulkanDevicePropertiesProviderInProcess Provider(params DxgiAdapterInfo[] adapters) =>
            new(new Dxgi(adapters), new GraphicsDriverCurrentnessStrategy(),
                new Vulkan.Factory(new VulkanDriverInfoProvider()), new DelayerLite());

        [Fact]
        public void VulkanFactoryListsThisMachinesDevices()
        {
            using var vulkan = new Vulkan.Factory(new VulkanDriverInfoProvider()).Create();

            var device = Assert.Single(vulkan!.GetDevices(), d => d.DeviceName.StartsWith("llvmpipe"));
            Assert.False(device.Discrete);
            // Vulkan device UUIDs are 16 bytes long.
            Assert.Equal(16, device.UniqueIdentifier.DeviceUuid.Uuid.Length);
        }

        [Fact]
        public async Task DevicePropertiesProviderReadsDevicesAndBestGpu()
        {
            var provider = Provider(new DxgiAdapterInfo { Name = "current", DriverVersion = "31.0.101.4552" });

            var device = Assert.Single(await provider.GetVulkanDevicePropertiesAsync(CancellationToken.None),
                d => d.DeviceName.StartsWith("llvmpipe"));
            // The best GPU's DeviceVals holds the chosen device's UUID bytes.
            var best = await provider.GetBestRenderingGpuAsync(CancellationToken.None);
            Assert.Equal(device.UniqueIdentifier.DeviceUuid.Uuid, best.DeviceVals);
        }

        [Fact]
        public async Task DevicePropertiesProviderSkipsVulkanForAnAncientDriver()
        {
            // This driver version is rated too old, so Vulkan is skipped and no devices come back.
            var provider = Provider(new DxgiAdapterInfo { Name = "old", DriverVersion = "23.20.16.5018" });

            Assert.Empty(await provider.GetVulkanDevicePropertiesAsync(CancellationToken.None));
        }

        [Fact]
        public void PhysicalDeviceSupportRules()
        {
            // Local helper returning only the unsupported reason for a given set of adapters.
            Vulkan.VulkanUnsupportedReason Reason(params GpuAdapter[] devices) =>
                Vulkan.VerifyPhysicalDeviceSupport(devices).UnsupportedReason;
            var angle = new GpuAdapter { GuestAngleSupported = true };

            // No adapters gives NoVulkanDevices. One ancient driver among ANGLE-capable adapters
            // gives DriverTooOldForVulkan, an adapter without ANGLE gives NoDevicesSupportVulkan,
            // and one blocklisted adapter among ANGLE-capable ones gives DriverBlocklist.
            Assert.Equal(Vulkan.VulkanUnsupportedReason.NoVulkanDevices, Reason());
            Assert.Equal(Vulkan.VulkanUnsupportedReason.DriverTooOldForVulkan,
                Reason(angle, angle with { DriverCurrentness = GpuAdapter.DriverCurrentnessStatus.Ancient }));
            Assert.Equal(Vulkan.VulkanUnsupportedReason.NoDevicesSupportVulkan, Reason(new GpuAdapter()));
            Assert.Equal(Vulkan.VulkanUnsupportedReason.DriverBlocklist, Reason(angle, angle with { VulkanBlocklisted = true }));
            // A blocklisted adapter no longer counts once a preferred one supports ANGLE.
            var preferred = angle with { Preferred = TriState.Yes };
            Assert.Equal(Vulkan.SupportLevel.SupportOptimal,
                Vulkan.VerifyPhysicalDeviceSupport(new[] { preferred, angle with { VulkanBlocklisted = true } }).SupportLevel);
            // A preferred adapter without ANGLE support makes the result non-optimal even though
            // another adapter has it.
            Assert.Equal(Vulkan.VulkanUnsupportedReason.VulkanNonOptimal,
                Reason(new GpuAdapter { Preferred = TriState.Yes }, angle));
        }

        [Fact]
        public void DeviceListHoldsDefaultAndEachInstalledDriver()
        {
            // The list starts with a Default entry, followed by one entry for each installed
            // driver manifest.
            var devices = VulkanDevice.GetVulkanDeviceList();

            Assert.Equal(new[] { "Default", "llvmpipe (software rasterizer)" }, devices.Select(d => d.Name));
            Assert.Equal("/usr/share/vulkan/icd.d/lvp_icd.x86_64.json", devices[1].JsonPath);
        }

        [Fact]
        public void DriverInfoFindsManifestsAndRescuesAMissingOne()
        {
            var registered = Write("registered/lvp.json", "{}");
            var d3dDriver = Write("intel/igdumdim64.dll", "");
            Write("intel/igvk64.json", "{}");
            // Display-class key: subkeys 0000 to 0002 are drivers, and Properties is a non-driver
            // subkey that must be skipped.
            const string classKey = "[HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Class\\{4d36e968-e325-11ce-bfc1-08002be10318}";
            // Entry 0000 names its manifest directly. Entry 0001 names only a user-mode D3D
            // driver, and igvk64.json must be found in that driver's folder. Entry 0002 has
            // neither and yields nothing.
            UseRegistry(
                $"{classKey}\\0000]\r\n\"DriverVersion\"=\"1.0\"\r\n\"MatchingDeviceId\"=\"PCI\\\\VEN_1AF4&DEV_1050\"\r\n\"VulkanDriverName\"=\"{Reg(registered)}\"\r\n\r\n" +
                $"{classKey}\\0001]\r\n\"DriverVersion\"=\"31.0.101.4552\"\r\n\"MatchingDeviceId\"=\"PCI\\\\VEN_8086&DEV_3EA0\"\r\n" +
                $"\"UserModeDriverDxgCabinet\"=\"nexus.cab\"\r\n\"UserModeDriverName\"={MultiString(d3dDriver)}\r\n\r\n" +
                $"{classKey}\\0002]\r\n\"DriverVersion\"=\"2.0\"\r\n\"MatchingDeviceId\"=\"PCI\\\\VEN_1AF4&DEV_1050\"\r\n\r\n" +
                $"{classKey}\\Properties]\r\n");
            var provider = new VulkanDriverInfoProvider();

            var infos = provider.GetVulkanDriverInfos();

            // The manifest found beside the D3D driver is flagged to be force-added, unlike the
            // one named in the registry.
            Assert.Equal(new[] { registered, Path.Combine(Dir, "intel", "igvk64.json") }, infos.Select(i => i.DriverJsonPath));
            Assert.Equal(new[] { false, true }, infos.Select(i => i.ForceAddDriverJsonPath));
            Assert.Equal("nexus.cab", infos[1].CabFilePath);
            // Force-added manifests go into VK_ADD_DRIVER_FILES; here the single one becomes the
            // whole value.
            provider.SetEnvVariablesForMissingDrivers();
            Assert.Equal(infos[1].DriverJsonPath, System.Environment.GetEnvironmentVariable("VK_ADD_DRIVER_FILES"));
        }

        [Fact]
        public void LayerInfoDisablesLayersThatAreNotAllowed()
        {
            // Writes a layer manifest whose disable_environment object holds the given entries.
            string Layer(string file, string name, string type, string env) => Write(file,
                $"{{ \"layer\": {{ \"name\": \"{name}\", \"type\": \"{type}\", \"disable_environment\": {{ {env} }} }} }}");
            var overlay = Layer("overlay.json", "VK_LAYER_overlay", "INSTANCE", "\"DISABLE_OVERLAY\": \"\"");
            var capture = Layer("capture.json", "VK_LAYER_RENDERDOC_Capture", "GLOBAL", "\"DISABLE_CAPTURE\": \"2\"");
            var device = Layer("device.json", "VK_LAYER_device", "DEVICE", "\"DISABLE_DEVICE\": \"1\"");
            var noEnv = Layer("noenv.json", "VK_LAYER_noenv", "INSTANCE", "");
            // Every manifest, plus one file that does not exist, is listed as an implicit layer
            // with value 0.
            UseRegistry("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Khronos\\Vulkan\\ImplicitLayers]\r\n" +
                string.Concat(new[] { overlay, capture, device, noEnv, Path.Combine(Dir, "missing.json") }
                    .Select(p => $"\"{Reg(p)}\"=dword:00000000\r\n")));
            var layers = new VulkanLayerInfo(new Drivers());
            // Before Refresh nothing has been read, so there is nothing to set.
            Assert.Empty(layers.GetEnvVariables(new string[0]).ToSet);

            layers.Refresh();
            var env = layers.GetEnvVariables(new[] { "VK_LAYER_RENDERDOC_Capture" });

            // The device layer, the layer with no disable variable and the missing file are all
            // left out, leaving only the instance and global layers.
            Assert.Equal(new[] { "VK_LAYER_overlay", "VK_LAYER_RENDERDOC_Capture" }, layers.InstalledLayersNames.OrderBy(n => n));
            Assert.Equal(new[] { "VK_LAYER_RENDERDOC_Capture" }, layers.EnableableInstalledLayersNames);
            // A layer not in the allowed list is disabled by setting its variable to 1, whatever
            // value its manifest gives, while an allowed layer's variable is removed.
            Assert.Equal(new Dictionary<string, string> { ["DISABLE_OVERLAY"] = "1" }, env.ToSet);
            Assert.Equal(new[] { "DISABLE_CAPTURE" }, env.ToRemove);
        }
    }
}
