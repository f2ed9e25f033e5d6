/*
 * Lists selectable Vulkan drivers from the registry. A fixed "Default" entry with an empty path
 * comes first, then one entry for each adapter subkey under the class key that has a driver
 * description and names a Vulkan driver file that exists on disk.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Google.Draroro.HardwareInfo
{
    public sealed class VulkanDevice
    {
        public static List<VulkanDevice> GetVulkanDeviceList()
        {
            List<VulkanDevice> vulkanDevices = new List<VulkanDevice>()
            {
                new VulkanDevice { Name = "Default", JsonPath = "" }
            };
            string basePath = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
            using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(basePath))
            {
                string[] subKeyNames = baseKey.GetSubKeyNames();
                // Only subkeys named with exactly four hex digits, such as "0000" or "0001", are
                // read; other subkeys under the class key are ignored.
                Regex regex = new Regex("^[0-9a-fA-F]{4}$");

                foreach (string subKeyName in subKeyNames)
                {
                    if (regex.IsMatch(subKeyName))
                    {
                        using (RegistryKey subKey = baseKey.OpenSubKey(subKeyName))
                        {
                            object vulkanDriverName = subKey.GetValue("VulkanDriverName");
                            object driverDescription = subKey.GetValue("DriverDesc");

                            string driverNameStr = vulkanDriverName?.ToString();
                            string driverDescStr = driverDescription?.ToString();

                            // An entry needs both values present and the driver path pointing at
                            // an existing file; a subkey with a stale path is dropped without
                            // logging.
                            if (driverNameStr != null && driverDescStr != null && File.Exists(driverNameStr))
                            {
                                vulkanDevices.Add(new VulkanDevice { Name = driverDescStr, JsonPath = driverNameStr });
                            }
                        }
                    }
                }

                return vulkanDevices;
            }
        }

        public string Name { get; set; }

        public string JsonPath { get; set; }
    }
}
