/*
 * Wraps the kernel32 calls for firmware type, installed memory, volume information and the last
 * Win32 error behind IKernel32NativeMethods. Each member of Kernel32NativeMethods only forwards to
 * a private P/Invoke declaration. The class holds no state, so the one static Instance can be
 * shared.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Google.Draroro.Utils.SystemNative
{
    /// <summary>
    /// The kernel32 calls the library makes, behind an interface so callers can be given another.
    /// </summary>
    public interface IKernel32NativeMethods
    {
        enum FirmwareType
        {
            FirmwareTypeUnknown = 0,
            FirmwareTypeBios = 1,
            FirmwareTypeUefi = 2,
            FirmwareTypeMax = 3,
        }

        /// <summary>
        /// The ref value is filled in only when the call returns true; on false, read GetLastError
        /// for the reason.
        /// </summary>
        bool GetFirmwareType(ref FirmwareType firmwareType);

        /// <summary>
        /// The total is in kilobytes, so divide by 1024 for megabytes: 16777216 KB is 16384 MB.
        /// </summary>
        bool GetPhysicallyInstalledSystemMemory(out ulong totalMemoryInKilobytes);

        bool GetVolumeInformation(string lpRootPathName, StringBuilder? lpVolumeNameBuffer, uint nVolumeNameSize,
            out uint lpVolumeSerialNumber, out uint lpMaximumComponentLength, out uint lpFileSystemFlags,
            StringBuilder? lpFileSystemNameBuffer, uint nFileSystemNameSize);

        int GetLastError();
    }

    /// <summary>
    /// Forwards each call to kernel32.dll.
    /// </summary>
    public sealed class Kernel32NativeMethods : IKernel32NativeMethods
    {
        public static IKernel32NativeMethods Instance { get; } = new Kernel32NativeMethods();

        public bool GetFirmwareType(ref IKernel32NativeMethods.FirmwareType firmwareType)
        {
            return NativeMethods.GetFirmwareType(ref firmwareType);
        }

        public bool GetPhysicallyInstalledSystemMemory(out ulong totalMemoryInKilobytes)
        {
            return NativeMethods.GetPhysicallyInstalledSystemMemory(out totalMemoryInKilobytes);
        }

        public bool GetVolumeInformation(string lpRootPathName, StringBuilder? lpVolumeNameBuffer, uint nVolumeNameSize,
            out uint lpVolumeSerialNumber, out uint lpMaximumComponentLength, out uint lpFileSystemFlags,
            StringBuilder? lpFileSystemNameBuffer, uint nFileSystemNameSize)
        {
            return NativeMethods.GetVolumeInformation(lpRootPathName, lpVolumeNameBuffer, nVolumeNameSize,
                out lpVolumeSerialNumber, out lpMaximumComponentLength, out lpFileSystemFlags,
                lpFileSystemNameBuffer, nFileSystemNameSize);
        }

        public int GetLastError()
        {
            // Gives the error saved by the most recent P/Invoke on this thread that was declared
            // with SetLastError = true. Call it straight after the failing call, before any other
            // P/Invoke replaces the saved error.
            return Marshal.GetLastPInvokeError();
        }

        private static class NativeMethods
        {
            /// <summary>
            /// SetLastError = true is what makes the runtime save the Win32 error for GetLastError;
            /// MarshalAs Bool reads the 4-byte Win32 BOOL.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetFirmwareType(ref IKernel32NativeMethods.FirmwareType firmwareType);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetPhysicallyInstalledSystemMemory(out ulong totalMemoryInKilobytes);

            /// <summary>
            /// Binds the ANSI entry point, so the StringBuilder buffers are filled with ANSI text
            /// and their sizes are counted in characters. A null builder with size 0 skips that
            /// string.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformationA", CharSet = CharSet.Ansi, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetVolumeInformation(string lpRootPathName, StringBuilder? lpVolumeNameBuffer,
                uint nVolumeNameSize, out uint lpVolumeSerialNumber, out uint lpMaximumComponentLength,
                out uint lpFileSystemFlags, StringBuilder? lpFileSystemNameBuffer, uint nFileSystemNameSize);
        }
    }
}
