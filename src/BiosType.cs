/*
 * Protobuf enum of firmware kinds, numbered like IKernel32NativeMethods.FirmwareType: 0 unknown, 1
 * legacy BIOS, 2 UEFI.
 */
using Google.Protobuf.Reflection;

namespace Google.Draroro.HardwareInfo {
  // Firmware interface of the system.
  public enum BiosType {
    [OriginalName("BIOS_TYPE_UNKNOWN")] Unknown = 0,
    [OriginalName("BIOS_TYPE_LEGACY")] Legacy = 1,
    [OriginalName("BIOS_TYPE_UEFI")] Uefi = 2,
  }
}
