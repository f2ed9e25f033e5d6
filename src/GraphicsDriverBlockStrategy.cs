/*
 * Decides whether a GPU's driver should be avoided by matching it against a list of rules, each a
 * vendor id, a driver version with a comparison and an optional device id.
 * IsDeviceDriverBlocklisted takes the vendor and device ids from the Vulkan properties but the
 * driver version from the DXGI adapter info, and parses both versions with Version.TryParse. It
 * returns true on the first rule that matches. The rule list comes from the constructor, either
 * the built-in default or one passed to the internal constructor, and it is enumerated again on
 * every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Google.Draroro.Utils;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// For a given driver, determine if it should be avoided because it is known to be bad.
    /// </summary>
    public class GraphicsDriverBlockStrategy : IGraphicsDriverBlockStrategy
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        /// <summary>
        /// This list is intended to mitigate known issues. Only mitigate issues well understood.
        /// IMPORTANT: this should be empty by default as much as possible.
        /// If it contains something by default it should be long-term.
        /// </summary>
        private static readonly BlocklistData[] _defaultBlocklist =
        {
            new BlocklistData
            {
                // 0x8086 is 32902, which the vendor table in HardwareCompatibilityLib maps to
                // "Intel"; this entry has no DeviceId, so it applies to every device of that
                // vendor whose driver is at or below the version.
                VendorId = Intel.VendorId,
                DriverVersion = "23.20.16.5018",
                CompareOp = DriverCompareOp.LessThanOrEqualTo,
            },
            new BlocklistData
            {
                VendorId = Intel.VendorId,
                DriverVersion = "27.20.100.8476",
                CompareOp = DriverCompareOp.EqualTo,
                DeviceId = 0x3EA0U //Intel UHD Graphics 620
            },
        };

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

        // Comparison function to check if a given driver version is contained within blocklist data entry.
        internal enum DriverCompareOp
        {
            EqualTo,
            LessThanOrEqualTo,
        }

        private readonly IEnumerable<BlocklistData> _blockList;

        /// <summary>
        /// The list is kept by reference, not copied, so a caller that changes its collection
        /// changes later results.
        /// </summary>
        internal GraphicsDriverBlockStrategy(IEnumerable<BlocklistData> blockList)
        {
            _blockList = Require.NotNull(blockList);
        }

        // Constructs new instance evaluating against the a default hardcoded blocklist.
        public GraphicsDriverBlockStrategy() : this(_defaultBlocklist)
        {
        }

        public bool IsDeviceDriverBlocklisted(VulkanDeviceProperties vkPhysicalDeviceProperties,
                                              DxgiAdapterInfo dxgiAdapterInfo)
        {
            // Missing Vulkan properties are treated as not blocklisted rather than as an error.
            if (vkPhysicalDeviceProperties == null)
            {
                return false;
            }

            var driverVersion = dxgiAdapterInfo.DriverVersion;
            // Version.TryParse needs two to four numeric parts, so a driver string of "Unknown"
            // fails here, is logged, and counts as not blocklisted.
            var isDriverVersionParsed = Version.TryParse(driverVersion, out var version);
            if (!isDriverVersionParsed || version == null)
            {
                _log.Warn($"Can't check blocklist for {vkPhysicalDeviceProperties.DeviceName}: can't parse the",
                          $"DXGI driver version: {driverVersion}.");
                return false;
            }

            foreach (var data in _blockList)
            {
                // A rule whose own version string will not parse never matches, because
                // isBlockVersionParsed stays false.
                var isBlockVersionParsed = Version.TryParse(data.DriverVersion, out var blockVersion);
                var isVendorMatch = vkPhysicalDeviceProperties.VendorId == data.VendorId;
                if (isVendorMatch && isBlockVersionParsed && data.Compare(version, blockVersion))
                {
                    // The device filter runs only after vendor and version match, and it uses
                    // continue rather than return false, so later rules still get a chance; e.g.
                    // driver 27.20.100.8476 matches the second rule only on device 0x3EA0.
                    if (data.DeviceId != null &&
                        vkPhysicalDeviceProperties.DeviceId != data.DeviceId.GetValueOrDefault())
                    {
                        continue;
                    }

                    _log.Warn($"Support for {vkPhysicalDeviceProperties.DeviceName} matched blocklist.");

                    return true;
                }
            }

            return false;
        }
    }
}
