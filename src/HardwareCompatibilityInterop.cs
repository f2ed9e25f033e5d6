/*
 * Thin P/Invoke layer over the native hardware_compatibility.dll: each public method forwards its
 * arguments to the export with the matching name using the cdecl convention and returns the native
 * int status unchanged. Results come back through ref parameters that the native code fills in.
 * The class implements IHardwareCompatibilityInterop, so HardwareCompatibilityLib depends only on
 * the interface and can be given a different implementation.
 */
using System.Runtime.InteropServices;

namespace Google.Draroro.HardwareInfo
{
public class HardwareCompatibilityInterop : IHardwareCompatibilityInterop
{
  private const string DllName = "hardware_compatibility.dll";

  private static class NativeMethods
  {
    [DllImport(
      DllName,
      EntryPoint = "adapter_count",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int AdapterCount(ref uint count);

    [DllImport(
      DllName,
      EntryPoint = "adapter_count_v6",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int AdapterCountV6(ref uint count);

    [DllImport(
      DllName,
      EntryPoint = "get_adapter",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetAdapter(uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter);

    [DllImport(
      DllName,
      EntryPoint = "get_adapter_v6",
      CallingConvention = CallingConvention.Cdecl )]
    public static extern int GetAdapterV6( uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter );

    [DllImport(
      DllName,
      EntryPoint = "get_cpuid",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetCpuid(uint function, uint subfunction, ref IHardwareCompatibilityLib.Cpuid cpuid);
    
    [DllImport(
      DllName,
      EntryPoint = "get_highest_active_refresh_rate",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetHighestActiveRefreshRate(ref uint refreshRate);
    
    [DllImport(
      DllName,
      EntryPoint = "get_dxgi_flip_model_supported",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetDxgiFlipModelSupported( long luid );

    [DllImport(
      DllName,
      EntryPoint = "get_dxgi_flip_model_supported_v6",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetDxgiFlipModelSupportedV6( long luid );
  }

  public int AdapterCount(ref uint count)
  {
    return NativeMethods.AdapterCount(ref count);
  }

  public int AdapterCountV6(ref uint count)
  {
    return NativeMethods.AdapterCountV6( ref count );
  }
  
  public int GetAdapter(uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter)
  {
    return NativeMethods.GetAdapter(index, ref rawAdapter);
  }

  public int GetAdapterV6( uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter )
  {
    return NativeMethods.GetAdapterV6( index, ref rawAdapter );
  }

  public int GetCpuid(uint function, uint subfunction, ref IHardwareCompatibilityLib.Cpuid cpuid)
  {
    return NativeMethods.GetCpuid(function, subfunction, ref cpuid);
  }

  public int GetHighestActiveRefreshRate(ref uint refreshRate)
  {
    return NativeMethods.GetHighestActiveRefreshRate(ref refreshRate);
  }
  
  public int GetDxgiFlipModelSupported( long luid )
  {
    return NativeMethods.GetDxgiFlipModelSupported( luid );
  }
  public int GetDxgiFlipModelSupportedV6( long luid )
  {
    return NativeMethods.GetDxgiFlipModelSupportedV6( luid );
  }
}
}
