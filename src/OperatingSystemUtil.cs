/*
 * Builds an OperatingSystem record from the Windows NT CurrentVersion registry key plus
 * Environment.Is64BitOperatingSystem, reading the values through RegistryUtil.
 */
using Google.Play.Games.Logging;
using System;

namespace Google.Draroro.HardwareInfo
{
    internal class OperatingSystemUtil
    {
        private const string RegKeyCurrentVersion = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";

        private static readonly Logger _log = Logger.ForEnclosingType();

        internal static OperatingSystem GetOperatingSystem()
        {
            try {
                // Every read uses the 64-bit registry view, so a 32-bit process sees the native
                // key rather than the WOW64-redirected copy. RegistryUtil already turns read
                // failures into defaults, so a missing value becomes 0 for numbers and an empty
                // string for text. Numbers are parsed from their text form, so a value of "12345"
                // gives 12345.
                return new OperatingSystem
                {
                    // https://learn.microsoft.com/en-us/windows/win32/sysinfo/operating-system-version
                    MajorVersion = RegistryUtil.GetRegistryInt(RegKeyCurrentVersion, "CurrentMajorVersionNumber",
                        registryView: Microsoft.Win32.RegistryView.Registry64),
                    MinorVersion = RegistryUtil.GetRegistryInt(RegKeyCurrentVersion, "CurrentMinorVersionNumber",
                        registryView: Microsoft.Win32.RegistryView.Registry64),
                    Build = RegistryUtil.GetRegistryInt(RegKeyCurrentVersion, "CurrentBuildNumber",
                        registryView: Microsoft.Win32.RegistryView.Registry64),
                    Is64Bit = Environment.Is64BitOperatingSystem,
                    ProductName = RegistryUtil.GetRegistryString(RegKeyCurrentVersion, "ProductName", "",
                        registryView: Microsoft.Win32.RegistryView.Registry64),
                    BuildLab = RegistryUtil.GetRegistryString(RegKeyCurrentVersion, "BuildLab", "",
                        registryView: Microsoft.Win32.RegistryView.Registry64)
                };
            }
            catch (Exception ex)
            {
                // Any exception that still escapes gives a default OperatingSystem instead of
                // failing the caller.
                _log.Warn($"Failed to retrieve operating system information. {ex:full}");
                return new OperatingSystem();
            }
        }
    }
}
