/*
 * Reads single registry values with fallbacks. GetRegistryValue opens the hive in the requested
 * view and then the sub key. The typed helpers call it with a null default, so they can spot a
 * missing value and use their own default.
 */
using System;
using Google.Play.Games.Logging;
using Microsoft.Win32;

namespace Google.Draroro.HardwareInfo
{
    public static class RegistryUtil
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        public static object? GetRegistryValue(string keyPath, string name, object? defaultValue,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            try
            {
                // Both keys are disposed on exit. A missing sub key makes OpenSubKey return null,
                // which gives defaultValue, and any exception, such as denied access, is logged
                // and also gives defaultValue.
                using (var key = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    using (var subKey = key.OpenSubKey(keyPath))
                    {
                        return subKey?.GetValue(name, defaultValue) ?? defaultValue;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error reading registry {registryHive}\\{keyPath}\\{name}: {ex}");
                return defaultValue;
            }
        }

        public static int GetRegistryInt(string keyPath, string name, int defaultValue = 0,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            var value = GetRegistryValue(keyPath, name, null, registryHive, registryView);
            if (value == null)
            {
                return defaultValue;
            }

            // Parses the text form, so a DWORD 10 and a string "10" both give 10, while "abc" or a
            // number outside the int range logs a warning and returns defaultValue.
            if (int.TryParse(value.ToString(), out int intResult))
            {
                return intResult;
            }
            else
            {
                _log.Warn($"Can't parse int from registry value {value} at {registryHive}\\{keyPath}\\{name}");
                return defaultValue;
            }
        }

        public static string GetRegistryString(string keyPath, string name, string defaultValue = "",
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            // A value that is not a string comes back as its ToString text, for example a DWORD 10
            // as "10".
            return (GetRegistryValue(keyPath, name, null, registryHive, registryView) ?? defaultValue).ToString();
        }
    }
}
