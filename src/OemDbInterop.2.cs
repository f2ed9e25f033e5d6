using System.Runtime.InteropServices;

namespace Google.Draroro.HardwareInfo
{
public class OemDbInterop : IOemDbInterop
{
  public uint EnableVirtualizationForStage(int stage)
  {
    return NativeMethods.EnableVirtualizationForStage(stage);
  }

  public uint IsAutomaticVirtualizationSupportedForStage(int stage)
  {
    return NativeMethods.IsAutomaticVirtualizationSupportedForStage(stage);
  }

  private static class NativeMethods
  {
    [DllImport("oem_db.dll", EntryPoint = "EnableVirtualizationForStage")]
    public static extern uint EnableVirtualizationForStage(int stage);

    [DllImport("oem_db.dll", EntryPoint = "IsAutomaticVirtualizationSupportedForStage")]
    public static extern uint IsAutomaticVirtualizationSupportedForStage(int stage);
  }
}
}
