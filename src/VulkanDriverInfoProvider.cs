/*
 * Scans the display-driver entries under a fixed registry class key and describes each installed
 * driver's Vulkan manifest, version and optional Nexus cab file. When an entry's registered
 * VulkanDriverName file is missing, it is rescued for three known vendor IDs by looking for a
 * vendor-specific manifest next to the first UserModeDriverName file, and such entries are flagged
 * ForceAddDriverJsonPath. SetEnvVariablesForMissingDrivers repeats the scan and writes the flagged
 * manifest paths into VK_ADD_DRIVER_FILES so the Vulkan loader can find those drivers. Any
 * exception during a scan ends it and returns the entries gathered so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Google.Play.Games.Logging;
using Google.Play.Games;

namespace Google.Draroro.HardwareInfo;

/// <summary>
/// DriverJsonPath holds either the registered VulkanDriverName path or a manifest path derived from
/// the D3D driver's directory, and ForceAddDriverJsonPath is true only in the derived case.
/// </summary>
public sealed class VulkanDriverInfo
{
    public string DriverVersion { get; set; } = "";
    public string DriverJsonPath { get; set; } = "";
    public string? CabFilePath { get; set; }
    public bool ForceAddDriverJsonPath { get; set; }
}

public sealed class VulkanDriverInfoProvider : IVulkanDriverInfoProvider
{
    private static readonly Logger _log = Logger.ForEnclosingType();

    public List<VulkanDriverInfo> GetVulkanDriverInfos()
    {
        // Created outside the try block so that entries added before an exception are still
        // returned.
        var vulkanDriverInfos = new List<VulkanDriverInfo>();
        try
        {
            // Locate GPU Driver Key in Registry
            string subKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
            using var localKey = Registry.LocalMachine.OpenSubKey(subKey);
            var deviceKeyNames = localKey.GetSubKeyNames();
            // Keeps only subkey names of exactly four hex digits, such as 0000 or 001F; every
            // other subkey is skipped.
            var regex = new Regex("^[0-9a-fA-F]{4}$");
            foreach (var deviceKeyName in deviceKeyNames)
            {
                if (!regex.IsMatch(deviceKeyName)) continue;
                using var deviceKey = localKey.OpenSubKey(deviceKeyName);

                if (deviceKey is null)
                {
                    _log.Warn($"Failed to open device key {deviceKeyName}.");
                    continue;
                }

                // Get Driver Filepath
                string? driverFilePath = deviceKey.GetValue("VulkanDriverName")?.ToString();

                // Get Driver Version
                string? driverVersion = deviceKey.GetValue("DriverVersion")?.ToString();

                // Get DeviceID and VendorID
                string? matchingDeviceId = deviceKey.GetValue("MatchingDeviceId")?.ToString();
                if (matchingDeviceId is null)
                {
                    _log.Warn($"GPU Driver entry with null MatchingDeviceId.");
                    continue;
                }
                // Takes four characters from index 8, after an eight-character prefix:
                // "PCI\VEN_ABCD&DEV_0001" gives "abcd". Lowercasing lets upper-case IDs match the
                // lowercase cases below, and an ID shorter than 12 characters gives null, which
                // falls to the default case.
                string? vendorIdStr = matchingDeviceId.Length >= 12 ? matchingDeviceId.Substring(8, 4).ToLower() : null;

                string? vendorName = null;
                string? nexusCabFilePath = null;
                uint? vendorIdUint = default;
                // Only the three named cases set vendorIdUint; the default case leaves it null,
                // which later blocks the manifest fallback for that entry.
                switch (vendorIdStr)
                {
                    case "8086":
                        vendorIdUint = Intel.VendorId;
                        vendorName = "Intel";
                        nexusCabFilePath = deviceKey.GetValue("UserModeDriverDxgCabinet")?.ToString();
                        break;
                    case "1002":
                        vendorIdUint = AMD.VendorId;
                        vendorName = "AMD";
                        nexusCabFilePath = deviceKey.GetValue("VulkanDriverNameNexus")?.ToString();
                        break;
                    case "10de":
                        vendorIdUint = NVidia.VendorId;
                        vendorName = "NVidia";
                        break;
                    default:
                        vendorName = deviceKey.GetValue("ProviderName")?.ToString() ?? "Unknown Provider";
                        break;
                }

                string driverDesc = deviceKey.GetValue("DriverDesc")?.ToString() ?? "unknown";

                // Checked after the vendor lookup so the log can name the driver; an entry without
                // DriverVersion is never added.
                if (driverVersion is null)
                {
                    _log.Warn($"GPU Driver {driverDesc} in registry without driverVersion,",
                              $"don't add to the VulkanDriverInfos.");
                    continue;
                }

                bool forceAddDriverJsonPath = false;
                // File.Exists returns false for a null path, so a missing VulkanDriverName value
                // also enters this fallback.
                if (!File.Exists(driverFilePath))
                {
                    if (vendorIdUint is null)
                    {
                        _log.Warn($"GPU Driver {driverDesc} from {vendorName} has no VulkanJsonPath defined .",
                                  $"Don't add to VulkanDriverInfos");
                        continue;
                    }

                    // Read as a multi-string value; a value of any other type makes the cast null,
                    // and the entry is skipped below.
                    var usermodeDriverName = deviceKey.GetValue("UserModeDriverName") as string[];
                    if (string.IsNullOrEmpty(usermodeDriverName?.FirstOrDefault()))
                    {
                        _log.Warn($"GPU Driver {driverDesc}, version {driverVersion} missing VulkanDriverName and",
                                  $"UserModeDriverName. It's probably a driver installation error.",
                                  $"Don't add to the VulkanDriverInfos");
                        continue;
                    }

                    if (!File.Exists(usermodeDriverName[0]))
                    {
                        _log.Warn($"GPU Driver {driverDesc} has not matching registry key to actual installation.",
                                  $"Don't add to the VulkanDriverInfos.");
                        continue;
                    }

                    var fakedDriverPath = GetVulkanDriverFromD3DDriverFile(usermodeDriverName[0], vendorIdUint.Value);
                    if (!File.Exists(fakedDriverPath))
                    {
                        _log.Warn($"GPU Driver {driverDesc} version {driverVersion} does not have Vulkan support.");
                        continue;
                    }
                    driverFilePath = fakedDriverPath;
                    // Marks the entry for VK_ADD_DRIVER_FILES, because the loader cannot find this
                    // manifest through the registry.
                    forceAddDriverJsonPath = true;
                }

                vulkanDriverInfos.Add(new VulkanDriverInfo
                {
                    DriverVersion = driverVersion,
                    CabFilePath = nexusCabFilePath,
                    DriverJsonPath = driverFilePath,
                    ForceAddDriverJsonPath = forceAddDriverJsonPath
                });

                // Logging only; a missing cab file does not stop the entry from being added.
                if (nexusCabFilePath is not null)
                {
                    _log.Info($"Found Nexus cab file: {nexusCabFilePath} for {vendorName} driver {driverVersion}.");
                }
                else
                {
                    _log.Info($"No Nexus cab file present for driver {driverVersion} from {vendorName}.");
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged, and the remaining registry subkeys after the failing one
            // are not visited.
            _log.Error($"Exception caught while parsing driver registy entries: {ex.Message}");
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
        // Joins the vendor's manifest name to the D3D driver file's directory, so the result
        // depends only on that directory and the vendor ID.
        return Path.Combine(
            Path.GetDirectoryName(driverFilePath)!,
            GetVulkanJsonNameFromKnownVendorId(vendorId));
    }

    // Assumption: We have checked that the driver is not from Microsoft
    // Assumption: Vulkan driver is located at the same location as D3D and highest version is latest version
    // (since Vulkan has not specified where driverName should point to.)
    private static string? GetVulkanJsonNameFromKnownVendorId(uint vendorId)
    {
        // Maps each known vendor ID to a fixed manifest file name; the caller passes only IDs set
        // by the three named cases of the registry scan.
        switch (vendorId)
        {
            case AMD.VendorId:
                return "amd-vulkan64.json";
            case Intel.VendorId:
                return "igvk64.json";
            case NVidia.VendorId:
                return "nv-vk64.json";
            default:
                // Should never hit this case since this function only gets called if vendorId is known.
                _log.Error($"GetVulkanJsonNameFromKnownVendorId should never be called without a known vendorId");
                return null;
        }
    }
}
