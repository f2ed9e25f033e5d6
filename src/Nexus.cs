/*
 * Picks the graphics adapter to render with and finds the CAB package its driver needs.
 * GetBestRenderingGpu keeps the adapters that IsDriverCompatible accepts, logs adapters that share
 * a LUID, and orders the rest with NexusGpuComparer. Each GpuSpec checks the vendor, that a CAB
 * file exists on disk, the RDNA flag and the driver version. GetCabPath and GpuSpec.IsMatch both
 * fall back to GetBundledCab, so an adapter without its own CAB gets the same path under vendorDir
 * from either one. The only state the methods share is the static logger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Google.Draroro.Utils;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public sealed partial class Nexus
    {
        /// <summary>
        /// Returns null when no adapter passes the spec check, including when adapters is empty.
        /// Example: two compatible adapters, an integrated one with LUID 5 and a discrete one with
        /// LUID 7; with vulkanDeviceOverrideLuid 5 the integrated one is returned, and with null
        /// the discrete one is.
        /// </summary>
        public static GpuAdapter? GetBestRenderingGpu(
            IReadOnlyCollection<GpuAdapter> adapters,
            IList<GpuSpec> supportedGpuSpecs,
            long? vulkanDeviceOverrideLuid,
            string vendorDir,
            MatchLevel minimumMatchLevel = MatchLevel.VendorAndDriverMatch)
        {
            var compatibleGpus = adapters.Where(
                x => IsDriverCompatible(
                    x,
                    supportedGpuSpecs,
                    vendorDir,
                    minimumMatchLevel,
                    true))
                                             .ToArray();
            // Adapters sharing a LUID are only reported, and all of them stay candidates.
            foreach (var groupByLuid in compatibleGpus.GroupBy(adapter => adapter.Luid))
            {
                if (groupByLuid.Count() > 1)
                {
                    _log.Error($"{groupByLuid.Count()} GPU adapters share the same LUID {groupByLuid.Key}.");
                }
            }

            // OrderBy is a stable sort, so adapters that the comparer rates equal keep their input
            // order.
            var gpus = compatibleGpus.OrderBy(
                                                 a => a, new NexusGpuComparer(vulkanDeviceOverrideLuid))
                                             .ToArray();
            return gpus.Count() == 0 ? null : gpus.First();
        }

        /// <summary>
        /// The RDNA decision combines vendor id 0x1002 with the adapter's
        /// VkExtShaderAtomicFloat2Supported flag, so an adapter from any other vendor is never
        /// RDNA.
        /// </summary>
        public static bool IsRdnaGpu(GpuAdapter gpuAdapter)
        {
            return gpuAdapter.VendorId == AmdVendorId && gpuAdapter.VkExtShaderAtomicFloat2Supported;
        }

        /// <summary>
        /// The adapter's own NexusCabFile wins and is returned without checking that it exists;
        /// otherwise the bundled path is built, which is null for vendors other than 0x1002.
        /// </summary>
        public static string? GetCabPath(GpuAdapter gpu, string vendorDir)
        {
            if (gpu.NexusCabFile != null)
            {
                _log.Info($"Found CAB file {gpu.NexusCabFile}");
                return gpu.NexusCabFile;
            }

            var cabFile = GetBundledCab(vendorDir, gpu.VendorId, IsRdnaGpu(gpu));
            if (cabFile != null)
            {
                _log.Info($"Using Pre-packaged CAB {cabFile}");
            }

            return cabFile;
        }

        private static readonly Logger _log = Logger.ForEnclosingType();

        /// <summary>
        /// Only builds the path and does not check that the file exists; GpuSpec.IsMatch does that.
        /// Example: vendorDir D:\vendor with rdna true gives D:\vendor\image\odm_amd_rdna.cab.
        /// </summary>
        public static string? GetBundledCab(string vendorDir, uint vendorId, bool rdna)
        {
            if (vendorId != AmdVendorId)
            {
                return null;
            }

            if (string.IsNullOrEmpty(vendorDir))
            {
                _log.Error($"Vendor Directory cannot be null/empty");
                return null;
            }

            var fileName = rdna ? "odm_amd_rdna.cab" : "odm_amd_pre_rdna.cab";
            return Path.Combine(vendorDir, "image", fileName);
        }

        /// <summary>
        /// An adapter without Vulkan is rejected before any spec is tried. Specs are tried in list
        /// order and the first match returns true; an empty list, or no match at all, gives false.
        /// </summary>
        public static bool IsDriverCompatible(
            GpuAdapter gpuAdapter,
            IList<GpuSpec> supportedGpuSpecs,
            string vendorDir,
            MatchLevel matchLevel = MatchLevel.VendorAndDriverMatch,
            bool doLog = false)
        {
            if (!gpuAdapter.SupportsVulkan)
            {
                if (doLog)
                {
                    _log.Info($"Gpu {gpuAdapter} is not Nexus-compatible because it doesn't support vulkan");
                }

                return false;
            }

            foreach (var spec in supportedGpuSpecs)
            {
                var (matches, reason) = spec.IsMatch(gpuAdapter.VendorId, IsRdnaGpu(gpuAdapter),
                    gpuAdapter.DriverVersion, gpuAdapter.NexusCabFile, vendorDir, matchLevel);
                if (matches)
                {
                    if (doLog)
                    {
                        _log.Info($"GPU {gpuAdapter} is Nexus-compatible because it matches spec {spec}");
                    }

                    return true;
                }

                if (doLog)
                {
                    _log.Info($"GPU {gpuAdapter} does not match Nexus compatibility spec {spec} because {reason}");
                }
            }

            return false;
        }

        /// <summary>
        /// Checks only the vendor id, unlike IsDriverCompatible, which also needs Vulkan, a CAB
        /// file and a driver version.
        /// </summary>
        public static bool IsSupportedDevice(GpuAdapter gpu)
        {
            return gpu.VendorId == AmdVendorId;
        }

        /// <summary>
        /// One accepted combination of vendor, CAB source, RDNA generation and minimum driver
        /// version, plus an optional deny list of versions that are refused even when they are new
        /// enough; a null deny list refuses none.
        /// </summary>
        public readonly partial struct GpuSpec
        {
            public readonly uint VendorId;
            private readonly bool _builtInCab;
            private readonly bool _rdna;
            public bool BuiltInCab => _builtInCab;
            public bool Rdna => _rdna;
            public readonly Version PrimaryDriverVersion;
            private readonly DenyListWithRanges? _denyList;

            public GpuSpec(uint vendorId, bool builtInCab, bool rdna, Version primaryDriverVersion,
                DenyListWithRanges? denyList = null)
            {
                VendorId = vendorId;
                _builtInCab = builtInCab;
                _rdna = rdna;
                PrimaryDriverVersion = primaryDriverVersion;
                _denyList = denyList;
            }

            /// <summary>
            /// Checks run in a fixed order and the first failure returns its reason. The vendor,
            /// CAB and driver-string checks apply at both levels, while the RDNA flag, the minimum
            /// version and the deny list apply only at VendorAndDriverMatch. On success the reason
            /// is empty.
            /// </summary>
            public (bool, string) IsMatch(uint vendorId, bool rdna, string? driverVersion,
                string? cabFile, string vendorDir, MatchLevel matchLevel)
            {
                if (vendorId != VendorId)
                {
                    return (false, "vendor id does not match");
                }

                // With BuiltInCab the adapter must supply its own CAB. Without it, any CAB the
                // adapter reports is replaced by the bundled path for this vendor and RDNA flag.
                if (BuiltInCab && cabFile == null)
                {
                    return (false, "BuiltInCab is true but gpu has no built-in cab file");
                }

                if (!BuiltInCab)
                {
                    cabFile = GetBundledCab(vendorDir, vendorId, rdna);
                }

                if (cabFile == null)
                {
                    return (false, "Cab file is null");
                }

                if (!File.Exists(cabFile))
                {
                    return (false, "Cab file does not exist on disk");
                }

                if (string.IsNullOrEmpty(driverVersion))
                {
                    return (false, "Driver version is empty");
                }

                // System.Version compares part by part, so driver 31.0.21001.45002 meets a
                // PrimaryDriverVersion of 31.0.12000.0 because 21001 > 12000 in the third part.
                var version = new Version(driverVersion);
                var denied = _denyList?.IsDenied(version) ?? false;

                switch (matchLevel)
                {
                    case MatchLevel.AtLeastVendorMatch:
                        return (true, "");
                    case MatchLevel.VendorAndDriverMatch:
                        if (Rdna != rdna)
                        {
                            return (false, $"Expected rdna={Rdna}, actually {rdna}");
                        }

                        // A version that is below the minimum and also denied falls through to the
                        // next line, so the reason reported is the denial.
                        if (!IsCompatibleVersion(version) && !denied)
                        {
                            return (false, $"Driver version {version} < {PrimaryDriverVersion}");
                        }

                        return denied ? (false, $"Driver version {version} is denied") : (true, "");
                    default:
                        throw new InvalidEnumArgumentException($"Unknown Match Level: {matchLevel}");
                }
            }

            private bool IsCompatibleVersion(Version version)
            {
                return PrimaryDriverVersion <= version;
            }

            public override string ToString()
            {
                return $"{{VendorId: {VendorId}, BuiltInCab: {BuiltInCab}, " +
                       $"Rdna: {Rdna}, PrimaryDriverVersion: {PrimaryDriverVersion}}}";
            }
        }

        private class NexusGpuComparer : IComparer<GpuAdapter>
        {
            private readonly long? _luidOverride;

            public NexusGpuComparer(long? luidOverride)
            {
                _luidOverride = luidOverride;
            }

            /// <summary>
            /// The override LUID only decides the order when the two LUIDs differ, and the adapter
            /// carrying it sorts first. Otherwise an adapter whose Discrete is Yes sorts before one
            /// with any other value, and two adapters with equal Discrete compare as 0.
            /// </summary>
            public int Compare(GpuAdapter gpuA, GpuAdapter gpuB)
            {
                if (_luidOverride.HasValue && gpuA.Luid != gpuB.Luid)
                {
                    if (gpuA.Luid == _luidOverride)
                    {
                        return -1;
                    }

                    if (gpuB.Luid == _luidOverride)
                    {
                        return 1;
                    }
                }

                if (gpuA.Discrete == gpuB.Discrete)
                {
                    return 0;
                }

                // Sort discrete devices first.
                if (gpuA.Discrete == TriState.Yes && gpuB.Discrete != TriState.Yes)
                {
                    return -1;
                }

                if (gpuB.Discrete != TriState.Yes)
                {
                    return 0;
                }

                return 1;
            }
        }

        public enum MatchLevel
        {
            AtLeastVendorMatch, // Vendor matches, driver version isn't checked
            VendorAndDriverMatch
        }
    }
}
