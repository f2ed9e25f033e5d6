using System;
using System.Collections.Generic;
using Google.Draroro.Utils;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
public class GraphicsDriverBlockStrategy : IGraphicsDriverBlockStrategy
{
  private readonly IEnumerable<BlocklistData> _blockList;
  // Comparison function to check if a given driver version is contained within blocklist data entry.
  internal enum DriverCompareOp : byte
  {
    EqualTo,
    LessThanOrEqualTo,
  }

  // Represents a blocklist data entry.
  // If DeviceId is null, blocklist represents all devices from the given vendor.
  // Blocklist uses driver semantic versions and not the driver build numbers.
  internal struct BlocklistData
  {
    // GPU vendor id
    internal uint VendorId;
    // The semantic driver version to check as a string
    internal string DriverVersion;
    // The comparison function to use with the specified driver version
    internal DriverCompareOp CompareOp;
    // Target DeviceId. If value is not specified, matches all TargetDeviceIds matching the
    // VendorId and DriverVersion.
    internal uint? DeviceId;

    // Evaluates if the given version is contained within this blocklist entry
    internal bool Compare(Version version, Version blocklistVersion)
    {
      switch (CompareOp)
      {
        case DriverCompareOp.EqualTo:
          return version == blocklistVersion;
        case DriverCompareOp.LessThanOrEqualTo:
          return version <= blocklistVersion;
        default:
          return version == blocklistVersion;
      }
    }
  }

  // Intel vendor id
  private const uint kIntelVendorId = 32902u;
  private static readonly Logger _log = Logger.ForEnclosingType();

  // List of device drivers that should be avoided due to known issues.
  private static readonly BlocklistData[] _defaultBlocklist =
  {
    new()
    {
      VendorId = kIntelVendorId,
      DriverVersion = "23.20.16.5018",
      CompareOp = DriverCompareOp.LessThanOrEqualTo
    },
    new()
    {
      // Very specific graphics driver that have a performance issue.
      VendorId = kIntelVendorId,
      DriverVersion = "27.20.100.8476",
      CompareOp = DriverCompareOp.EqualTo,
      DeviceId = 0x3EA0
    }
  };

  // Examines the passed in GPU adapter information and returns true if it is included in the
  // driver block list.
  //
  // vkPhysicalDeviceProperties The vulkan device properties to check.
  // dxgiAdapterInfo The DXGI information for this device used to identify and check the driver
  // version.
  // returns True if the device driver is blocklisted due to known issues.
  public bool IsDeviceDriverBlocklisted(VulkanDeviceProperties vkPhysicalDeviceProperties,
    DxgiAdapterInfo dxgiAdapterInfo)
  {
    if (vkPhysicalDeviceProperties == null)
    {
      return false;
    }

    Version deviceDriverVersion;
    if (!Version.TryParse(dxgiAdapterInfo.DriverVersion, out deviceDriverVersion) ||
        deviceDriverVersion == null)
    {
      _log.Warn($"Can't check blocklist for {vkPhysicalDeviceProperties.DeviceName}: can't parse the",
        $"DXGI driver version: {dxgiAdapterInfo.DriverVersion}.");
      return false;
    }

    foreach (var deviceMatch in _blockList)
    {
      Version versionMatch;
      if (vkPhysicalDeviceProperties.VendorId == deviceMatch.VendorId &&
          Version.TryParse(deviceMatch.DriverVersion, out versionMatch) &&
          deviceMatch.Compare(deviceDriverVersion, versionMatch))
      {
        if (deviceMatch.DeviceId.HasValue &&
            vkPhysicalDeviceProperties.DeviceId != deviceMatch.DeviceId.GetValueOrDefault())
        {
          continue;
        }

        _log.Warn($"Support for {vkPhysicalDeviceProperties.DeviceName} matched blocklist.");
        return true;
      }
    }

    return false;
  }

  // Constructs new instance evaluating against the given blocklist.
  // blockList The blocklist to evaluate against.
  internal GraphicsDriverBlockStrategy(IEnumerable<BlocklistData> blockList)
  {
    _blockList = Require.NotNull(blockList);
  }

  // Constructs new instance evaluating against the a default hardcoded blocklist.
  public GraphicsDriverBlockStrategy() : this(_defaultBlocklist)
  {
  }
}
}
