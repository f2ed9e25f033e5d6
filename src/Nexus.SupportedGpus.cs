/*
 * Picks which GPU adapter to render on and reports the driver version each supported vendor needs.
 * GetBestRenderingGpu keeps only adapters that support Vulkan and pass GpuSpec.IsMatch against
 * some entry in SupportedGpus. It then orders the survivors with NexusGpuComparer and returns the
 * first one. GetRequiredDriverVersion reads the same SupportedGpus list, so both methods answer
 * from one table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public sealed partial class Nexus
    {
        /// <summary>
        /// Each entry pairs a vendor ID with an optional required driver version; a null version
        /// means any driver from that vendor passes a VendorAndDriverMatch check.
        /// </summary>
        public static readonly IList<GpuSpec> SupportedGpus = new List<GpuSpec>
        {
            new GpuSpec(vendorId: AmdVendorId, primaryDriverVersion: null),
            new GpuSpec(vendorId: IntelVendorId, primaryDriverVersion: IntelDriverVersion4552)
        };

        public const uint AmdVendorId = 0x1002;
        public const uint IntelVendorId = 0x8086;
        public const string IntelDriverVersion4552 = "31.0.101.4552";

        /// <summary>
        /// Determines what GPU is preferable among the given adapters that support Vulkan
        /// and match a supported GPU. The adapter with the overridden LUID comes first,
        /// then discrete GPUs are preferred.
        /// If there are no such GPUs, we'll return NULL.
        /// </summary>
        public static GpuAdapter? GetBestRenderingGpu(
            IList<GpuAdapter> adapters,
            long? vulkanDeviceOverrideLuid,
            MatchLevel minimumMatchLevel = MatchLevel.VendorAndDriverMatch
        ) {
            // An adapter survives only if it supports Vulkan and at least one spec accepts its
            // vendor and driver at the requested match level; with the default level, a listed
            // vendor with the wrong driver is dropped.
            var vulkanCapableGpus = adapters
                .Where(x => x.SupportsVulkan && SupportedGpus.Any(compatibleGpu => compatibleGpu.IsMatch(x.VendorId, x.DriverVersion, minimumMatchLevel)));
            // All ranking rules live in NexusGpuComparer, which gets the override LUID, and
            // OrderBy keeps the input order for adapters the comparer ranks equal.
            var order = vulkanCapableGpus
                .OrderBy(a => a, new NexusGpuComparer(vulkanDeviceOverrideLuid))
                .ToArray();
            // Returns null when no adapter passed the filter, including when the adapter list is
            // empty.
            if (!order.Any()) {
                return null;
            }
            return order.First();
        }
        public static string GetRequiredDriverVersion(uint vendorId)
        {
            // Only the first spec for a vendor counts; the result is null for an unknown vendor
            // and also for a listed vendor whose spec has no driver version, as with the AMD
            // entry.
            var gpuSpecListForTheGivenVendor = SupportedGpus.Where(spec => spec.VendorId == vendorId).ToList();

            return gpuSpecListForTheGivenVendor.Count == 0
                ? null
                : gpuSpecListForTheGivenVendor.First().PrimaryDriverVersion?.ToString();
        }

        public readonly partial struct GpuSpec
        {
            public GpuSpec(uint vendorId, string primaryDriverVersion)
            {
                this.VendorId = vendorId;
                // Parsing into Version makes the constructor throw on a malformed version string,
                // and ToString later yields the normalized form, so "31.0.101.4552" round-trips
                // unchanged.
                this.PrimaryDriverVersion = primaryDriverVersion == null ? null : new Version(primaryDriverVersion);
            }

            public bool IsMatch(uint vendorId, string driverVersion, MatchLevel matchLevel)
            {
                if (vendorId != this.VendorId)
                {
                    return false;
                }

                var foundMatch = false;
                switch (matchLevel)
                {
                    case MatchLevel.AtLeastVendorMatch:
                        foundMatch = true;
                        break;
                    case MatchLevel.VendorAndDriverMatch:
                        // The comparison is an exact string match against the normalized version:
                        // "31.0.101.4552" matches the Intel spec, while any other build string,
                        // even a newer one, fails.
                        foundMatch = this.PrimaryDriverVersion == null || this.PrimaryDriverVersion.ToString() == driverVersion;
                        break;
                    // Any MatchLevel value other than the two handled ones throws instead of
                    // returning false.
                    default:
                        throw new InvalidOperationException();
                }
                return foundMatch;
            }
        }

    }
}
