namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Interface abstraction that allows checking whether a given graphics device driver version
  /// is blocklisted or not.
  /// </summary>
  public interface IGraphicsDriverBlockStrategy {
    // Returns true if the given physical device and its properties/features are compatible
    // with the current version of the library (i.e. isn't blocklisted).
    bool IsDeviceDriverBlocklisted(VulkanDeviceProperties vkPhysicalDeviceProperties,
      DxgiAdapterInfo dxgiAdapterInfo);
  }
}
