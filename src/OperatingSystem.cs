/*
 * Captures the running Windows version as a small immutable value. GetOperatingSystem reads the
 * major, minor and build numbers, the product name and the build lab from the Windows NT
 * CurrentVersion registry key through RegistryUtil. It takes the 64-bit flag from the runtime
 * environment, then packs everything into the struct.
 */
using System;
using System.Management;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Google.Draroro.Utils;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public readonly struct OperatingSystem
    {
        public OperatingSystem(int majorVersion, int minorVersion, int build, bool is64Bit, string productName, string buildLab)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            Build = build;
            Is64Bit = is64Bit;
            ProductName = productName;
            BuildLab = buildLab;
        }

        /// <summary>
        /// The init accessors let callers derive a modified copy with a with expression while the
        /// struct stays readonly.
        /// </summary>
        public int MajorVersion { get; init; }
        public int MinorVersion { get; init; }
        /// <summary>
        /// Built on each read from the two numbers, so major 10 and minor 0 give "10.0"; the build
        /// number is not included.
        /// </summary>
        public string Version => $"{MajorVersion}.{MinorVersion}";
        public int Build { get; init; }
        public bool Is64Bit { get; init; }
        public string ProductName { get; init; }
        public string BuildLab { get; init; }

        /// <summary>
        /// Every string value comes from the same registry key, so all fields describe one Windows
        /// installation.
        /// </summary>
        internal static OperatingSystem GetOperatingSystem()
        {
            // Can't assume C#'s OperatingSystem.

            var majorVersion = RegistryUtil.GetRegistryInt("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber");
            var minorVersion = RegistryUtil.GetRegistryInt("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMinorVersionNumber");
            var build = RegistryUtil.GetRegistryInt("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentBuildNumber");
            // This is the only field not read from the registry; it asks whether the operating
            // system, not the current process, is 64-bit.
            var is64Bit = Environment.Is64BitOperatingSystem;
            var productName = RegistryUtil.GetRegistryString("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName");
            var buildLab = RegistryUtil.GetRegistryString("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "BuildLab");

            return new OperatingSystem(majorVersion, minorVersion, build, is64Bit, productName, buildLab);
        }
    }
}
