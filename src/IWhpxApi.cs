using System.Runtime.InteropServices;

namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Windows Hypervisor Platform capability query.
  /// </summary>
  public interface IWhpxApi {
    public enum WHvCapabilityCode : uint {
      WHvCapabilityCodeHypervisorPresent = 0x00000000,
    }

    // The capability buffer; only the hypervisor-present answer is read.
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct WHvCapability {
      [FieldOffset(0)]
      [MarshalAs(UnmanagedType.Bool)]
      public bool HypervisorPresent;
    }

    uint WHvGetCapability(WHvCapabilityCode capabilityCode, ref WHvCapability capabilityBuffer,
      uint capabilityBufferSizeInBytes, ref uint writtenSizeInBytes);
  }
}
