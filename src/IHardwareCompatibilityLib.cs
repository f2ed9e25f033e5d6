using System.Runtime.InteropServices;

namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Managed view of the native hardware compatibility library.
  /// </summary>
  public interface IHardwareCompatibilityLib {
    // Registers of one CPUID query.
    [StructLayout(LayoutKind.Sequential)]
    public struct Cpuid {
      public uint Eax;
      public uint Ebx;
      public uint Ecx;
      public uint Edx;
    }

    Cpuid GetCpuid(uint function, uint subfunction = 0);

    DxgiAdapterInfo GetDxgiAdapterInfo(uint index);

    DxgiAdapterInfo GetDxgiAdapterInfoV6(uint index);

    int GetDxgiAdapterInfoCount(out uint count);

    int GetDxgiAdapterInfoCountV6(out uint count);

    // Forgets the adapters read so far, so the next lookups read them again.
    void ClearCache();

    bool GetDxgiFlipModelSupported(long? luid);

    bool GetDxgiFlipModelSupportedV6(long? luid);

    uint GetHighestActiveRefreshRate();
  }
}
