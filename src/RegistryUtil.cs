/*
 * Reads single registry values with fallbacks. GetRegistryValue opens the hive in the requested
 * view and then the sub key. The typed helpers call it with a null default, so they can spot a
 * missing value and use their own default.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Google.Draroro.Utils;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.registryhive?view=netframework-4.7.2
    /// </summary>
    public static class RegistryUtil
    {
        /// <param name="registryView">Registry64 returns 64-bit registry value. Registry32 is for 32-bit PCs. </param>
        /// <param name="registryHive">
        /// <example> HKEY_LOCAL_MACHINE root: HKEY_LOCAL_MACHINE, SOFTWARE\Microsoft\Direct3D, ReleaseVersion </example>
        /// <example> CURRENT_USER root: HKEY_CURRENT_USER, 2D Array States\State1, 0 </example>
        /// <example> CLASSES_ROOT root: HKEY_CLASSES_ROOT, .3mf, Generator </example>
        /// </param>
        public static object GetRegistryValue(
            string keyPath,
            string name,
            object defaultValue,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    using (var key = baseKey.OpenSubKey(keyPath))
                    {
                        return key?.GetValue(name, defaultValue) ?? defaultValue;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error($"Error reading registry {registryHive}\\{keyPath}\\{name}: {e}");
            }

            return defaultValue;
        }

        public static int GetRegistryInt(
            string keyPath,
            string name,
            int defaultValue = 0,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64
        )
        {
            var regValue = GetRegistryValue(keyPath, name, null, registryHive, registryView);
            if (regValue == null)
            {
                return defaultValue;
            }

            if (int.TryParse(regValue.ToString(), out var v))
            {
                return v;
            }

            _log.Warn($"Can't parse int from registry value {regValue} at {registryHive}\\{keyPath}\\{name}");
            return defaultValue;
        }

        public static string GetRegistryString(
            string keyPath,
            string name,
            string defaultValue = "",
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            return (GetRegistryValue(keyPath, name, null, registryHive, registryView) ?? defaultValue).ToString();
        }

        private static readonly Logger _log = Logger.ForEnclosingType();
    }
}
