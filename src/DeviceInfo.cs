/*
 * Holds constants for identifying hardware and decoding native results. There are PCI vendor ids
 * as uint constants and the vendor and device id of the Microsoft Basic Render Driver. There are
 * also the HRESULT success code and the status codes returned by oem_db.dll.
 */
namespace Google.Draroro.HardwareInfo
{
    /// <summary>PCI vendor ids.</summary>
    public static class AMD
    {
        public const uint VendorId = 0x1002;
    }

    public static class Intel
    {
        public const uint VendorId = 0x8086;
    }

    public static class NVidia
    {
        public const uint VendorId = 0x10DE;
    }

    public static class MicrosoftDeviceInfo
    {
        // From https://devblogs.microsoft.com/directx/directx12-agility-sdk-1-606-4/#d3d12-driver-presence-checker
        public const uint BasicRenderDriverVendorId = 0x1414;
        /// <summary>
        /// Identifies the software Basic Render Driver adapter only together with
        /// BasicRenderDriverVendorId; a real GPU can report either id alone.
        /// </summary>
        public const uint BasicRenderDriverDeviceId = 0x008c;
    }

    /// <summary>HRESULT status codes.</summary>
    public enum HResult
    {
        S_OK = 0,
    }

    /// <summary>Status codes of oem_db.dll.</summary>
    public enum OemReturnCode : uint
    {
        /// <summary>
        /// The enum is uint so that the raw uint from IOemDb.EnableVirtualization casts to it
        /// directly.
        /// </summary>
        SUCCESS = 0,
        FETCH = 1,
        GET_DB = 2,
        UNSUPPORTED_DEVICE = 3,
        /// <summary>
        /// No code is named 4, so a raw 4 casts to an unnamed OemReturnCode value.
        /// </summary>
        THREAD = 5,
        PRIVILEGE = 6,
        GET_FIRMWARE_TYPE = 7,
        NOT_UEFI = 8,
        NV_DATA_READ = 9,
        NV_DATA_WRITE = 10,
        V12N_READ = 11,
        V12N_WRITE = 12,
        UNSUPPORTED_OEM = 13,
    }
}
