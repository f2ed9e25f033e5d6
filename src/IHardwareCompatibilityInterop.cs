/*
 * Declares native hardware queries for adapters, CPUID, refresh rate and flip model support; each
 * method returns an int status and delivers its data through ref parameters, and RawAdapter is the
 * struct the native side fills.
 */
using System;
using System.Runtime.InteropServices;

using System.Diagnostics.CodeAnalysis;

namespace Google.Draroro.HardwareInfo {
  public interface IHardwareCompatibilityInterop {
    /// <summary>
    /// Sequential layout keeps fields in declaration order, matching the native struct read through
    /// GetAdapter and GetAdapterV6.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:Accessible fields should begin with upper-case letter", Justification = "Interop.")]
    public struct RawAdapter {
      /// <summary>
      /// Name and DriverVersion are raw native pointers; callers must convert them to strings
      /// themselves.
      /// </summary>
      public readonly IntPtr Name;
      public readonly long Luid;
      public readonly uint VendorId;
      public readonly uint DeviceId;
      public readonly uint SubSysId;
      public readonly uint Revision;
      public readonly ulong DedicatedVideoMemory;
      public readonly ulong DedicatedSystemMemory;
      /// <summary>
      /// Marshaled as one byte to match the native field size.
      /// </summary>
      [MarshalAs(UnmanagedType.U1)]
      public readonly bool Uma;
      [MarshalAs(UnmanagedType.U1)]
      public readonly bool Software;
      public readonly IntPtr DriverVersion;
      public readonly ulong OutputCount;
    }

    int AdapterCount(ref uint count);

    int AdapterCountV6(ref uint count);

    int GetAdapter(uint index, ref RawAdapter rawAdapter);

    int GetAdapterV6(uint index, ref RawAdapter rawAdapter);

    int GetCpuid(uint function, uint subfunction, ref IHardwareCompatibilityLib.Cpuid cpuid);

    int GetHighestActiveRefreshRate(ref uint refreshRate);

    // GetDxgiFlipModelSupported exposes the flip model support for a particular
    // adapter LUID. Stack will convert to bool.
    int GetDxgiFlipModelSupported(long luid);

    // Same as old GetDxgiFlipModelSupported.
    int GetDxgiFlipModelSupportedV6(long luid);
  }
}
