/*
 * Decides whether a machine's GPUs can run Vulkan and picks one to render on. Create reads the
 * loader's API version and opens an instance only at 1.1 or later, returning null on any failure
 * so callers can fall back. GetBestRenderingGpu asks the native backend for supported GPU
 * identifiers and resolves each to full properties by matching its driver and device UUIDs against
 * devices enumerated from a fresh instance. It honours a LUID override before deferring to the
 * backend's own choice. BuildDeviceProps feeds each device's LUID, type and looked-up driver
 * version into the static blocklist check.
 */
using Evergine.Bindings.Vulkan;
using DriverCompareOp = Google.Draroro.HardwareInfo.GraphicsDriverBlockStrategy.DriverCompareOp;
using Google.Play.Games.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Google.Draroro.HardwareInfo
{
    public sealed partial class Vulkan
    {
        // Explicit blocklist of
        // Intel integrated graphics cards with driver versions <= 23.20.16.5018
        private static readonly BlocklistData[] _blocklist = new BlocklistData[]{
            new BlocklistData
            {
                // Entries without a DeviceId apply to every device of the vendor; the second entry
                // narrows an exact version match to one device ID, so other devices on that same
                // driver version are not blocked by it.
                VendorId = Intel.VendorId,
                DriverVersion = "23.20.16.5018",
                CompareOp = DriverCompareOp.LessThanOrEqualTo,
            },
            new BlocklistData
            {
                VendorId = Intel.VendorId,
                DriverVersion = "27.20.100.8476",
                CompareOp = DriverCompareOp.EqualTo,
                DeviceId = 0x3ea0  // UHD Graphics 620
            },
        };

        /// <summary>
        /// The length argument is in/out: GetBestRenderingGpu calls this first with no array to
        /// learn the count, then with an array of that size for the backend to fill; a false return
        /// is treated as a failed query.
        /// </summary>
        [DllImport("gfxstream_backend.dll", CallingConvention = CallingConvention.Cdecl,
                   EntryPoint = "stream_renderer_get_vulkan_supported_gpus")]
        private static extern bool GetVulkanSupportedGpus([Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VulkanGpuIdentifier[] vulkanGpuIdentifierPointer, ref uint length);

        /// <summary>
        /// Returns an index into the given identifier array for the backend's chosen GPU;
        /// GetBestRenderingGpu treats a negative value as no choice.
        /// </summary>
        [DllImport("gfxstream_backend.dll", CallingConvention = CallingConvention.Cdecl,
                   EntryPoint = "stream_renderer_get_vulkan_best_gpu")]
        private static extern int GetBestRenderingGpu([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VulkanGpuIdentifier[] vulkanGpuIdentifierPointer, uint length);

        /// <summary>
        /// Returns null instead of throwing, so a missing loader, a version below 1.1 or a failed
        /// vkCreateInstance all send the caller to the D3D11 path.
        /// </summary>
        public static unsafe Vulkan? Create()
        {
            try
            {
                uint apiVersion;
                // Stays the default handle unless vkCreateInstance writes a real one through the
                // pointer.
                VkInstance instance = default(VkInstance);

                // The conditions short-circuit, so no instance is created when the version query
                // fails or reports less than 1.1.
                if (TryGetApiVersion(&apiVersion)
                    // Vulkan 1.1 is required in order to query for physical device
                    // properties via vkGetPhysicalDeviceProperties2().
                    && apiVersion >= VkVersion(1, 1, 0)
                    && TryCreateInstance(&instance, apiVersion))
                {
                    return new Vulkan(apiVersion, instance);
                }
            }
            catch (Exception e)
            {
                _log.Error(FormattableStringFactory.Create(
                    "Failed to create Vulkan 1.1 instance: {0}, falling back to D3D11", e));
            }

            return null;
        }

        private readonly uint _apiVersion;
        /// <summary>
        /// Private, so Create is the only way to get an object, and every object holds a created
        /// VkInstance; _apiVersion keeps the loader-reported version, which can be higher than the
        /// 1.1 requested at creation.
        /// </summary>
        private Vulkan(uint apiVersion, VkInstance instance)
        {
            _apiVersion = apiVersion;
            _instance = instance;
        }

        /// <summary>
        /// Run a comprehensive check of this device's environment and return whether
        /// or not this device supports Vulkan in Gaming.
        /// </summary>
        public static VulkanSupport CanSupportGuestAngleOnPreferredDevice()
        {
            // Adapter retrieval may use backend calls and gets a 15 000 ms fallback timeout before
            // VerifyPhysicalDeviceSupport judges the result.
            IReadOnlyCollection<GpuAdapter> devices = Retriever.GetGpuAdapters(backendCallsEnabled: true, fallbackTimeoutInMilliseconds: 15_000);
            return VerifyPhysicalDeviceSupport(devices);
        }

        /// <summary>
        /// Opens a separate Vulkan instance on each call, disposed on return, and scans its
        /// enumerated devices for the one whose driver and device UUIDs both equal the
        /// identifier's; throws if no instance can be made or nothing matches.
        /// </summary>
        private static VulkanDeviceProperties GetFullPropertiesForId(VulkanGpuIdentifier identifier)
        {
            using Vulkan? v = Create();
            if (v == null)
            {
                throw new InvalidOperationException("Unable to create a Vulkan 1.1 instance.");
            }
            // The LUID-to-driver-version map passed here is empty, so no driver versions are
            // supplied for this lookup.
            var idToPropMap = v.GetDevices(new Dictionary<long, string>());
            foreach (var pair in idToPropMap)
            {
                if (VulkanGpuIdentifier.IsPropertiesOf(identifier, pair.Value))
                {
                    return pair.Value;
                }
            }
            throw new InvalidOperationException("No supported GPUs were found.");
        }

        public static VulkanDeviceProperties GetBestRenderingGpu(long? vulkanDeviceOverrideLuid)
        {
            uint length = 0;
            if (!GetVulkanSupportedGpus(default, ref length))
            {
                throw new InvalidOperationException("No supported GPUs were found.");
            }
            // Each identifier gets its own 16-byte buffers before the second call, so there is
            // storage for the device and driver UUIDs that the backend writes.
            var gpuIds = new VulkanGpuIdentifier[length];
            for (int i = 0; i < length; i++)
            {
                gpuIds[i] = VulkanGpuIdentifier.Create();
            }
            if (!GetVulkanSupportedGpus(gpuIds, ref length))
            {
                throw new InvalidOperationException("Unable to query supported GPUs.");
            }
            var fullProps = new VulkanDeviceProperties[length];
            for (int i = 0; i < length; i++)
            {
                fullProps[i] = GetFullPropertiesForId(gpuIds[i]);

                // Returns the first GPU whose LUID equals the override, before the remaining GPUs
                // are resolved; a null override never equals a LUID, so it falls through to the
                // backend's pick. Example: with three GPUs and the override matching the second,
                // the third is never looked up.
                if (fullProps[i].UniqueIdentifier.Luid == vulkanDeviceOverrideLuid)
                {
                    return fullProps[i];
                }
            }

            // bestId indexes fullProps because both arrays follow the backend's order; this is
            // reached only when no override matched, so every fullProps slot has been filled.
            int bestId = GetBestRenderingGpu(gpuIds, length);
            if (bestId < 0)
            {
                throw new InvalidOperationException("Unable to find best rendering GPU.");
            }
            return fullProps[bestId];
        }

        public partial struct VulkanGpuIdentifier
        {
            /// <summary>
            /// Allocates the 16-byte device and driver UUID arrays that IsPropertiesOf later
            /// compares.
            /// </summary>
            internal static VulkanGpuIdentifier Create()
                => new()
                {
                    DeviceVals = new byte[16],
                    DriverVals = new byte[16],
                };

            /// <summary>
            /// A match needs both the driver UUID and the device UUID equal byte for byte; arrays
            /// of different lengths never match.
            /// </summary>
            internal static bool IsPropertiesOf(
                VulkanGpuIdentifier a,
                VulkanDeviceProperties b) =>
                Enumerable.SequenceEqual(a.DriverVals, b.UniqueIdentifier.DriverUuid.Uuid) &&
                Enumerable.SequenceEqual(a.DeviceVals, b.UniqueIdentifier.DeviceUuid.Uuid);
        }

        /// <summary>
        /// Checks entries in order and returns true on the first hit. An entry hits when the vendor
        /// ID matches, its version string parses, its Compare holds for the device version against
        /// that parsed version, and, if it has a DeviceId, the device ID matches too. A null driver
        /// version is logged and reported as not blocklisted.
        /// </summary>
        internal static unsafe bool IsDeviceDriverBlocklisted(
            VkPhysicalDeviceProperties vkPhysicalDeviceProperties, System.Version driverVersion, IEnumerable<BlocklistData> blocklist)
        {
            if (driverVersion == null)
            {
                _log.Warn(FormattableStringFactory.Create("Can't check blocklist for {0}: ", ToString(vkPhysicalDeviceProperties.deviceName)),
                    FormattableStringFactory.Create($"missing driver version."));
                return false;
            }

            foreach (BlocklistData entry in blocklist)
            {
                if (vkPhysicalDeviceProperties.vendorID == entry.VendorId &&
                    System.Version.TryParse(entry.DriverVersion, out System.Version blockDriverVersion) &&
                    entry.Compare(driverVersion, blockDriverVersion))
                {
                    if (entry.DeviceId.HasValue)
                    {
                        // A version hit on another device ID moves on to the next entry rather
                        // than ending the search, so a later vendor-wide entry can still match;
                        // the exact-version entry is passed over for any device ID other than
                        // 0x3ea0.
                        if (vkPhysicalDeviceProperties.deviceID != entry.DeviceId) continue;
                    }

                    _log.Warn(FormattableStringFactory.Create("Support for {0} matched blocklist.", ToString(vkPhysicalDeviceProperties.deviceName)));
                    return true;
                }
            }

            return false;  // Empty blocklist or not blocklisted
        }

        /// <summary>
        /// Returns false rather than throwing, both on a non-success VkResult and on an exception,
        /// logging each, so Create can fall back.
        /// </summary>
        private static unsafe bool TryCreateInstance(VkInstance* instance, uint apiVersion)
        {
            VkApplicationInfo appInfo = new VkApplicationInfo { sType = VkStructureType.VK_STRUCTURE_TYPE_APPLICATION_INFO };

            VkInstanceCreateInfo createInfo = new VkInstanceCreateInfo
            {
                sType = VkStructureType.VK_STRUCTURE_TYPE_INSTANCE_CREATE_INFO,
                pApplicationInfo = &appInfo
            };

            // Requests the surface and Win32 surface instance extensions; if the loader lacks
            // either, vkCreateInstance does not succeed and this returns false.
            string[] instanceExtensions = new string[]
            {
                    "VK_KHR_surface",
                    "VK_KHR_win32_surface",
            };
            // Extension names are copied to unmanaged null-terminated ANSI strings, which is what
            // Vulkan reads; they must stay allocated until vkCreateInstance returns and are
            // released in the finally block.
            var instanceExtensionPtrs = stackalloc IntPtr[instanceExtensions.Length];
            try
            {
                for (int i = 0; i < instanceExtensions.Length; i++)
                {
                    instanceExtensionPtrs[i] = Marshal.StringToHGlobalAnsi(instanceExtensions[i]);
                }

                createInfo.enabledExtensionCount = (uint)instanceExtensions.Length;
                createInfo.ppEnabledExtensionNames = (byte**)instanceExtensionPtrs;
                // createInfo already points at appInfo, so setting the version after that still
                // reaches vkCreateInstance; 1.1 matches the minimum Create checks for.
                appInfo.apiVersion = VkVersion(1, 1, 0);

                VkResult result = VulkanNative.vkCreateInstance(&createInfo, null, instance);
                if (result != VkResult.VK_SUCCESS)
                {
                    _log.Warn(FormattableStringFactory.Create("Instance creation failed with {0} result, falling back to D3D11", result));
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                _log.Error(FormattableStringFactory.Create("Failed to do Vulkan check with error, falling back to D3D11: {0:full}", e));
                return false;
            }
            finally
            {
                for (int i = 0; i < instanceExtensions.Length; i++)
                {
                    Marshal.FreeHGlobal(instanceExtensionPtrs[i]);
                }
            }
        }

        /// <summary>
        /// Combines Vulkan ID properties, core physical-device properties and a driver version
        /// looked up by LUID in the caller's map. A missing or unparsable version is logged and
        /// left null, so the blocklist check reports the device as not blocklisted.
        /// </summary>
        private unsafe VulkanDeviceProperties BuildDeviceProps(VkPhysicalDevice device, IDictionary<long, string> luidToDriverVersion)
        {
            var uniqueIdentifier = GetVulkanUniqueIdentifier(device);

            VkPhysicalDeviceProperties pdp = default;
            VulkanNative.vkGetPhysicalDeviceProperties(device, &pdp);

            System.Version driverVersion = null;
            if (!luidToDriverVersion.TryGetValue(uniqueIdentifier.Luid, out string driverVersionStr)
                || !System.Version.TryParse(driverVersionStr, out driverVersion))
            {
                _log.Warn(FormattableStringFactory.Create("Unable to match LUID {0} to DXGI entry for ", uniqueIdentifier.Luid),
                    FormattableStringFactory.Create("{0}", ToString(pdp.deviceName)));
            }

            bool blocklisted = IsDeviceDriverBlocklisted(pdp, driverVersion, _blocklist);

            // Preferred and guest ANGLE support are queried with the same device handle through
            // instance methods.
            return new VulkanDeviceProperties(
                uniqueIdentifier,
                discrete: pdp.deviceType == VkPhysicalDeviceType.VK_PHYSICAL_DEVICE_TYPE_DISCRETE_GPU,
                preferred: IsPreferredDevice(device),
                guestAngleSupported: CanSupportGuestAngle(device),
                blocklisted: blocklisted,
                deviceName: ToString(pdp.deviceName));
        }

        /// <summary>
        /// Chains VkPhysicalDeviceProperties2, then ID properties, then driver properties through
        /// pNext so one query fills all three; throws when the LUID is not valid, because the LUID
        /// is the key that links a device to its driver version.
        /// </summary>
        private unsafe VulkanDeviceProperties.VulkanUniqueIdentifier GetVulkanUniqueIdentifier(VkPhysicalDevice dev)
        {
            VkPhysicalDeviceDriverProperties driverProperties = new VkPhysicalDeviceDriverProperties
            {
                sType = VkStructureType.VK_STRUCTURE_TYPE_PHYSICAL_DEVICE_DRIVER_PROPERTIES,
            };

            VkPhysicalDeviceIDProperties deviceProperties = new VkPhysicalDeviceIDProperties {
                sType = VkStructureType.VK_STRUCTURE_TYPE_PHYSICAL_DEVICE_ID_PROPERTIES,
                pNext = &driverProperties,
            };
            VkPhysicalDeviceProperties2 properties = new VkPhysicalDeviceProperties2
            {
                sType = VkStructureType.VK_STRUCTURE_TYPE_PHYSICAL_DEVICE_PROPERTIES_2,
                pNext = &deviceProperties,
            };

            GetPhysicalDeviceProperties2(dev, &properties);

            if (!deviceProperties.deviceLUIDValid)
            {
                throw new Exception("Device doesn't have a LUID");
            }

            // The 8 LUID bytes become an Int64 in the machine's byte order, the same key form
            // BuildDeviceProps looks up; both UUIDs are 16 bytes.
            return new VulkanDeviceProperties.VulkanUniqueIdentifier(
                luid: BitConverter.ToInt64(new ReadOnlySpan<byte>(deviceProperties.deviceLUID, 8).ToArray(), startIndex: 0),
                deviceUuid: new ReadOnlySpan<byte>(deviceProperties.deviceUUID, 16),
                driverUuid: new ReadOnlySpan<byte>(deviceProperties.driverUUID, 16));
        }

    }
}
