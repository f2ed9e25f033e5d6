/*
 * Stand-in for the Evergine.Bindings.Vulkan package, which no registry here serves: only the types and
 * VulkanNative functions that Vulkan.cs, Vulkan.Blocklist.cs and the providers use, in both enum naming
 * styles they use, calling the system Vulkan loader (libvulkan.so.1). It also stands in for the Windows host
 * that Vulkan is expected on: the Win32 surface extension is asked for as its X11 counterpart, device
 * extensions ending in _fd are reported under their _win32 names, and a device without a LUID gets one
 * from the first eight bytes of its device UUID (as hardware_compatibility.dll's adapters do).
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Evergine.Bindings.Vulkan
{
    public readonly struct VkInstance
    {
        public readonly IntPtr Handle;
    }

    public readonly struct VkPhysicalDevice
    {
        public readonly IntPtr Handle;
    }

    public readonly struct VkBool32 : IEquatable<VkBool32>
    {
        private readonly uint _value;

        private VkBool32(uint value)
        {
            _value = value;
        }

        public static VkBool32 False => new VkBool32(0);

        public static VkBool32 True => new VkBool32(1);

        public static implicit operator bool(VkBool32 value) => value._value != 0;

        public static implicit operator VkBool32(bool value) => new VkBool32(value ? 1u : 0u);

        public static bool operator ==(VkBool32 a, VkBool32 b) => a._value == b._value;

        public static bool operator !=(VkBool32 a, VkBool32 b) => a._value != b._value;

        public bool Equals(VkBool32 other) => _value == other._value;

        public override bool Equals(object? obj) => obj is VkBool32 other && Equals(other);

        public override int GetHashCode() => (int)_value;
    }

    public enum VkStructureType
    {
        ApplicationInfo = 0,
        VK_STRUCTURE_TYPE_APPLICATION_INFO = 0,
        InstanceCreateInfo = 1,
        VK_STRUCTURE_TYPE_INSTANCE_CREATE_INFO = 1,
        PhysicalDeviceFeatures2 = 1000059000,
        PhysicalDeviceProperties2 = 1000059001,
        VK_STRUCTURE_TYPE_PHYSICAL_DEVICE_PROPERTIES_2 = 1000059001,
        PhysicalDeviceIDProperties = 1000071004,
        VK_STRUCTURE_TYPE_PHYSICAL_DEVICE_ID_PROPERTIES = 1000071004,
        PhysicalDeviceDriverProperties = 1000196000,
        VK_STRUCTURE_TYPE_PHYSICAL_DEVICE_DRIVER_PROPERTIES = 1000196000,
        PhysicalDeviceTimelineSemaphoreFeatures = 1000207000,
    }

    public enum VkResult
    {
        Success = 0,
        VK_SUCCESS = 0,
    }

    public enum VkPhysicalDeviceType
    {
        Other = 0,
        IntegratedGpu = 1,
        DiscreteGpu = 2,
        VK_PHYSICAL_DEVICE_TYPE_DISCRETE_GPU = 2,
        VirtualGpu = 3,
        Cpu = 4,
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VkApplicationInfo
    {
        public VkStructureType sType;
        public void* pNext;
        public byte* pApplicationName;
        public uint applicationVersion;
        public byte* pEngineName;
        public uint engineVersion;
        public uint apiVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VkInstanceCreateInfo
    {
        public VkStructureType sType;
        public void* pNext;
        public uint flags;
        public VkApplicationInfo* pApplicationInfo;
        public uint enabledLayerCount;
        public byte** ppEnabledLayerNames;
        public uint enabledExtensionCount;
        public byte** ppEnabledExtensionNames;
    }

    /// <summary>The limits and sparse properties that follow the name are kept as raw bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 824)]
    public unsafe struct VkPhysicalDeviceProperties
    {
        public uint apiVersion;
        public uint driverVersion;
        public uint vendorID;
        public uint deviceID;
        public VkPhysicalDeviceType deviceType;
        public fixed byte deviceName[256];
        public fixed byte pipelineCacheUUID[16];
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VkPhysicalDeviceProperties2
    {
        public VkStructureType sType;
        public void* pNext;
        public VkPhysicalDeviceProperties properties;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VkPhysicalDeviceIDProperties
    {
        public VkStructureType sType;
        public void* pNext;
        public fixed byte deviceUUID[16];
        public fixed byte driverUUID[16];
        public fixed byte deviceLUID[8];
        public uint deviceNodeMask;
        public VkBool32 deviceLUIDValid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VkPhysicalDeviceDriverProperties
    {
        public VkStructureType sType;
        public void* pNext;
        public int driverID;
        public fixed byte driverName[256];
        public fixed byte driverInfo[256];
        public uint conformanceVersion;
    }

    /// <summary>The 55 feature flags are kept as raw words.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VkPhysicalDeviceFeatures2
    {
        public VkStructureType sType;
        public void* pNext;
        public fixed uint features[55];
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VkPhysicalDeviceTimelineSemaphoreFeatures
    {
        public VkStructureType sType;
        public void* pNext;
        public VkBool32 timelineSemaphore;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VkExtensionProperties
    {
        public fixed byte extensionName[256];
        public uint specVersion;
    }

    public static unsafe class VulkanNative
    {
        private const string Loader = "libvulkan.so.1";

        private static readonly (string Windows, string Here)[] _hostExtensions =
        {
            ("VK_KHR_win32_surface", "VK_KHR_xlib_surface"),
            ("VK_KHR_external_memory_win32", "VK_KHR_external_memory_fd"),
            ("VK_KHR_external_semaphore_win32", "VK_KHR_external_semaphore_fd"),
        };

        [DllImport(Loader)]
        public static extern VkResult vkEnumerateInstanceVersion(uint* pApiVersion);

        [DllImport(Loader, EntryPoint = "vkCreateInstance")]
        private static extern VkResult CreateInstance(VkInstanceCreateInfo* pCreateInfo, void* pAllocator, VkInstance* pInstance);

        [DllImport(Loader)]
        public static extern void vkDestroyInstance(VkInstance instance, void* pAllocator);

        [DllImport(Loader)]
        public static extern VkResult vkEnumeratePhysicalDevices(VkInstance instance, uint* pPhysicalDeviceCount, VkPhysicalDevice* pPhysicalDevices);

        [DllImport(Loader)]
        public static extern void vkGetPhysicalDeviceProperties(VkPhysicalDevice physicalDevice, VkPhysicalDeviceProperties* pProperties);

        [DllImport(Loader, EntryPoint = "vkGetPhysicalDeviceProperties2")]
        private static extern void GetPhysicalDeviceProperties2(VkPhysicalDevice physicalDevice, VkPhysicalDeviceProperties2* pProperties);

        [DllImport(Loader)]
        public static extern void vkGetPhysicalDeviceFeatures2(VkPhysicalDevice physicalDevice, VkPhysicalDeviceFeatures2* pFeatures);

        [DllImport(Loader, EntryPoint = "vkEnumerateDeviceExtensionProperties")]
        private static extern VkResult EnumerateDeviceExtensionProperties(VkPhysicalDevice physicalDevice, byte* pLayerName, uint* pPropertyCount, VkExtensionProperties* pProperties);

        /// <summary>
        /// The Evergine binding passes the create info straight to the loader. This stub instead
        /// copies it and points the copy at newly allocated names mapped through ToHost, so the
        /// caller's struct and name array stay unchanged. The names are freed after the call
        /// returns, whether it succeeds or throws.
        /// </summary>
        public static VkResult vkCreateInstance(VkInstanceCreateInfo* pCreateInfo, void* pAllocator, VkInstance* pInstance)
        {
            var names = new IntPtr[pCreateInfo->enabledExtensionCount];
            for (var i = 0; i < names.Length; i++)
            {
                names[i] = Marshal.StringToHGlobalAnsi(ToHost(Marshal.PtrToStringAnsi((IntPtr)pCreateInfo->ppEnabledExtensionNames[i])!));
            }

            try
            {
                fixed (IntPtr* pNames = names)
                {
                    var createInfo = *pCreateInfo;
                    createInfo.ppEnabledExtensionNames = (byte**)pNames;
                    return CreateInstance(&createInfo, pAllocator, pInstance);
                }
            }
            finally
            {
                foreach (var name in names)
                {
                    Marshal.FreeHGlobal(name);
                }
            }
        }

        /// <summary>
        /// The library only forwards this call. Here, each link of the pNext chain is read through
        /// the ID-properties layout just to check sType and pNext, which sit at the same offsets in
        /// every chained struct. Only a link with no valid LUID is changed.
        /// </summary>
        public static void vkGetPhysicalDeviceProperties2(VkPhysicalDevice physicalDevice, VkPhysicalDeviceProperties2* pProperties)
        {
            GetPhysicalDeviceProperties2(physicalDevice, pProperties);
            for (var next = (VkPhysicalDeviceIDProperties*)pProperties->pNext; next != null; next = (VkPhysicalDeviceIDProperties*)next->pNext)
            {
                if (next->sType == VkStructureType.PhysicalDeviceIDProperties && !next->deviceLUIDValid)
                {
                    Buffer.MemoryCopy(next->deviceUUID, next->deviceLUID, 8, 8);
                    next->deviceLUIDValid = VkBool32.True;
                }
            }
        }

        /// <summary>
        /// Unlike the library, this changes the names in the caller's array in place after the
        /// loader fills it. A count-only call with null pProperties passes through unchanged. Each
        /// renamed name is longer than the name it replaces but still fits the 256-byte field.
        /// </summary>
        public static VkResult vkEnumerateDeviceExtensionProperties(VkPhysicalDevice physicalDevice, byte* pLayerName, uint* pPropertyCount, VkExtensionProperties* pProperties)
        {
            var result = EnumerateDeviceExtensionProperties(physicalDevice, pLayerName, pPropertyCount, pProperties);
            for (var i = 0; pProperties != null && i < *pPropertyCount; i++)
            {
                var name = Marshal.PtrToStringAnsi((IntPtr)pProperties[i].extensionName)!;
                foreach (var (windows, here) in _hostExtensions)
                {
                    if (name == here)
                    {
                        var bytes = Encoding.ASCII.GetBytes(windows + "\0");
                        Marshal.Copy(bytes, 0, (IntPtr)pProperties[i].extensionName, bytes.Length);
                    }
                }
            }

            return result;
        }

        private static string ToHost(string name)
        {
            foreach (var (windows, here) in _hostExtensions)
            {
                if (name == windows)
                {
                    return here;
                }
            }

            return name;
        }
    }
}
