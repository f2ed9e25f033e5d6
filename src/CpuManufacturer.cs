using Google.Protobuf.Reflection;

namespace Google.Draroro.HardwareInfo {
  // CPU manufacturers.
  public enum CpuManufacturer {
    // CPU manufacturer not attempted and (it's) unknown.
    [OriginalName("CPU_MANUFACTURER_UNKNOWN")] Unknown = 0,
    // Intel CPU.
    [OriginalName("CPU_MANUFACTURER_INTEL")] Intel = 1,
    // AMD CPU.
    [OriginalName("CPU_MANUFACTURER_AMD")] Amd = 2,
  }
}
