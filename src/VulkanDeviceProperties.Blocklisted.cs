/*
 * Adds the blocklist flag to the device-properties record, plus the constructor that
 * BuildDeviceProps uses to set every property at once.
 */
using System;

namespace Google.Draroro.HardwareInfo
{
    public sealed partial record VulkanDeviceProperties
    {
        public bool Blocklisted { get; }

        public VulkanDeviceProperties(VulkanUniqueIdentifier uniqueIdentifier, bool discrete, bool preferred, bool guestAngleSupported, bool blocklisted, string deviceName)
        {
            UniqueIdentifier = uniqueIdentifier;
            Discrete = discrete;
            Preferred = preferred;
            GuestAngleSupported = guestAngleSupported;
            Blocklisted = blocklisted;
            DeviceName = deviceName;
        }
    }
}
