/*
 * Holds one adapter's identity, memory sizes, driver details and Vulkan capability details as an
 * immutable record struct whose init properties default to unknown or false. Vendor checks compare
 * VendorId with fixed vendor IDs. AMD adapters are further sorted into RDNA, pre-RDNA or legacy
 * families by device ID lists, with the Vulkan atomic-float2 extension flag used as extra
 * evidence. The two manufacturer-string methods turn these checks into labels and fall back to the
 * Vendor text for any other vendor.
 */
using System;
using System.Linq;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
  /// <summary>
  /// Information on a GPU Adapter on the device.
  /// </summary>
  public readonly partial record struct GpuAdapter
  {
    private static readonly Logger _log = Logger.ForEnclosingType();

    /// <summary>
    /// The explicit parameterless constructor makes new GpuAdapter() run the property initializers.
    /// default(GpuAdapter) still skips them, leaving Name null and OutputCount zero.
    /// </summary>
    public GpuAdapter()
    {
    }

    // While this is adapter description, "Name" is used here for clarity.
    public string Name { get; init; } = "(Unknown)";
    public long Luid { get; init; } = 0;
    public uint DeviceId { get; init; } = 0;
    public uint VendorId { get; init; } = 0;
    public string Vendor { get; init; } = "(Unknown)";
    public ulong DedicatedSystemMemory { get; init; } = 0;
    public ulong DedicatedVideoMemory { get; init; } = 0;

    public bool IsNvidia => VendorId == NVidia.VendorId;
    public bool IsIntel => VendorId == Intel.VendorId;
    public bool IsAmd => VendorId == AMD.VendorId;

    public bool Software { get; init; } = false;
    public bool Uma { get; init; } = false;
    // Properties are from Vulkan.
    public VulkanDeviceProperties DeviceProperties { get; init; } = null;
    public string DriverVersion { get; init; } = "";
    public TriState Discrete { get; init; } = TriState.Unknown;
    public TriState Preferred { get; init; } = TriState.Unknown;
    public bool GuestAngleSupported { get; init; } = false;
    public bool VulkanBlocklisted { get; init; } = false;
    public bool GuestCompressionSupportedForNexus { get; init; } = false;

    /// <summary>
    /// Vulkan counts as usable only when guest ANGLE support is reported and the adapter is not
    /// blocklisted.
    /// </summary>
    public bool SupportsVulkan => GuestAngleSupported && !VulkanBlocklisted;

    // Returns false if VK_EXT_shader_atomic_float2 is not supported or if it is not known.
    public bool VkExtShaderAtomicFloat2Supported => DeviceProperties?.VkExtShaderAtomicFloat2Supported ?? false;

    public ulong OutputCount { get; init; } = 1;
    public DriverCurrentnessStatus DriverCurrentness { get; init; } = DriverCurrentnessStatus.Unknown;
    /// <summary>
    /// Defaults to null; the driver observer stores a null value as an empty cab path.
    /// </summary>
    public string NexusCabFile { get; init; } = null;
    public GpuFallbackType FallbackType { get; init; } = GpuFallbackType.None;

    /// <returns>
    /// The gpu manufacturer vendor with respect to architecture family.
    /// </returns>
    public string GetGpuManufacturerStringWithArchitecture()
    {
      // This consistency check only logs and does not change the string returned below.
      if (IsAmd)
      {
        bool isIdRdna = AmdDeviceInfo.AmdRdnaDeviceIds.Contains(DeviceId);

        // A device ID on the RDNA list without the extension flag is logged, and so is an ID off
        // the list with the flag. Missing DeviceProperties reads as no extension.
        if (isIdRdna && !VkExtShaderAtomicFloat2Supported)
        {
          _log.Error($"RDNA device (deviceId {DeviceId}) found but missing RNDA Vulkan extension.");
        }
        else if (!isIdRdna && VkExtShaderAtomicFloat2Supported)
        {
          _log.Error($"Non-RDNA device (deviceId {DeviceId}) supporting RDNA Vulkan extension.");
        }
      }

      // The AMD branch tests families in order: RDNA, then pre-RDNA, then legacy. An ID on the
      // RDNA list gives AMD_RDNA even if it is on other lists too. An ID on no list with null
      // DeviceProperties gives AMD_unknown.
      return (VendorId) switch
      {
        NVidia.VendorId => "Nvidia",
        AMD.VendorId => IsAmdRdnaDevice ? "AMD_RDNA"
          : (IsAmdPreRdnaDevice ? "AMD_preRDNA"
             : (IsAmdLegacyDevice ? "AMD_legacy" : "AMD_unknown")),
        Intel.VendorId => "Intel",
        _ => Vendor
      };
    }

    /// <returns>
    /// The gpu manufacturer vendor.
    /// </returns>
    public string GetGpuManufacturerString()
    {
      // Uses the same vendor mapping but without the AMD family split, so no consistency logging
      // happens here.
      return (VendorId) switch
      {
        NVidia.VendorId => "Nvidia",
        AMD.VendorId => "AMD",
        Intel.VendorId => "Intel",
        _ => Vendor
      };
    }

    // VK_EXT_shader_atomic_float2 is only supported by RDNA AMD gpus
    public bool IsAmdRdnaDevice => IsAmd && (AmdDeviceInfo.AmdRdnaDeviceIds.Contains(DeviceId) || (DeviceProperties?.VkExtShaderAtomicFloat2Supported ?? false));
    // VK_EXT_shader_atomic_float2 is not supported by pre-RDNA AMD gpus
    public bool IsAmdPreRdnaDevice => IsAmd && (AmdDeviceInfo.AmdPreRdnaDeviceIds.Contains(DeviceId) || DeviceProperties != null && !DeviceProperties.VkExtShaderAtomicFloat2Supported);
    /// <summary>
    /// The RDNA and pre-RDNA checks above also accept the extension flag, present or known absent.
    /// Legacy, by contrast, rests on the ID list alone.
    /// </summary>
    private bool IsAmdLegacyDevice => IsAmd && AmdDeviceInfo.AmdLegacyDeviceIds.Contains(DeviceId);

    /// <summary>
    /// Enumerates the current status between which driver is installed now on the device
    /// and the last official driver version.
    /// </summary>
    public enum DriverCurrentnessStatus
    {
      Unknown,
      Ancient,
      Outdated,
      OlderThanOs,
      Current
    }

    /// <summary>
    /// Enumerates the fallback types of a GPU adapter.
    /// </summary>
    public enum GpuFallbackType
    {
      None,
      AncientDriver,
      RegistryBypass,
      RetryMismatch,
    }
  }
}
