using System;
using System.Collections.Generic;

namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// A Vulkan instance that can list the properties of its physical devices.
  /// </summary>
  public interface IVulkan : IDisposable {
    IEnumerable<VulkanDeviceProperties> GetDevices();
  }

  /// <summary>
  /// Creates <see cref="IVulkan"/> instances; null when Vulkan is not usable.
  /// </summary>
  public interface IVulkanFactory {
    IVulkan? Create();
  }

  /// <summary>
  /// Reads the installed GPU drivers' Vulkan details.
  /// </summary>
  public interface IVulkanDriverInfoProvider {
    List<VulkanDriverInfo> GetVulkanDriverInfos();

    void SetEnvVariablesForMissingDrivers();
  }

  /// <summary>
  /// Installed implicit Vulkan layers and the environment that disables them.
  /// </summary>
  public interface IVulkanLayerInfo {
    IEnumerable<string> InstalledLayersNames { get; }

    IEnumerable<string> EnableableInstalledLayersNames { get; }

    void Refresh();

    EnvironmentVariableInfo GetEnvVariables(IReadOnlyCollection<string> dynamicallyAllowedLayers);

    void InitAndSetEnvironmentVariablesToDisableVulkanLayers();
  }
}
