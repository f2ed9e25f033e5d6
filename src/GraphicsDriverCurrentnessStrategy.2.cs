using System.Collections.Generic;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
public class GraphicsDriverCurrentnessStrategy : IGraphicsDriverCurrentnessStrategy
{
  private static readonly Logger _log = Logger.ForEnclosingType();
  private static readonly IDictionary<int, int> _osWDDMSupportLookupTable =
    new Dictionary<int, int> {
      { 19042, 29 },
      { 19043, 30 },
      { 19044, 30 },
      { 19045, 31 },
      { 22000, 30 },
      { 22621, 31 },
    };

  public GpuAdapter.DriverCurrentnessStatus GetDriverCurrentnessStatus(DxgiAdapterInfo adapter)
  {
    int driverMajorVersion;

    if (!int.TryParse(adapter.DriverVersion?.Split('.')[0], out driverMajorVersion))
    {
      _log.Warn($"Unable to parse graphics driver major version number from {adapter.DriverVersion} on",
        $"device {adapter.Name}");
      return GpuAdapter.DriverCurrentnessStatus.Unknown;
    }

    // WDDM 2.4 is the minimum for Vulkan.
    if (driverMajorVersion < 24)
    {
      _log.Warn($"Driver version ({driverMajorVersion}.*) for {adapter.Name} ",
        $"is older than WDDM2.4 and cannot support Vulkan. Marking as ancient.");
      return GpuAdapter.DriverCurrentnessStatus.Ancient;
    }

    if (driverMajorVersion < 27)
    {
      _log.Warn($"Driver version ({driverMajorVersion}.*) for {adapter.Name} ",
        $"is older than WDDM2.7. Marking as outdated.");
      return GpuAdapter.DriverCurrentnessStatus.Outdated;
    }

    var operatingSystem = OperatingSystemUtil.GetOperatingSystem();
    int wddmSupport;
    if (_osWDDMSupportLookupTable.TryGetValue(operatingSystem.Build, out wddmSupport) &&
        driverMajorVersion < wddmSupport)
    {
      return GpuAdapter.DriverCurrentnessStatus.OlderThanOs;
    }

    return GpuAdapter.DriverCurrentnessStatus.Current;
  }
}
}
