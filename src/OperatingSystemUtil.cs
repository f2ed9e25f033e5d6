/*
 * Builds an OperatingSystem record from the Windows NT CurrentVersion registry key plus
 * Environment.Is64BitOperatingSystem, reading the values through RegistryUtil.
 */
using System;
using Google.Play.Games.Logging;
using Microsoft.Win32;

namespace Google.Draroro.HardwareInfo
{
internal class OperatingSystemUtil
{
  // If the information cannot be retrieved from the Registry, an empty object is returned.
  internal static OperatingSystem GetOperatingSystem()
  {
    try
    {
      return new OperatingSystem
      {
        MajorVersion = RegistryUtil.GetRegistryInt(
          "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
          "CurrentMajorVersionNumber",
          0,
          RegistryHive.LocalMachine,
          RegistryView.Registry64),
        MinorVersion = RegistryUtil.GetRegistryInt(
          "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
          "CurrentMinorVersionNumber",
          0,
          RegistryHive.LocalMachine,
          RegistryView.Registry64),
        Build = RegistryUtil.GetRegistryInt(
          "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
          "CurrentBuildNumber",
          0,
          RegistryHive.LocalMachine,
          RegistryView.Registry64),
        Is64Bit = Environment.Is64BitOperatingSystem,
        ProductName = RegistryUtil.GetRegistryString(
          "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
          "ProductName",
          "",
          RegistryHive.LocalMachine,
          RegistryView.Registry64),
        BuildLab = RegistryUtil.GetRegistryString(
          "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
          "BuildLab",
          "",
          RegistryHive.LocalMachine,
          RegistryView.Registry64)
      };
    }
    catch (Exception e)
    {
      _log.Warn($"Failed to retrieve operating system information. {e:full}");
      return new OperatingSystem();
    }
  }

  private static readonly Logger _log = Logger.ForEnclosingType();
}
}
