namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Interface abstraction that allows checking a given graphics device driver version
  /// isn't ancient (similar to blocklist).
  /// </summary>
  public interface IGraphicsDriverCurrentnessStrategy {
    /// <summary>
    /// Gets the driver currentness status.
    /// </summary>
    /// <param name="adapter">Dxgi adapter to check against.</param>
    /// <returns>DriverCurrentnessStatus.</returns>
    GpuAdapter.DriverCurrentnessStatus GetDriverCurrentnessStatus(DxgiAdapterInfo adapter);
  }
}
