/*
 * Collects installed implicit Vulkan instance layers and turns them into environment-variable
 * edits that disable layers not on an allow list. Refresh treats each value name under
 * SOFTWARE\Khronos\Vulkan\ImplicitLayers in HKLM and HKCU as a manifest path, adds each driver
 * JSON path from the provider, and parses every file into a layer name, its disable_environment
 * variable and value, and an enableable flag. Files that fail to parse, lack a layer object or
 * describe a DEVICE layer are dropped. GetEnvVariables then gives disabling variables for layers
 * that are not allowed, and the variables of allowed layers as names to clear. Until Refresh runs,
 * the layer set is empty and every result is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Draroro.HardwareInfo;
using Google.Draroro.Utils;
using Google.Play.Games.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Google.Draroro.HardwareInfo
{
    public class VulkanLayerInfo : IVulkanLayerInfo
    {
        /// <summary>
        /// No equality members are defined, so HashSet compares these by reference: the same layer
        /// found under both HKLM and HKCU yields two entries.
        /// </summary>
        private class VulkanLayerProperties
        {
            public string Name { get; set; }
            public string EnvVariable { get; set; }
            public string EnvVariableValue { get; set; }
            /// <summary>
            /// True only when the name is in _enableableInstanceImplicitLayers; it feeds
            /// EnableableInstalledLayersNames and plays no part in the allow list.
            /// </summary>
            public bool IsEnableable { get; set; }
        }

        private static readonly Logger _log =
            Logger.ForEnclosingType();

        private IVulkanDriverInfoProvider _vulkanDriverInfoProvider;
        /// <summary>
        /// The constructor leaves this empty; InAllowList checks it together with the caller's
        /// list.
        /// </summary>
        private readonly HashSet<string> _staticallyAllowedLayers;
        private readonly HashSet<string> _enableableInstanceImplicitLayers;
        /// <summary>
        /// Replaced as a whole by Refresh, so readers see only the most recent scan.
        /// </summary>
        private HashSet<VulkanLayerProperties> _layers;

        public VulkanLayerInfo(IVulkanDriverInfoProvider vulkanDriverInfoProvider)
        {
            _vulkanDriverInfoProvider = Require.NotNull(vulkanDriverInfoProvider);

            _staticallyAllowedLayers = new HashSet<string>();
            _enableableInstanceImplicitLayers = new HashSet<string>
            {
                "VK_LAYER_RENDERDOC_Capture",
                "VK_LAYER_LUNARG_override",
            };
            _layers = new HashSet<VulkanLayerProperties>();
        }

        public void Refresh()
        {
            // A new set is built, so layers from an earlier scan are discarded rather than merged.
            _layers = GetImplicitInstanceLayerPropertiesList();
            var vulkanDriversJsonPaths = _vulkanDriverInfoProvider
                .GetVulkanDriverInfos()
                .Select(driverInfo => driverInfo.DriverJsonPath);
            // Driver manifests go through the same layer parser; a driver file without a layer
            // object yields null and is filtered out here.
            _layers.UnionWith(
                vulkanDriversJsonPaths
                    .Select(GetImplicitInstanceLayerPropertiesFromDriverJson)
                    .Where(x => x != null));
        }

        /// <summary>
        /// A name can appear twice when a layer was found through more than one source.
        /// </summary>
        public IEnumerable<string> InstalledLayersNames =>
            _layers.Select(layer => layer.Name);

        public IEnumerable<string> EnableableInstalledLayersNames =>
            _layers.Where(layer => layer.IsEnableable).Select(layer => layer.Name);

        private void InitLayerInfo()
        {
            Refresh();
        }

        /// <summary>
        /// Example: layers A (VAR_A, "1") and B (VAR_B, "1") with allowed list {B} give ToSet
        /// {VAR_A: "1"} and ToRemove {VAR_B}. InAllowList runs once per layer for each of the two
        /// queries, so each decision is logged twice.
        /// </summary>
        public EnvironmentVariableInfo GetEnvVariables(
            IReadOnlyCollection<string> dynamicallyAllowedLayers)
        {
            return new EnvironmentVariableInfo
            {
                ToSet = _layers
                    .Where(layer => !InAllowList(layer.Name, dynamicallyAllowedLayers))
                    .GroupBy(layer => layer.EnvVariable)
                    .ToDictionary(g => g.Key, g => g.First().EnvVariableValue),
                ToRemove = _layers
                    .Where(layer => InAllowList(layer.Name, dynamicallyAllowedLayers))
                    .Select(layer => layer.EnvVariable)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase),
            };
        }

        private HashSet<VulkanLayerProperties> GetImplicitInstanceLayerPropertiesList()
        {
            var layers = new HashSet<VulkanLayerProperties>();

            // Implicit layers are gathered from the registry key `SOFTWARE\Khronos\Vulkan\ImplicitLayers`,
            // under both HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER.
            layers.UnionWith(GetImplicitInstanceLayerPropertiesFromRegKey(Registry.LocalMachine));
            // HKCU results are added after HKLM; both are kept even for the same manifest because
            // entries are distinct objects.
            layers.UnionWith(GetImplicitInstanceLayerPropertiesFromRegKey(Registry.CurrentUser));

            return layers;
        }

        /// <summary>
        /// Returns null for a missing or unreadable file, invalid JSON, a root that is not an
        /// object, a missing name or type, or disable_environment that is absent or not an object,
        /// since each of these throws into the catch below.
        /// </summary>
        private VulkanLayerProperties? GetVulkanLayerPropertiesFromJsonFileName(string jsonFileName)
        {
            try
            {
                using StreamReader sr = File.OpenText(jsonFileName);
                using JsonTextReader reader = new JsonTextReader(sr);

                var jsonRoot = (JObject)JObject.ReadFrom(reader);
                var layerRoot = jsonRoot["layer"];
                if (layerRoot == null)
                {
                    return null;
                }

                string layerName = layerRoot["name"].ToString();

                // Skip DEVICE layers entirely, on the basis that they are unlikely to matter for
                // performance.
                if (layerRoot["type"].ToString() == "DEVICE")
                {
                    return null;
                }

                // It is the convention that drivers pick one `disable_environment` variable,
                // and add it as a field/value pair. For example, AMD uses `DISABLE_VK_LAYER_AMD_switchable_graphics_1`
                // NVIDIA uses `VK_LAYER_NV_optimus`. If this ends up not being true, we might
                // have to do something semi-hacky like parse the layer name, e.g. `VK_LAYER_NV_optimus`
                // => split on `_` => take 4th element => add a "DISABLE_" prefix to construct a key name.
                // However, per https://github.com/KhronosGroup/Vulkan-Loader/issues/829, looks
                // like all the major drivers follow this convention.
                var disableEnv = ((JObject)layerRoot["disable_environment"]).Properties().FirstOrDefault();
                if (disableEnv == null)
                {
                    _log.Error(
                        $"Failed to find a disable_environment key for {jsonFileName}");
                    return null;
                }

                var disableEnvKeyName = disableEnv.Name;
                if (string.IsNullOrEmpty(disableEnvKeyName))
                {
                    _log.Error($"{disableEnv} has a null or empty name.");
                    return null;
                }

                // A JSON null or empty string both end up empty here. For example, {"DISABLE_X":
                // ""} yields DISABLE_X with value "1".
                var disableEnvKeyValue = disableEnv.Value?.ToString();
                if (string.IsNullOrEmpty(disableEnvKeyValue))
                {
                    _log.Info(
                        $"{disableEnv} has a null or empty value, overriding with default value '1'.");
                    disableEnvKeyValue = "1";
                }

                _log.Info($"Found layer {layerName}",
                    $"env variable to disable {disableEnvKeyName} with value {disableEnvKeyValue}");
                return new VulkanLayerProperties()
                {
                    Name = layerName,
                    EnvVariable = disableEnvKeyName,
                    EnvVariableValue = disableEnvKeyValue,
                    IsEnableable = _enableableInstanceImplicitLayers.Contains(layerName),
                };
            }
            catch
            {
                // Any failure drops only this file, so one bad manifest does not stop the rest of
                // the scan.
                return null;
            }
        }

        /// <summary>
        /// The static set matches names exactly and case-sensitively; matching against the caller's
        /// collection follows that collection's own Contains.
        /// </summary>
        private bool InAllowList(string layerName,
            IReadOnlyCollection<string> dynamicallyAllowedLayers)
        {
            var allowed = _staticallyAllowedLayers.Contains(layerName)
                          || dynamicallyAllowedLayers.Contains(layerName);

            var enabledOrDisabled = allowed ? "enabled" : "disabled";
            _log.Info($"Layer {layerName} {enabledOrDisabled}.");
            return allowed;
        }

        /// <summary>
        /// GetValueNames runs before the key is disposed, but parsing is deferred until the caller
        /// enumerates the result.
        /// </summary>
        private IEnumerable<VulkanLayerProperties> GetImplicitInstanceLayerPropertiesFromRegKey(
            RegistryKey registryKey)
        {
            // Opened read-only; the result is null when the path does not exist under this hive.
            using var key = registryKey.OpenSubKey(@"SOFTWARE\Khronos\Vulkan\ImplicitLayers");
            if (key == null)
            {
                _log.Info(
                    $"Failed to open registry path {@"SOFTWARE\Khronos\Vulkan\ImplicitLayers"} in {registryKey}");
                return Enumerable.Empty<VulkanLayerProperties>();
            }

            return key.GetValueNames()
                .Select(GetVulkanLayerPropertiesFromJsonFileName)
                .Where(properties => properties != null);
        }

        private VulkanLayerProperties? GetImplicitInstanceLayerPropertiesFromDriverJson(
            string jsonPath)
        {
            // While the original intent was to avoid reinventing the wheel by using the Vulkan driver
            // json file paths, it unfortunately seems that the AMD driver does not store all the
            // layers that it will include. Notably we need AMD_anti_lag_2, but it is not included
            // in the ImplicitLayers of the AMD driver json. To work around this, we will be using the
            // layer json parsing code on the driver json files.
            return GetVulkanLayerPropertiesFromJsonFileName(jsonPath);
        }

        /// <summary>
        /// Scans the layers, then applies the edits to this process, so only processes started
        /// afterwards inherit them.
        /// </summary>
        public void InitAndSetEnvironmentVariablesToDisableVulkanLayers()
        {
            _log.Info($"setting environment variables to disable Vulkan layers.");
            InitLayerInfo();
            // With no dynamic entries and the empty static set, no layer is allowed, so every
            // layer found gets its disable variable set and ToRemove is empty.
            var layerInfo = GetEnvVariables(Array.Empty<string>());
            foreach ((var envVar, var envVarValue) in layerInfo.ToSet)
            {
                // The one-argument overload targets the current process only, not the user or
                // machine environment.
                Environment.SetEnvironmentVariable(envVar, envVarValue);
            }

            foreach (var envVar in layerInfo.ToRemove)
            {
                // An empty value deletes the variable from the process. This loop runs after the
                // ToSet loop, so a variable in both collections ends up cleared.
                Environment.SetEnvironmentVariable(envVar, String.Empty);
            }

            _log.Info($"complete setting environment variables to disable Vulkan layers.");
        }
    }
}
