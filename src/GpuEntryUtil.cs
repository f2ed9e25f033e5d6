/*
 * Extension methods that classify an AMD GpuEntry by device ID lists alone. Unlike GpuAdapter's
 * checks, they use no Vulkan extension data, so an ID on no list matches none of them.
 */
using System;
using System.Linq;

namespace Google.Draroro.HardwareInfo
{
  public static class GpuEntryUtil
  {
    public static bool IsAmdRdnaDevice(this GpuEntry entry) => entry.VendorId == AMD.VendorId && AmdDeviceInfo.AmdRdnaDeviceIds.Contains(entry.DeviceId);

    public static bool IsAmdPreRdnaDevice(this GpuEntry entry) => entry.VendorId == AMD.VendorId && AmdDeviceInfo.AmdPreRdnaDeviceIds.Contains(entry.DeviceId);

    public static bool IsAmdLegacyDevice(this GpuEntry entry) => entry.VendorId == AMD.VendorId && AmdDeviceInfo.AmdLegacyDeviceIds.Contains(entry.DeviceId);
  }
}
