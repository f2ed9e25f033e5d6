/*
 * Constructs GpuAdapter values. The internal constructor merges DXGI-style adapter data with
 * optional Vulkan properties. The three public constructors build adapters from a few inputs and
 * fill the rest with fixed defaults. Two helpers derive the discrete and preferred TriStates. When
 * Vulkan properties exist, they read its flags. When they are missing, they fall back on whether
 * an integrated GPU was found elsewhere: Yes if one was, otherwise Unknown.
 */
#pragma warning disable CA1515 // Consider making public types internal

using System;
using static Google.Draroro.HardwareInfo.HardwareCompatibilityLib;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public readonly partial record struct GpuAdapter
    {
        /// <summary>
        /// With no Vulkan data, true for integratedGpuFound gives Yes and false gives Unknown, and
        /// a warning is logged either way. With Vulkan data the result is its Discrete flag as Yes
        /// or No, logged at info level.
        /// </summary>
        private static TriState IsDiscreteGpu(Adapter adapter, VulkanDeviceProperties vulkan, bool integratedGpuFound)
        {
            if (vulkan == null)
            {
                TriState triState = (integratedGpuFound) ? TriState.Yes : TriState.Unknown;
                _log.Warn($"No vulkan properties for device {adapter.Name}. Assuming {triState}.");
                return triState;
            }

            TriState t = (vulkan.Discrete) ? TriState.Yes : TriState.No;
            _log.Info($"Adapter {adapter.Name} reports discrete status as: {t}");
            return t;
        }

        /// <summary>
        /// Uses the same fallback as IsDiscreteGpu, but logs nothing.
        /// </summary>
        private static TriState IsPreferredGpu(VulkanDeviceProperties vulkan, bool integratedGpuFound)
        {
            if (vulkan == null)
            {
                return (integratedGpuFound) ? TriState.Yes : TriState.Unknown;
            }
            return (vulkan.Preferred) ? TriState.Yes : TriState.No;
        }

        /// <summary>
        /// Copies the adapter fields one for one. When vulkan is null, GuestAngleSupported and
        /// VulkanBlocklisted default to false, and the two TriStates come from the fallback.
        /// </summary>
        internal GpuAdapter(
            Adapter adapter,
            VulkanDeviceProperties vulkan,
            bool integratedGpuFound,
            DriverCurrentnessStatus driverCurrentness)
        {
            Name = adapter.Name;
            Luid = adapter.Luid;
            DeviceId = adapter.DeviceId;
            DeviceProperties = vulkan;
            VendorId = adapter.VendorId;
            Vendor = adapter.Vendor;
            DedicatedSystemMemory = adapter.DedicatedSystemMemory;
            DedicatedVideoMemory = adapter.DedicatedVideoMemory;
            Software = adapter.Software;
            Uma = adapter.Uma;
            DriverVersion = adapter.DriverVersion;
            Discrete = IsDiscreteGpu(adapter, vulkan, integratedGpuFound);
            Preferred = IsPreferredGpu(vulkan, integratedGpuFound);
            GuestAngleSupported = vulkan?.GuestAngleSupported ?? false;
            VulkanBlocklisted = vulkan?.Blocklisted ?? false;
            DriverCurrentness = driverCurrentness;
            OutputCount = adapter.OutputCount;
        }

        /// <summary>
        /// The LUID is a random non-negative int widened to long, so it is not tied to any real
        /// device. Discrete and Preferred stay Unknown, and the driver is rated Current.
        /// </summary>
        public GpuAdapter(
            ulong dedicatedVideoMemory,
            string driverVersion = null,
            ulong outputCount = 1)
        {
            Luid = new System.Random().Next();
            DeviceId = 0;
            DeviceProperties = null;
            VendorId = 0;
            Vendor = "";
            DriverVersion = driverVersion;
            Name = "";
            DedicatedSystemMemory = 0;
            DedicatedVideoMemory = dedicatedVideoMemory;
            Software = false;
            Uma = false;
            Discrete = TriState.Unknown;
            Preferred = TriState.Unknown;
            GuestAngleSupported = false;
            VulkanBlocklisted = false;
            DriverCurrentness = DriverCurrentnessStatus.Current;
            OutputCount = outputCount;
        }

        /// <summary>
        /// Creates Vulkan properties from the given LUID and UUIDs. Even so, Discrete and Preferred
        /// are set to Unknown directly, and GuestAngleSupported comes from the parameter, not from
        /// those properties.
        /// </summary>
        public GpuAdapter(
            string name,
            long luid,
            uint vendorId,
            bool guestAngleSupported,
            byte[] deviceUuid,
            byte[] driverUuid,
            DriverCurrentnessStatus driverCurrentness = DriverCurrentnessStatus.Current)
        {
            VulkanDeviceProperties.VulkanUniqueIdentifier vulkanId =
                new VulkanDeviceProperties.VulkanUniqueIdentifier(luid, deviceUuid, driverUuid);
            Name = name;
            Luid = luid;
            DeviceId = 0;
            DeviceProperties =
                new VulkanDeviceProperties(vulkanId, false, false, true, false,
                    name);
            VendorId = vendorId;
            Vendor = "";
            DriverVersion = "";
            DedicatedSystemMemory = 0;
            DedicatedVideoMemory = 0;
            Software = false;
            Uma = false;
            Discrete = TriState.Unknown;
            Preferred = TriState.Unknown;
            GuestAngleSupported = guestAngleSupported;
            VulkanBlocklisted = false;
            DriverCurrentness = driverCurrentness;
            OutputCount = 1;
        }

        public GpuAdapter(
            long luid,
            uint vendorId,
            string driverVersion,
            bool discrete,
            bool supportsVulkan,
            string name = "")
        {
            // Only the LUID, vendor ID and driver version are set. Name, memory sizes and the
            // other copied fields keep Adapter's defaults, so Name ends up as the adapter's
            // default and not the name parameter.
            Adapter adapter = new Adapter
            {
                Luid = luid,
                VendorId = vendorId,
                DriverVersion = driverVersion,
            };
            // The name parameter reaches only these Vulkan properties, not the adapter's Name.
            VulkanDeviceProperties vulkan = new VulkanDeviceProperties(
                new VulkanDeviceProperties.VulkanUniqueIdentifier(luid, (byte[])null, (byte[])null),
                discrete,
                true,
                true,
                !supportsVulkan,
                name);

            Name = adapter.Name;
            Luid = adapter.Luid;
            DeviceId = adapter.DeviceId;
            DeviceProperties = vulkan;
            VendorId = adapter.VendorId;
            Vendor = adapter.Vendor;
            DedicatedSystemMemory = adapter.DedicatedSystemMemory;
            DedicatedVideoMemory = adapter.DedicatedVideoMemory;
            Software = adapter.Software;
            Uma = adapter.Uma;
            DriverVersion = adapter.DriverVersion;
            DriverCurrentness = DriverCurrentnessStatus.Current;
            OutputCount = adapter.OutputCount;
            // vulkan is never null at this point, so both values come straight from the properties
            // just built.
            GuestAngleSupported = vulkan?.GuestAngleSupported ?? false;
            VulkanBlocklisted = vulkan?.Blocklisted ?? false;
            // Because vulkan is non-null, the false passed for integratedGpuFound is never
            // consulted. The discrete argument therefore decides Yes or No.
            Discrete = IsDiscreteGpu(adapter, vulkan, false);
            Preferred = IsPreferredGpu(vulkan, false);
        }
    }
}
