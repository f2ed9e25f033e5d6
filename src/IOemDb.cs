namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// OEM firmware virtualization switch, per boot stage.
  /// </summary>
  public interface IOemDb {
    // Returns an OemReturnCode value.
    uint EnableVirtualization(int stage);

    bool IsAutomaticVirtualizationSupported(int stage);
  }

  /// <summary>
  /// The native oem_db.dll calls behind <see cref="IOemDb"/>.
  /// </summary>
  public interface IOemDbInterop {
    uint EnableVirtualizationForStage(int stage);

    uint IsAutomaticVirtualizationSupportedForStage(int stage);
  }
}
