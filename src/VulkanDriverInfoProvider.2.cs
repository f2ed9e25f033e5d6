using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Text.RegularExpressions;

using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public sealed class VulkanDriverInfo
    {
        public string DriverVersion { get; set; } = "";
        public string? CabFilePath { get; set; } = null;
        public string DriverJsonPath { get; set; } = "";
        // Driver Path json file needs to be added via the environment var
        // only in some use cases and not in every instance.
        public bool ForceAddDriverJsonPath { get; set; } = false;
    }

    public sealed class VulkanDriverInfoProvider : IVulkanDriverInfoProvider
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        public List<VulkanDriverInfo> GetVulkanDriverInfos()
        {
            var vulkanDriverInfos = new List<VulkanDriverInfo>();

            try
            {
                string baseKeyPath = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

                // Key to read
                using (RegistryKey? baseKey = Registry.LocalMachine.OpenSubKey(baseKeyPath))
                {
                    string[] subKeys = baseKey.GetSubKeyNames();

                    var regex = new Regex("^[0-9a-fA-F]{4}$");

                    foreach (string subKeyName in subKeys)
                    {
                        if (!regex.IsMatch(subKeyName))
                        {
                            continue;
                        }

                        using RegistryKey? subKey = baseKey.OpenSubKey(subKeyName);
                        if (subKey == null)
                        {
                            _log.Warn($"Failed to open device key {subKeyName}.");
                            continue;
                        }

                        // Read string value
                        string? vulkanDriver = subKey.GetValue("VulkanDriverName")?.ToString();

                        string? driverVersion = subKey.GetValue("DriverVersion")?.ToString();

                        string? matchingDeviceId = subKey.GetValue("MatchingDeviceId")?.ToString();

                        if (matchingDeviceId == null)
                        {
                            _log.Warn($"GPU Driver entry with null MatchingDeviceId.");
                            continue;
                        }

                        string? vendorIdHex = matchingDeviceId.Length >= 12 ? matchingDeviceId.Substring(8, 4).ToLower() : null;
                        string? provider = null;
                        string? nexusDriver = null;
                        uint? vendorId = null;
                        switch (vendorIdHex)
                        {
                            case "8086":
                                vendorId = 0x8086;
                                provider = "Intel";
                                nexusDriver = subKey.GetValue("UserModeDriverDxgCabinet")?.ToString();
                                break;

                            case "1002":
                                vendorId = 0x1002;
                                provider = "AMD";
                                nexusDriver = subKey.GetValue("VulkanDriverNameNexus")?.ToString();
                                break;

                            case "10de":
                                vendorId = 0x10de;
                                provider = "NVidia";
                                break;

                            default:
                                provider = subKey.GetValue("ProviderName")?.ToString();
                                break;
                        }

                        if (provider == null)
                        {
                            provider = "Unknown Provider";
                        }

                        string driverDesc = subKey.GetValue("DriverDesc")?.ToString() ?? "unknown";

                        if (driverVersion == null)
                        {
                            _log.Warn($"GPU Driver {driverDesc} in registry without driverVersion,", $"don't add to the VulkanDriverInfos.");
                            continue;
                        }

                        bool forceAddDriverJsonPath = false;
                        if (!File.Exists(vulkanDriver))
                        {
                            if (!vendorId.HasValue)
                            {
                                _log.Warn($"GPU Driver {driverDesc} from {provider} has no VulkanJsonPath defined .", $"Don't add to VulkanDriverInfos");
                                continue;
                            }
                            // The vulkanDriver path in this case is a .dll which means that it should be part of uers's GPU driver
                            // installation as well. This driver should be in the same folder where the user's driver path is
                            string[]? driverFiles = subKey.GetValue("UserModeDriverName") as string[];
                            if (string.IsNullOrEmpty(driverFiles?.FirstOrDefault()))
                            {
                                // Driver path does not exist either, don't need it.
                                _log.Warn($"GPU Driver {driverDesc}, version {driverVersion} missing VulkanDriverName and",
                                          $"UserModeDriverName. It's probably a driver installation error.",
                                          $"Don't add to the VulkanDriverInfos");
                                continue;
                            }
                            else if (!File.Exists(driverFiles[0]))
                            {
                                _log.Warn($"GPU Driver {driverDesc} has not matching registry key to actual installation.", $"Don't add to the VulkanDriverInfos.");
                                continue;
                            }

                            var computeVulkanDriverFromUserModeDriver = GetVulkanDriverFromD3DDriverFile(driverFiles[0], vendorId.Value);
                            if (!File.Exists(computeVulkanDriverFromUserModeDriver))
                            {
                                _log.Warn($"GPU Driver {driverDesc} version {driverVersion} does not have Vulkan support.");
                                continue;
                            }
                            vulkanDriver = computeVulkanDriverFromUserModeDriver;
                            forceAddDriverJsonPath = true;
                        }

                        vulkanDriverInfos.Add(
                            new VulkanDriverInfo()
                            {
                                DriverVersion = driverVersion,
                                CabFilePath = nexusDriver,
                                DriverJsonPath = vulkanDriver,
                                ForceAddDriverJsonPath = forceAddDriverJsonPath
                            });

                        if (nexusDriver != null)
                        {
                            _log.Info($"Found Nexus cab file: {nexusDriver} for {provider} driver {driverVersion}.");
                        }
                        else
                        {
                            _log.Info($"No Nexus cab file present for driver {driverVersion} from {provider}.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error($"Exception caught while parsing driver registy entries: {e.Message}");
            }

            return vulkanDriverInfos;
        }

        //
        // When the vulkanDriverName path does not exist some drivers will not be added to the system.
        // from the vulkan instance and some will. This method helps reconstruct those driver missing
        // paths. The assumption is that the vulkanJsonPath could be infered from the user mode driver
        // as it lives on the same folder. This has been test on several configurations to work.
        // As of (12/20/2024) no evidence of more weird cases exist.
        //
        public void SetEnvVariablesForMissingDrivers()
        {
            string? envMissingDriver = GetEnvVariableForMissingDrivers();
            if (envMissingDriver != null)
            {
                // Make sure that no crash will happen after setting this env variable or the user can do whatever
                // it wants up to the point of getting a retail version. The values on the device can always be
                // overwritten via DbgView logging system.
                _log.Info($"Adding {envMissingDriver} to VK_ADD_DRIVER_FILES for the driver missing registry entry.");
                System.Environment.SetEnvironmentVariable("VK_ADD_DRIVER_FILES", envMissingDriver);
            }
        }
        // Pass the drivers with VulkanDriver name issue to the vulkan instance adding
        // the json paths to the env var VK_ADD_DRIVER_FILES. This will take precedence over
        // what is locate in the registry. Return null if no driver issue exist. This step is required
        // for those drivers that have an outdated VulkanDriverName registry key value.
        private string? GetEnvVariableForMissingDrivers()
        {
            List<VulkanDriverInfo> vulkanDriver = GetVulkanDriverInfos();
            IEnumerable<string> missingVulkanDrivers =
                vulkanDriver.Where(info => info.ForceAddDriverJsonPath)
                            .Select(info => info.DriverJsonPath);

            if (!missingVulkanDrivers.Any())
            {
                return null;
            }
            return string.Join(";", missingVulkanDrivers);
        }

        private string GetVulkanDriverFromD3DDriverFile(string driverFilePath, uint vendorId)
        {
            string filePath = Path.GetDirectoryName(driverFilePath);

            string vulkanJsonFileName = GetVulkanJsonNameFromKnownVendorId(vendorId);

            return Path.Combine(filePath, vulkanJsonFileName);
        }

        // This mapping only works with Intel, NVidia and AMD providers.
        private static string? GetVulkanJsonNameFromKnownVendorId(uint vendorId)
        {
            switch (vendorId)
            {
                case 0x1002: return "amd-vulkan64.json";
                case 0x8086: return "igvk64.json";
                case 0x10de: return "nv-vk64.json";
                default:
                    _log.Error($"GetVulkanJsonNameFromKnownVendorId should never be called without a known vendorId");
                    return null;
            }
        }
    }
}
