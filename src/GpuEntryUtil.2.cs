namespace Google.Draroro.HardwareInfo
{
public static class GpuEntryUtil
{
  // Amd devices use some of the exact same deviceIds for different types of GPUs.
  // Ensure that deviceId and vendor match before checking generation.
  public static bool IsAmdRdnaDevice(this GpuEntry entry)
  {
    return entry.VendorId == AmdDeviceInfo.AmdVendorId && AmdDeviceInfo.AmdRdnaDeviceIds.Contains(entry.DeviceId);
  }

  public static bool IsAmdPreRdnaDevice(this GpuEntry entry)
  {
    return entry.VendorId == AmdDeviceInfo.AmdVendorId && AmdDeviceInfo.AmdPreRdnaDeviceIds.Contains(entry.DeviceId);
  }

  public static bool IsAmdLegacyDevice(this GpuEntry entry)
  {
    return entry.VendorId == AmdDeviceInfo.AmdVendorId && AmdDeviceInfo.AmdLegacyDeviceIds.Contains(entry.DeviceId);
  }
}
}
