/*
 * Probes the machine's Vulkan stack and judges whether it can serve as the renderer, logging D3D11
 * as the fallback whenever it cannot. Factory.Create first reads the loader's API version and
 * requires at least 1.1, then creates an instance with the surface extensions. The resulting
 * Vulkan object owns that instance until Dispose destroys it. BuildDeviceProps gathers per-device
 * data by chaining structures through pNext, so single Properties2 and Features2 queries return
 * identity, driver and feature details together. GetBestRenderingGpu asks gfxstream_backend.dll
 * for its supported GPU identifiers and its chosen index. VerifyPhysicalDeviceSupport turns a
 * collection of GpuAdapter records into a support level and reason through an ordered series of
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Evergine.Bindings.Vulkan;
using Google.Draroro.Utils;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    /// <inheritdoc cref="IVulkan"/>
    public sealed partial class Vulkan : IVulkan, IDisposable
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        /// <summary>
        /// Raw value cast to VkStructureType to tag the compression properties struct as its sType,
        /// which lets that struct sit in the pNext chain that GetVulkanExtendedProps passes to the
        /// driver.
        /// </summary>
        private const int VkStructureTypePhysicalDeviceNexusCompressionPropertiesIntel = 808602001;

        /// <summary>
        /// We need these to indirectly check if a device is Guest Angle compatible.
        /// We are trying to determine if the device is Guest Angle compatible without
        /// actually creating a Guest Angle surface.
        /// </summary>
        private static readonly string[] _requiredDeviceExtensions = new[]
        {
            "VK_KHR_dedicated_allocation",
            "VK_KHR_external_memory",
            "VK_KHR_external_memory_win32",
            "VK_KHR_external_semaphore",
            "VK_KHR_external_semaphore_win32",
            "VK_KHR_swapchain",
        };

        /// <summary>
        /// The most optimal support level of vulkan support on the GPU's.
        /// </summary>
        public enum SupportLevel : byte
        {
            /// <summary>
            /// Vulkan is unsupported.
            /// </summary>
            SupportNone,

            /// <summary>
            /// Vulkan is supported, but not optimally.
            /// </summary>
            SupportNonoptimal,

            /// <summary>
            /// Vulkan is supported optimally.
            /// </summary>
            SupportOptimal,
        }

        /// <summary>
        /// Pairs a level with its reason. VerifyPhysicalDeviceSupport returns Optimal only with
        /// Supported and Nonoptimal only with VulkanNonOptimal. It returns None with one of
        /// NoVulkanDevices, DriverTooOldForVulkan, NoDevicesSupportVulkan or DriverBlocklist.
        /// </summary>
        public readonly struct VulkanSupport
        {
            /// <summary>
            /// Vulkan Support data.
            /// </summary>
            /// <param name="supportLevel">Level of support for Vulkan for this device.</param>
            /// <param name="unsupportedReason">Reason for why vulkan is unsupported.</param>
            public VulkanSupport(SupportLevel supportLevel, VulkanUnsupportedReason unsupportedReason)
            {
                SupportLevel = supportLevel;
                UnsupportedReason = unsupportedReason;
            }

            /// <summary>
            /// Level of support for Vulkan for this device.
            /// </summary>
            public SupportLevel SupportLevel { get; }

            /// <summary>
            /// Reason for why vulkan is unsupported.
            /// </summary>
            public VulkanUnsupportedReason UnsupportedReason { get; }
        }

        /// <summary>
        /// Reasons why vulkan is unsupported.
        /// </summary>
        public enum VulkanUnsupportedReason
        {
            /// <summary>
            /// Vulkan rendering is supported.
            /// </summary>
            Supported = 1,

            /// <summary>
            /// No Vulkan physical devices.
            /// </summary>
            NoVulkanDevices = 2,

            /// <summary>
            /// There are vulkan physical devices, but none support guest angle.
            /// </summary>
            NoDevicesSupportVulkan = 3,

            /// <summary>
            /// Device in blocklist (vendorID and driverVersion combination match).
            /// </summary>
            DriverBlocklist = 4,

            /// <summary>
            /// The device and driver support vulkan fully but not optimally.
            /// </summary>
            VulkanNonOptimal = 5,

            /// <summary>
            /// The driver is outdated (default Windows driver).
            /// </summary>
            DriverTooOldForVulkan = 6,
        }

        /// <summary>
        /// Both imports call gfxstream_backend.dll with Cdecl. The boolean result is marshaled as a
        /// single byte (U1), and the marshaler sizes the array from the length argument through
        /// SizeParamIndex = 1.
        /// </summary>
        private static class NativeMethods
        {
            // The API is:
            // bool stream_renderer_get_vulkan_supported_gpus(VulkanGpuIdentifier* gpuIdentifiersOut, uint* lengthInOut);
            // Where:
            // 1. 'lengthInOut' on exit will contain how many items are stored in 'gpuIdentifiersOut'.
            // 2. 'gpuIdentifiersOut' on entry can be null to fetch the count of GPUs.
            // 3. 'gpuIdentifiersOut' on exit will contain the GPU identifiers. If it was not null on entry then the
            // passed array must be at least as large as 'lengthInOut'.
            [DllImport("gfxstream_backend.dll", EntryPoint = "stream_renderer_get_vulkan_supported_gpus", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool GetVulkanSupportedGpus(
                [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
                VulkanGpuIdentifier[]? vulkanGpuIdentifierPointer,
                ref uint length);

            // Get the index of the best rendering GPU to use.
            [DllImport("gfxstream_backend.dll", EntryPoint = "stream_renderer_get_vulkan_best_gpu", CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetBestRenderingGpu(
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
                VulkanGpuIdentifier[]? vulkanGpuIdentifierPointer,
                uint length);
        }

        /// <summary>
        /// Sequential layout with two inline 16-byte arrays, so each element marshals as a 32-byte
        /// block; the constructor supplies the 16-byte arrays for the marshaler to fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public partial struct VulkanGpuIdentifier
        {
            // This maps to a pair of uuids in the Vulkan API.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] DeviceVals;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] DriverVals;

            /// <summary>
            /// Explicit parameterless constructor. default(VulkanGpuIdentifier) and uninitialized
            /// array elements bypass it and hold null arrays, which is why GetBestRenderingGpu
            /// constructs each element.
            /// </summary>
            public VulkanGpuIdentifier()
            {
                DeviceVals = new byte[16];
                DriverVals = new byte[16];
            }

            public override string ToString()
            {
                // Formats 16 bytes as lowercase hex in 8-4-4-4-12 groups, with a dash after the
                // bytes at indices 3, 5, 7 and 9. For example, bytes 00..0f give
                // 00010203-0405-0607-0809-0a0b0c0d0e0f.
                string UuidToString(byte[] uuid)
                {
                    // Pads a short array with zero bytes, truncates a long one and turns null into
                    // 16 zeros, so the Zip below always yields exactly 16 pieces.
                    Array.Resize(ref uuid, 16);
                    var bytes = uuid.Zip(Enumerable.Range(0, 16), (uuidByte, i) =>
                    {
                        var s = uuidByte.ToString("x2");
                        if (i is 3 or 5 or 7 or 9)
                        {
                            s += "-";
                        }

                        return s;
                    });

                    return string.Join("", bytes);
                }

                return $"deviceUUID = {UuidToString(DeviceVals)}, driverUUID = {UuidToString(DriverVals)}";
            }
        }

        /// <summary>
        /// Each native failure surfaces as an InvalidOperationException rather than a default
        /// identifier.
        /// </summary>
        internal static VulkanGpuIdentifier GetBestRenderingGpu()
        {
            // Two-call pattern: the first call passes a null array and only reports how many
            // identifiers exist, and the second fills an array of that size.
            uint length = 0;

            if (!NativeMethods.GetVulkanSupportedGpus(null, ref length))
            {
                throw new InvalidOperationException("No supported GPUs were found.");
            }

            // Each element is constructed so that its two 16-byte arrays exist before the
            // marshaler copies native data into them.
            var vulkanGpuIds = new VulkanGpuIdentifier[length];
            for (var i = 0; i < length; i++)
            {
                vulkanGpuIds[i] = new VulkanGpuIdentifier();
            }

            // length is passed by ref again, so on return it holds the number of entries written,
            // and that value is what GetBestRenderingGpu receives.
            if (!NativeMethods.GetVulkanSupportedGpus(vulkanGpuIds, ref length))
            {
                throw new InvalidOperationException("Unable to query supported GPUs.");
            }

            // The native side returns an index into the array it was given, and a negative result
            // is treated as failure. For example, 1 selects the second identifier.
            var bestGpuIdx = NativeMethods.GetBestRenderingGpu(vulkanGpuIds, length);
            if (bestGpuIdx < 0)
            {
                throw new InvalidOperationException("Unable to find best rendering GPU.");
            }

            return vulkanGpuIds[bestGpuIdx];
        }

        /// <summary>
        /// Determines how supported Vulkan is given the set of GPU's available on the machine.
        /// </summary>
        public static VulkanSupport VerifyPhysicalDeviceSupport(
            IReadOnlyCollection<GpuAdapter> devices)
        {
            _log.Info($"Verifying physical devices for Vulkan");

            // The checks run in a fixed order and the first match decides: empty input, then any
            // Ancient driver, then no guest ANGLE support anywhere, then a blocklisted candidate.
            // Only a collection that passes all four reaches the optimal/nonoptimal split.
            if (devices.Count == 0)
            {
                _log.Warn($"No Vulkan physical devices, falling back to D3D11");
                return new VulkanSupport(SupportLevel.SupportNone, VulkanUnsupportedReason.NoVulkanDevices);
            }

            // A single Ancient driver anywhere fails the whole machine, even when another adapter
            // is current.
            if (devices.Any(d => d.DriverCurrentness == GpuAdapter.DriverCurrentnessStatus.Ancient))
            {
                _log.Warn($"At least one device driver is outdated, falling back to D3D11");
                return new VulkanSupport(SupportLevel.SupportNone, VulkanUnsupportedReason.DriverTooOldForVulkan);
            }

            if (!devices.Any(d => d.GuestAngleSupported))
            {
                _log.Warn(
                    $"No Vulkan physical devices can support GANGLE, falling back to D3D11");
                return new VulkanSupport(SupportLevel.SupportNone, VulkanUnsupportedReason.NoDevicesSupportVulkan);
            }

            // Preferred is a TriState, and only an explicit Yes counts; any other state leaves the
            // device out of this set.
            var preferredDevices = devices.Where(d => d.Preferred == TriState.Yes).ToArray();

            // True when no preferred device supports guest ANGLE, including when there are no
            // preferred devices at all.
            var noPreferredGuestAngleDevice = !preferredDevices.Any(d => d.GuestAngleSupported);
            // The blocklist check narrows to preferred devices only when one of them supports
            // guest ANGLE; otherwise every adapter is checked. For example, if a preferred device
            // supports guest ANGLE, a blocklisted non-preferred adapter no longer matters.
            IReadOnlyCollection<GpuAdapter> candidateDevices = noPreferredGuestAngleDevice ? devices : preferredDevices;

            if (candidateDevices.Any(d => d.VulkanBlocklisted))
            {
                _log.Warn($"At least one device driver is blocklisted, falling back to D3D11");
                return new VulkanSupport(SupportLevel.SupportNone, VulkanUnsupportedReason.DriverBlocklist);
            }

            // Optimal when nothing is marked preferred, or when a preferred device supports guest
            // ANGLE. For example, a preferred discrete GPU without guest ANGLE plus an integrated
            // GPU with it gives Length 1 and noPreferredGuestAngleDevice true, so control falls through to
            // nonoptimal.
            if (preferredDevices.Length == 0 || !noPreferredGuestAngleDevice)
            {
                _log.Info($"Vulkan support is optimal");
                return new VulkanSupport(SupportLevel.SupportOptimal, VulkanUnsupportedReason.Supported);
            }

            _log.Info($"Vulkan support is nonoptimal");
            return new VulkanSupport(SupportLevel.SupportNonoptimal, VulkanUnsupportedReason.VulkanNonOptimal);
        }

        private static bool IsPreferredDevice(VkPhysicalDevice physicalDevice)
        {
            VkPhysicalDeviceProperties physicalDeviceProperties = new();
            unsafe
            {
                VulkanNative.vkGetPhysicalDeviceProperties(physicalDevice, &physicalDeviceProperties);
            }

            // A device counts as preferred exactly when Vulkan reports it as a discrete GPU.
            // BuildDeviceProps uses the same test for Discrete, so both flags agree for every
            // device it builds.
            return physicalDeviceProperties.deviceType == VkPhysicalDeviceType.DiscreteGpu;
        }

        #region Factory

        /// <summary>
        /// Factory for creating a <see cref="Vulkan"/> instance.
        /// </summary>
        public class Factory : IVulkanFactory
        {
            private IVulkanDriverInfoProvider _vulkanDriverInfoProvider;

            /// <summary>
            /// VulkanFactory Constructor.
            /// </summary>
            /// <param name="vulkanDriverInfoProvider">VulkanDriverInfo provider instance</param>
            public Factory(IVulkanDriverInfoProvider vulkanDriverInfoProvider)
            {
                _vulkanDriverInfoProvider = Require.NotNull(vulkanDriverInfoProvider);
            }

            /// <summary>
            /// Creates a new <see cref="Vulkan"/> instance or gets default instance.
            /// </summary>
            /// <returns>Vulkan instance.</returns>
            public IVulkan? Create()
            {
                _log.Info($"Creating a Vulkan instance...");

                try
                {
                    unsafe
                    {
                        uint apiVersion;
                        VkInstance instance = default;
                        // The && chain short-circuits, so an instance is attempted only once the
                        // loader reports at least 1.1 (4198400 as packed by VkVersion). A 1.0
                        // loader never reaches TryCreateInstance.
                        if (TryGetApiVersion(&apiVersion) &&
                            apiVersion >= VkVersion(1, 1, 0) &&
                            TryCreateInstance(&instance))
                        {
                            _log.Info($"Created a Vulkan instance successfully.");

                            // The new object takes the instance handle, and disposing it destroys
                            // that instance.
                            return new Vulkan(instance, _vulkanDriverInfoProvider);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged with its details and then falls through to the
                    // generic error below, so this path writes two error lines.
                    _log.Error($"Failed to create Vulkan 1.1 instance: {ex}, falling back to D3D11");
                }

                _log.Error($"Failed to create Vulkan 1.1 instance");

                // Every failure path reports null rather than letting an exception out.
                return null;
            }
        }

        #endregion

        private readonly VkInstance _instance;
        private IVulkanDriverInfoProvider _vulkanDriverInfoProvider;

        internal Vulkan(VkInstance vkInstance, IVulkanDriverInfoProvider vulkanDriverInfoProvider)
        {
            // From here on this object holds the instance handle, which only Dispose releases.
            _instance = vkInstance;
            _vulkanDriverInfoProvider = Require.NotNull(vulkanDriverInfoProvider);
        }

        private static uint VkVersion(uint major, uint minor, uint patch)
        {
            // Vulkan's packed version layout puts major in bits 22 and up, minor in bits 12 to 21
            // and patch in the low 12 bits. VkVersion(1, 1, 0) = 4194304 | 4096 = 4198400; every
            // 1.1 patch level compares at least this large, and 1.0.x stays below it.
            return (major << 22) | (minor << 12) | patch;
        }

        private static unsafe string ToString(byte* byteString, uint limit = 256)
        {
            // Decodes as UTF-8 up to the first NUL byte or the limit, whichever comes first; the
            // callers pass 256, the size of the fixed name and driver-info buffers they read.
            return Encoding.UTF8.GetString(byteString, GetStringLength(byteString, limit));
        }

        private static unsafe int GetStringLength(byte* byteString, uint limit)
        {
            var stringLength = 0;
            // Stops at the limit even without a terminator, so it never reads past index limit -
            // 1. For example, the bytes 'G','P','U',0 give 3, and 256 non-zero bytes with limit
            // 256 give 256.
            while (stringLength < limit && byteString[stringLength] != 0)
            {
                ++stringLength;
            }

            return stringLength;
        }

        private static unsafe bool TryGetApiVersion(uint* apiVersion)
        {
            try
            {
                // A loader that lacks this entry point throws EntryPointNotFoundException, which
                // is handled below as version 1.0.
                VulkanNative.vkEnumerateInstanceVersion(apiVersion);
                return true;
            }
            catch (EntryPointNotFoundException)
            {
                // This represents Vulkan 1.0.
                *apiVersion = VkVersion(1, 0, 0);
                // Reporting 1.0 still returns true, so Create goes on to its version check, which
                // rejects 1.0 and logs the failure.
                return true;
            }
            catch (FileNotFoundException)
            {
                // A loader library that cannot be found is logged only as a warning, unlike the
                // other exceptions below.
                _log.Warn($"vulkan-1.dll not found. falling back to D3D11");
                return false;
            }
            catch (Exception ex)
            {
                _log.Error($"Something went terribly wrong: {ex.Message}, falling back to D3D11");
                return false;
            }
        }

        private static unsafe bool TryCreateInstance(VkInstance* instance)
        {
            // applicationInfo lives in this stack frame and its address goes into the create info,
            // so it must stay in scope until vkCreateInstance returns.
            var applicationInfo = new VkApplicationInfo
            {
                sType = VkStructureType.ApplicationInfo,
            };

            var instanceCreateInfo = new VkInstanceCreateInfo
            {
                sType = VkStructureType.InstanceCreateInfo,
                pApplicationInfo = &applicationInfo,
            };

            var extensions = new[]
            {
                "VK_KHR_surface",
                "VK_KHR_win32_surface",
            };

            // Holds one native pointer per extension name; the ANSI copies live on the unmanaged
            // heap until the finally block frees them.
            var pExtensions = stackalloc IntPtr[extensions.Length];

            try
            {
                for (var i = 0; i < extensions.Length; i++)
                {
                    pExtensions[i] = Marshal.StringToHGlobalAnsi(extensions[i]);
                }

                instanceCreateInfo.enabledExtensionCount = (uint)extensions.Length;
                // Vulkan reads the names as an array of NUL-terminated byte strings, which is the
                // form StringToHGlobalAnsi produces.
                instanceCreateInfo.ppEnabledExtensionNames = (byte**)pExtensions;

                // Set after the pointer was stored but before the call, so the create call reads
                // 1.1 as the requested API version.
                applicationInfo.apiVersion = VkVersion(1, 1, 0);

                var result = VulkanNative.vkCreateInstance(&instanceCreateInfo, null, instance);
                // Any non-Success result is logged and reported as false rather than thrown.
                if (result != VkResult.Success)
                {
                    _log.Warn($"Instance creation failed with {result} result, falling back to D3D11");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to do Vulkan check with error, falling back to D3D11: {ex:full}");
                return false;
            }
            finally
            {
                // Runs after success, failure and exception alike, freeing the name copies once
                // the call no longer needs them.
                for (var i = 0; i < extensions.Length; i++)
                {
                    Marshal.FreeHGlobal(pExtensions[i]);
                }
            }
        }

        public unsafe void Dispose()
        {
            // Pairs with the vkCreateInstance in TryCreateInstance, using the default allocator as
            // that call did.
            VulkanNative.vkDestroyInstance(_instance, null);
        }

        /// <summary>
        /// Properties of every physical device of this instance; a device whose properties cannot
        /// be read is logged and left out.
        /// </summary>
        public IEnumerable<VulkanDeviceProperties> GetDevices()
        {
            var devices = new List<VulkanDeviceProperties>();
            foreach (var device in GetPhysicalDevices())
            {
                try
                {
                    devices.Add(BuildDeviceProps(device));
                }
                catch (Exception ex)
                {
                    _log.Warn($"Failed to read Vulkan device properties: {ex.Message}");
                }
            }

            return devices;
        }

        /// <summary>
        /// Properties of every physical device keyed by LUID, each checked against the blocklist with
        /// the driver version listed for its LUID.
        /// </summary>
        private IDictionary<long, VulkanDeviceProperties> GetDevices(IDictionary<long, string> luidToDriverVersion)
        {
            var devices = new Dictionary<long, VulkanDeviceProperties>();
            foreach (var device in GetPhysicalDevices())
            {
                var properties = BuildDeviceProps(device, luidToDriverVersion);
                devices[properties.UniqueIdentifier.Luid] = properties;
            }

            return devices;
        }

        private unsafe VkPhysicalDevice[] GetPhysicalDevices()
        {
            uint count = 0;
            VulkanNative.vkEnumeratePhysicalDevices(_instance, &count, null);
            var devices = new VkPhysicalDevice[count];
            fixed (VkPhysicalDevice* pDevices = devices)
            {
                VulkanNative.vkEnumeratePhysicalDevices(_instance, &count, pDevices);
            }

            return devices.Take((int)count).ToArray();
        }

        private static unsafe ICollection<string> GetAvailableExtensions(VkPhysicalDevice device)
        {
            uint count = 0;
            VulkanNative.vkEnumerateDeviceExtensionProperties(device, null, &count, null);
            var extensions = new HashSet<string>();
            var properties = new VkExtensionProperties[count];
            fixed (VkExtensionProperties* pProperties = properties)
            {
                VulkanNative.vkEnumerateDeviceExtensionProperties(device, null, &count, pProperties);
                for (var i = 0; i < count; i++)
                {
                    extensions.Add(ToString(pProperties[i].extensionName));
                }
            }

            return extensions;
        }

        /// <summary>
        /// Guest ANGLE needs every extension in _requiredDeviceExtensions.
        /// </summary>
        private static bool CanSupportGuestAngle(VkPhysicalDevice device, ICollection<string> availableDeviceExtensions)
        {
            return _requiredDeviceExtensions.All(availableDeviceExtensions.Contains);
        }

        private static bool CanSupportGuestAngle(VkPhysicalDevice device)
        {
            return CanSupportGuestAngle(device, GetAvailableExtensions(device));
        }

        private static unsafe VulkanDeviceProperties BuildDeviceProps(VkPhysicalDevice device)
        {
            // Throws when the device reports no valid LUID, so such a device yields no properties
            // and the exception reaches the caller.
            var extendedProps = GetVulkanExtendedProps(device);

            VkPhysicalDeviceProperties physicalDeviceProperties = new();
            VulkanNative.vkGetPhysicalDeviceProperties(device, &physicalDeviceProperties);

            // The extension list is read once and shared by the guest ANGLE and atomic float2
            // checks.
            var availableDeviceExtensions = GetAvailableExtensions(device);
            // Discrete and Preferred both come from deviceType == DiscreteGpu, Preferred through a
            // second property query in IsPreferredDevice; DeviceName stops at the first NUL within
            // 256 bytes.
            return new()
            {
                UniqueIdentifier = extendedProps.UniqueId,
                VendorId = physicalDeviceProperties.vendorID,
                DeviceId = physicalDeviceProperties.deviceID,
                DriverVersion = physicalDeviceProperties.driverVersion,
                Discrete = physicalDeviceProperties.deviceType == VkPhysicalDeviceType.DiscreteGpu,
                Preferred = IsPreferredDevice(device),
                GuestAngleSupported = CanSupportGuestAngle(device, availableDeviceExtensions),
                VkExtShaderAtomicFloat2Supported = VkExtShaderAtomicFloat2OperationsSupported(availableDeviceExtensions),
                GuestCompressionSupportedForNexus = extendedProps.GuestCompressionSupported,
                DeviceName = ToString(physicalDeviceProperties.deviceName, 256),
                TimelineSemaphoreSupported = GetTimelineSemaphoreSupported(device)
            };
        }

        private static bool VkExtShaderAtomicFloat2OperationsSupported(ICollection<string> availableDeviceExtensions)
        {
            // Tests membership in the supplied extension names.
            return availableDeviceExtensions.Contains("VK_EXT_shader_atomic_float2");
        }

        private static unsafe VkExtendedProps GetVulkanExtendedProps(VkPhysicalDevice dev)
        {
            // Builds the chain props2 to idProperties to driver properties to this struct, so one
            // Properties2 call fills all four. Each link is a local whose address is taken, so the
            // chain is valid only inside this method.
            var physicalDeviceNexusCompressionPropertiesIntel = new VkPhysicalDeviceNexusCompressionPropertiesIntel
            {
                sType = (VkStructureType)VkStructureTypePhysicalDeviceNexusCompressionPropertiesIntel,
            };

            var physicalDeviceDriverProperties = new VkPhysicalDeviceDriverProperties
            {
                sType = VkStructureType.PhysicalDeviceDriverProperties,
                pNext = &physicalDeviceNexusCompressionPropertiesIntel,
            };

            var idProperties = new VkPhysicalDeviceIDProperties
            {
                sType = VkStructureType.PhysicalDeviceIDProperties,
                pNext = &physicalDeviceDriverProperties,
            };

            var props2 = new VkPhysicalDeviceProperties2
            {
                sType = VkStructureType.PhysicalDeviceProperties2,
                pNext = &idProperties,
            };

            // A driver skips chained structures whose sType it does not recognize and leaves them
            // as initialized, so driverCompressionSupported then reads False.
            GetPhysicalDeviceProperties2(dev, &props2);

            // A LUID is required for the unique identifier, so instead of building one from an
            // invalid LUID the method throws.
            if (!idProperties.deviceLUIDValid)
            {
                throw new Exception("Device doesn't have a LUID");
            }

            // BitConverter turns the 8 LUID bytes into an Int64 in machine byte order; for
            // example, 01 00 00 00 00 00 00 00 gives 1 on a little-endian host. The UUIDs go in as
            // 16-byte spans, and driverInfo is read up to its first NUL within 256 bytes.
            return new(new(
                BitConverter.ToInt64(new ReadOnlySpan<byte>(idProperties.deviceLUID, 8).ToArray(), 0),
                new ReadOnlySpan<byte>(idProperties.deviceUUID, 16),
                new ReadOnlySpan<byte>(idProperties.driverUUID, 16),
                ToString(physicalDeviceDriverProperties.driverInfo, 256)),
                physicalDeviceNexusCompressionPropertiesIntel.driverCompressionSupported != VkBool32.False);
        }

        private static unsafe void GetPhysicalDeviceProperties2(VkPhysicalDevice physicalDevice, VkPhysicalDeviceProperties2* pProperties)
        {
            // Calls vkGetPhysicalDeviceProperties2 through a delegate of the local StdCall type,
            // passing the chained struct pointer unchanged.
            new VkGetPhysicalDeviceProperties2KhrDelegate(VulkanNative.vkGetPhysicalDeviceProperties2).Invoke(physicalDevice, pProperties);
        }

        private static unsafe bool GetTimelineSemaphoreSupported(VkPhysicalDevice dev)
        {
            // timelineSemaphore starts as False, so if the driver leaves this struct unfilled the
            // method reports no support.
            var physicalDeviceTimelineSemaphoreFeatures = new VkPhysicalDeviceTimelineSemaphoreFeatures
            {
                sType = VkStructureType.PhysicalDeviceTimelineSemaphoreFeatures,
                timelineSemaphore = VkBool32.False
            };

            var props2 = new VkPhysicalDeviceFeatures2
            {
                sType = VkStructureType.PhysicalDeviceFeatures2,
                pNext = &physicalDeviceTimelineSemaphoreFeatures
            };

            GetPhysicalDeviceFeatures2(dev, &props2);

            // Only an explicit True counts as supported.
            return physicalDeviceTimelineSemaphoreFeatures.timelineSemaphore == VkBool32.True;
        }

        private static unsafe void GetPhysicalDeviceFeatures2(VkPhysicalDevice physicalDevice, VkPhysicalDeviceFeatures2* pFeatures)
        {
            new VkGetPhysicalDeviceFeatures2KhrDelegate(VulkanNative.vkGetPhysicalDeviceFeatures2).Invoke(physicalDevice, pFeatures);
        }

        /// <summary>
        /// StdCall matches the calling convention of Vulkan entry points on 32-bit Windows; x64 has
        /// a single convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate void VkGetPhysicalDeviceProperties2KhrDelegate(
            VkPhysicalDevice physicalDevice, VkPhysicalDeviceProperties2* pProperties);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate void VkGetPhysicalDeviceFeatures2KhrDelegate(
            VkPhysicalDevice physicalDevice, VkPhysicalDeviceFeatures2* pProperties);

        /// <summary>
        /// Follows the Vulkan chained-struct header, sType then pNext, with one VkBool32 after it,
        /// so the driver can walk past it or fill it like a built-in structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VkPhysicalDeviceNexusCompressionPropertiesIntel
        {
            public VkStructureType sType;

            public unsafe void* pNext;

            public VkBool32 driverCompressionSupported;
        }

        /// <summary>
        /// Carries the identifier and the compression flag out of GetVulkanExtendedProps for
        /// BuildDeviceProps.
        /// </summary>
        private readonly record struct VkExtendedProps(
            VulkanDeviceProperties.VulkanUniqueIdentifier UniqueId,
            bool GuestCompressionSupported);
    }
}
