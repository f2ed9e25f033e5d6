/*
 * Rates a graphics driver's age by the major number of its DXGI driver version string, which the
 * code reads as a WDDM level. Fixed thresholds mark anything below 24 as Ancient and anything
 * below 27 as Outdated. Otherwise the current OS build is looked up in a table of minimum majors,
 * and a driver below that minimum is OlderThanOs. An unparsable version gives Unknown, and a build
 * missing from the table skips the OS check, so the result is Current.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Google.Draroro.Utils;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// Strategy for determining a graphics driver's "currentness" status
    /// </summary>
    public class GraphicsDriverCurrentnessStrategy : IGraphicsDriverCurrentnessStrategy
    {
        /// <summary>
        /// Getting the driver version from the OS, we'll get back something
        /// like "30.0.100.9955", where the first number reflects the WDDM
        /// model the driver supports. We take that first number and convert
        /// it to an int.
        /// </summary>
        private static readonly IDictionary<int, int> _osWDDMSupportLookupTable =
            new Dictionary<int, int>
            {
                //Operating System Build, Minimum WDDM support required
                {
                    19042, 29 //Windows 20H2 October 2020 Update
                }, {
                    19043, 30 //Windows 21H1 May 2021 Update
                }, {
                    19044, 30 //Windows 21H2 November 2021 Update
                }, {
                    19045, 31 //Windows 22H2 2022 Update
                }, {
                    22000, 30 //Windows Version 21H2
                }, {
                    22621, 31 //Windows Version 22H2
                }
            };

        private static readonly Logger _log = Logger.ForEnclosingType();

        public GpuAdapter.DriverCurrentnessStatus GetDriverCurrentnessStatus(DxgiAdapterInfo adapter)
        {
            // Only the text before the first dot is parsed; a null DriverVersion gives null and a
            // value such as "Unknown" is not numeric, so both end in the Unknown status below.
            var driverVersionMajorString = adapter.DriverVersion?.Split('.')[0];
            if (!int.TryParse(driverVersionMajorString, out var driverVersionMajor))
            {
                _log.Warn($"Unable to parse graphics driver major version number from {adapter.DriverVersion} on",
                          $"device {adapter.Name}");
                return GpuAdapter.DriverCurrentnessStatus.Unknown;
            }

            // The checks run from oldest upward, so e.g. a major of 23 is Ancient and 26 is
            // Outdated, and neither reaches the OS lookup.
            if (driverVersionMajor < 24)
            {
                _log.Warn($"Driver version ({driverVersionMajor}.*) for {adapter.Name} ",
                          $"is older than WDDM2.4 and cannot support Vulkan. Marking as ancient.");
                return GpuAdapter.DriverCurrentnessStatus.Ancient;
            }
            else if (driverVersionMajor < 27)
            {
                _log.Warn($"Driver version ({driverVersionMajor}.*) for {adapter.Name} ",
                          $"is older than WDDM2.7. Marking as outdated.");
                return GpuAdapter.DriverCurrentnessStatus.Outdated;
            }

            // Only builds listed in the table are checked, e.g. on build 19045 the minimum is 31,
            // so driver "30.0.100.9955" is OlderThanOs, while on an unlisted build the same driver
            // is Current.
            var osBuild = OperatingSystemUtil.GetOperatingSystem().Build;
            if (_osWDDMSupportLookupTable.TryGetValue(osBuild, out var minWDDMVersionForOs) &&
                driverVersionMajor < minWDDMVersionForOs)
            {
                return GpuAdapter.DriverCurrentnessStatus.OlderThanOs;
            }

            return GpuAdapter.DriverCurrentnessStatus.Current;
        }
    }
}
