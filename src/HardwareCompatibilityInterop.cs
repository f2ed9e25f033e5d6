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
        /// <summary>
        /// DllImport declarations must be static extern, so they are kept in this nested class; the
        /// DLL is loaded when one of them is first called, and a missing DLL or export surfaces as
        /// an exception from that call.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int adapter_count(ref uint count);

            [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int adapter_count_v6(ref uint count);

            [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int get_adapter(uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter);

            [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int get_adapter_v6(uint index,
                                                    ref IHardwareCompatibilityInterop.RawAdapter rawAdapter);

            [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int get_cpuid(uint function, uint subfunction, ref IHardwareCompatibilityLib.Cpuid cpuid);

            [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int get_highest_active_refresh_rate(ref uint refreshRate);

            /// <summary>
            /// The flip-model checks take the adapter LUID as a 64-bit value and return only a
            /// status, which HardwareCompatibilityLib reads as supported when it is 0.
            /// </summary>
            [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int get_dxgi_flip_model_supported(long luid);

            [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int get_dxgi_flip_model_supported_v6(long luid);
        }

        private const string DllName = "hardware_compatibility.dll";

        /// <summary>
        /// The count passed in is whatever the caller set; HardwareCompatibilityLib zeroes it
        /// first, so a failing call that writes nothing leaves 0.
        /// </summary>
        public int AdapterCount(ref uint count)
        {
            return NativeMethods.adapter_count(ref count);
        }

        public int AdapterCountV6(ref uint count)
        {
            return NativeMethods.adapter_count_v6(ref count);
        }

        /// <summary>
        /// The RawAdapter's Name and DriverVersion are native pointers that
        /// HardwareCompatibilityLib later frees with Marshal.FreeCoTaskMem, so each filled struct
        /// must be mapped once and only once.
        /// </summary>
        public int GetAdapter(uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter)
        {
            return NativeMethods.get_adapter(index, ref rawAdapter);
        }

        public int GetAdapterV6(uint index, ref IHardwareCompatibilityInterop.RawAdapter rawAdapter)
        {
            return NativeMethods.get_adapter_v6(index, ref rawAdapter);
        }

        /// <summary>
        /// The Cpuid struct is filled by reference; the int status is returned but not inspected by
        /// HardwareCompatibilityLib.GetCpuid.
        /// </summary>
        public int GetCpuid(uint function, uint subfunction, ref IHardwareCompatibilityLib.Cpuid cpuid)
        {
            return NativeMethods.get_cpuid(function, subfunction, ref cpuid);
        }

        public int GetHighestActiveRefreshRate(ref uint refreshRate)
        {
            return NativeMethods.get_highest_active_refresh_rate(ref refreshRate);
        }

        public int GetDxgiFlipModelSupported(long luid)
        {
            return NativeMethods.get_dxgi_flip_model_supported(luid);
        }

        public int GetDxgiFlipModelSupportedV6(long luid)
        {
            return NativeMethods.get_dxgi_flip_model_supported_v6(luid);
        }
    }
}
