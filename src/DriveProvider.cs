using System.Collections.Generic;
using System.IO.Abstractions;

namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Provides access to information about drives and their properties.
  /// </summary>
  public interface IDriveInfoProvider {
    /// <summary>
    /// Gets the list of drives available on the system.
    /// </summary>
    /// <returns>A collection of <see cref="IDriveInfo"/> (might be empty).</returns>
    IEnumerable<IDriveInfo> GetDrives();

    /// <summary>
    /// Gets the serial number of the specified drive.
    /// </summary>
    /// <param name="driveInfo">The drive to query.</param>
    /// <returns>The 8-digit hexadecimal volume serial number (maybe <c>null</c> or empty).</returns>
    string GetVolumeSerial(IDriveInfo driveInfo);

    /// <summary>
    /// Gets the bus type of the specified drive.
    /// </summary>
    /// <param name="driveInfo">The drive to query.</param>
    /// <returns>The <see cref="BusType"/>.</returns>
    BusType GetVolumeBusType(IDriveInfo driveInfo);
  }

  /// <summary>
  /// Provides access to information about drive volumes.
  /// </summary>
  public interface IDriveInfoModule {
    /// <summary>
    /// Gets the information about all non removable volumes available on the system.
    /// </summary>
    /// <returns>A collection of <see cref="VolumeInfo"/> (might be empty).</returns>
    IEnumerable<VolumeInfo> GetFixedVolumeInfo();

    /// <summary>
    /// Gets the information about a specified volume.
    /// </summary>
    /// <param name="serial">The volume serial number.</param>
    /// <returns>The <see cref="VolumeInfo"/> (maybe <c>null</c>).</returns>
    VolumeInfo GetVolumeForSerial(string serial);
  }
}
