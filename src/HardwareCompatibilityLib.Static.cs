/*
 * Wraps a native hardware library through P/Invoke to report the GPU adapter count, details for
 * each adapter, and CPUID register values. GetAdapter fills a RawAdapter from native code and
 * copies it into a managed Adapter. During the copy it turns the two pointer fields into strings
 * and adds a vendor name. Results are stored per index in a static dictionary under a lock.
 * Failures are logged and returned as null, and that null is usually cached so the index is not
 * queried again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Google.Play.Games.Logging;
using Google.Draroro.Utils;

namespace Google.Draroro.HardwareInfo
{
    public partial class HardwareCompatibilityLib
    {
        private const string DLL = "hardware_compatibility.dll";
        /// <summary>
        /// Shared cache keyed by adapter index. A null value records a failed lookup, so later
        /// calls return null without calling native code. It is only read or written inside the
        /// lock in GetAdapter.
        /// </summary>
        private static readonly Dictionary<uint, Adapter?> _adapterCache = new Dictionary<uint, Adapter?>();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern int adapter_count(ref uint count);

        /// <summary>
        /// Field order and sizes must match the native struct exactly, because get_adapter writes
        /// into it by reference. Name and DriverVersion arrive as native pointers rather than
        /// strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct RawAdapter
        {
            public readonly IntPtr Name;
            public readonly Int64 Luid;
            public readonly UInt32 VendorId;
            public readonly UInt32 DeviceId;
            public readonly UInt32 SubSysId;
            public readonly UInt32 Revision;
            public readonly UInt64 DedicatedVideoMemory;
            public readonly UInt64 DedicatedSystemMemory;
            /// <summary>
            /// Each flag is marshaled as one byte. The default bool marshaling uses four bytes,
            /// which would shift every field after it.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public readonly Boolean Uma;
            [MarshalAs(UnmanagedType.U1)]
            public readonly Boolean Software;
            public readonly IntPtr DriverVersion;
            public readonly UInt64 OutputCount;
        };

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_adapter(UInt32 index, ref RawAdapter rawAdapter);

        /// <summary>
        /// Managed copy of RawAdapter with real strings in place of pointers, plus a Vendor name
        /// derived from VendorId.
        /// </summary>
        internal struct Adapter
        {
            public string Name;
            public Int64 Luid;
            public UInt32 VendorId;
            public UInt32 DeviceId;
            public string Vendor;
            public UInt32 SubSysId;
            public UInt32 Revision;
            public UInt64 DedicatedVideoMemory;
            public UInt64 DedicatedSystemMemory;
            public bool Uma;
            public bool Software;
            public string DriverVersion;
            public UInt64 OutputCount;
        }

        internal struct Cpuid
        {
            public uint Eax;
            public uint Ebx;
            public uint Ecx;
            public uint Edx;
        }

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_cpuid(uint function, uint subfunction, ref Cpuid cpuid);

        /// <summary>
        /// Returns null when the native status is nonzero and logs that status in hex. A successful
        /// call that reports zero adapters returns 0, not null.
        /// </summary>
        public static uint? AdapterCount()
        {
            uint count = 0;
            var result = adapter_count(ref count);
            if (result != 0)
            {
                _log.Warn($"Failed to get gpu adapter count: 0x{result:X}");
                return null;
            }
            return count;
        }

        internal static Adapter? GetAdapter(uint index)
        {
            // The whole lookup, including the native call, runs under the lock. Concurrent callers
            // asking for an uncached index therefore produce a single native call.
            using (Lock.On(_adapterCache))
            {
                if (_adapterCache.TryGetValue(index, out Adapter? adapter))
                {
                    return adapter;
                }

                try
                {
                    RawAdapter rawAdapter = default;
                    var result = get_adapter(index, ref rawAdapter);
                    if (result != 0)
                    {
                        _log.Warn($"Failed to get gpu adapter: 0x{result:X}");
                        // A null is cached for this index, so a nonzero status is never retried
                        // while the process runs.
                        _adapterCache[index] = null;
                        return null;
                    }

                    // Both pointer fields are converted through ConvertToStringAndFree here.
                    // Vendor is computed from VendorId instead of being read from native code.
                    adapter = new Adapter
                    {
                        Name = ConvertToStringAndFree(rawAdapter.Name),
                        Luid = rawAdapter.Luid,
                        DeviceId = rawAdapter.DeviceId,
                        VendorId = rawAdapter.VendorId,
                        Vendor = GetVendorName(rawAdapter.VendorId),
                        SubSysId = rawAdapter.SubSysId,
                        Revision = rawAdapter.Revision,
                        DedicatedSystemMemory = rawAdapter.DedicatedSystemMemory,
                        DedicatedVideoMemory = rawAdapter.DedicatedVideoMemory,
                        Software = rawAdapter.Software,
                        Uma = rawAdapter.Uma,
                        DriverVersion = ConvertToStringAndFree(rawAdapter.DriverVersion),
                        OutputCount = rawAdapter.OutputCount
                    };

                    _adapterCache[index] = adapter;

                    return adapter;
                }
                catch (Exception ex)
                {
                    _log.Warn($"Failed to get gpu adapter: {ex}");

                    // An AccessViolationException is the only failure left uncached, so the next
                    // call for this index asks the native library again. Any other exception
                    // caches null, the same as a failed status.
                    if (!(ex is AccessViolationException))
                    {
                        _adapterCache[index] = null;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// The subfunction is always 0. The struct starts all zero, so any register the native call
        /// does not write reads as 0.
        /// </summary>
        internal static Cpuid GetCpuid(uint function)
        {
            Cpuid id = default;

            get_cpuid(function, 0, ref id);

            return id;
        }
    }
}
