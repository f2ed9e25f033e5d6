/*
 * Holds an immutable summary of one GPU, built either from every value directly or from a
 * GpuAdapter. The adapter path converts the two memory sizes from bytes to megabytes. It treats
 * any adapter whose discrete status is not Yes as integrated and flags Vulkan support whose driver
 * is rated Ancient. Only the adapter path fills NexusCabFile.
 */
namespace Google.Draroro.HardwareInfo
{
    /// <summary> Memory and system information for a single GPU. </summary>
    public class DisplayCardSpec
    {
        public DisplayCardSpec(
            long adapterLuid,
            string name,
            string manufacturer,
            int dedicatedSystemMemoryMb,
            int dedicatedVideoMemoryMb,
            string driverVersion,
            uint deviceId,
            uint vendorId,
            bool isIntegrated,
            bool supportsVulkan,
            bool driverTooOldForVulkan)
        {
            AdapterLuid = adapterLuid;
            Name = name;
            Manufacturer = manufacturer;
            DedicatedSystemMemoryMb = dedicatedSystemMemoryMb;
            DedicatedVideoMemoryMb = dedicatedVideoMemoryMb;
            DriverVersion = driverVersion;
            DeviceId = deviceId;
            VendorId = vendorId;
            IsIntegrated = isIntegrated;
            SupportsVulkan = supportsVulkan;
            DriverTooOldForVulkan = driverTooOldForVulkan;
        }

        /// <summary>
        /// An adapter with Discrete equal to Unknown counts as integrated here, the same as one
        /// marked No.
        /// </summary>
        public DisplayCardSpec(GpuAdapter gpu) : this(
            adapterLuid: gpu.Luid,
            name: gpu.Name,
            manufacturer: gpu.Vendor,
            dedicatedSystemMemoryMb: (int)Retriever.BytesToMegabytes(gpu.DedicatedSystemMemory),
            dedicatedVideoMemoryMb: (int)Retriever.BytesToMegabytes(gpu.DedicatedVideoMemory),
            driverVersion: gpu.DriverVersion,
            deviceId: gpu.DeviceId,
            vendorId: gpu.VendorId,
            isIntegrated: gpu.Discrete != TriState.Yes,
            supportsVulkan: gpu.SupportsVulkan,
            driverTooOldForVulkan: gpu.DriverCurrentness == GpuAdapter.DriverCurrentnessStatus.Ancient)
        {
            // The full-argument constructor never sets this, so specs built that way keep it null.
            NexusCabFile = gpu.NexusCabFile;
        }

        public long AdapterLuid { get; }

        public string Name { get; }

        public string Manufacturer { get; }

        public int DedicatedSystemMemoryMb { get; }

        public int DedicatedVideoMemoryMb { get; }

        public string DriverVersion { get; }
        public uint DeviceId { get; }
        public uint VendorId { get; }
        public bool IsIntegrated { get; }

        /// <summary> If true, device definitively supports Vulkan. </summary>
        public bool SupportsVulkan { get; }

        /// <summary> If true, device supports vulkan, but the driver is very old, so is likely to be buggy. </summary>
        public bool DriverTooOldForVulkan { get; }

        public string? NexusCabFile { get; }
    }
}
