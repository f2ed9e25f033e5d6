using System;

namespace Google.Draroro.HardwareInfo
{
    public sealed class VulkanDeviceProperties
    {
        public class VulkanUniqueIdentifier
        {
            public long Luid { get; }
            public UuidWrapper DeviceUuid { get; }
            public UuidWrapper DriverUuid { get; }

            public VulkanUniqueIdentifier(long luid, ReadOnlySpan<byte> deviceUuid, ReadOnlySpan<byte> driverUuid)
            {
                Luid = luid;
                DeviceUuid = new UuidWrapper(deviceUuid);
                DriverUuid = new UuidWrapper(driverUuid);
            }

            public class UuidWrapper
            {
                internal UuidWrapper(ReadOnlySpan<byte> uuid)
                {
                    Uuid = uuid.ToArray();
                }

                public byte[] Uuid { get; }

                public string ToJson() => "[" + string.Join(",", Uuid) + "]";
            }
        }

        public VulkanUniqueIdentifier UniqueIdentifier { get; }

        public bool Discrete { get; }
        public bool Preferred { get; }
        public bool GuestAngleSupported { get; }
        public bool Blocklisted { get; }
        public string DeviceName { get; }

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
