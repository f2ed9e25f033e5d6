/*
 * Holds an immutable snapshot of one physical Vulkan device. Its identity (LUID, device and driver
 * UUIDs, driver info text) sits in the nested identifier record, beside vendor and device IDs,
 * name, driver version and capability flags. Values come through init-only properties in an object
 * initializer, which runs after the parameterless constructor, so anything left unset keeps that
 * constructor's placeholders or the type's defaults. UUID bytes are wrapped so that the generated
 * record equality of the identifier compares them by content rather than by array reference.
 */
namespace Google.Draroro.HardwareInfo;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Google.Draroro.Utils;

/// <summary>
/// Represents immutable properties of a vulkan device (physical).
/// </summary>
public sealed partial record VulkanDeviceProperties
{
    /* Info to IGraphicsDriverCurrentnessStrategy */
    public record VulkanUniqueIdentifier
    {
        private readonly long _luid;
        private readonly UuidWrapper _deviceUuid;
        private readonly UuidWrapper _driverUuid;
        private readonly string _driverInfo;

        /// <summary>
        /// Copies both UUID spans into arrays owned by UuidWrapper, so callers may pass stack or
        /// reused buffers that change afterwards without affecting this identifier.
        /// </summary>
        public VulkanUniqueIdentifier(
                long luid,
                ReadOnlySpan<byte> deviceUuid = default,
                ReadOnlySpan<byte> driverUuid = default,
                string driverInfo = "")
        {
            _luid = luid;
            _deviceUuid = new UuidWrapper(deviceUuid);    // use an empty span: no GPU, use CPU renderer.
            _driverUuid = new UuidWrapper(driverUuid);    // use an empty span: no Vulkan driver installed
            _driverInfo = driverInfo.NotNull();
        }

        public long Luid => _luid;

        public UuidWrapper DeviceUuid => _deviceUuid;

        public UuidWrapper DriverUuid => _driverUuid;

        public string DriverInfo => _driverInfo;

        /// <summary>
        /// The identifier record's generated equality compares fields with
        /// EqualityComparer&lt;UuidWrapper&gt;.Default, which reaches the Equals override below, so
        /// two identifiers built from equal bytes compare equal and hash alike.
        /// </summary>
        public class UuidWrapper : IEquatable<UuidWrapper>
        {
            internal UuidWrapper(ReadOnlySpan<byte> uuid)
            {
                // ToArray allocates a new array, and a default span yields an empty array rather
                // than null, so SequenceEqual and the structural hash below always have an array
                // to work on.
                Uuid = uuid.ToArray();
            }

            public byte[] Uuid { get; }

            public bool Equals(UuidWrapper? p)
            {
                if (p == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, p))
                {
                    return true;
                }

                // Requires identical runtime types, so an instance of a derived class never equals
                // a plain UuidWrapper, even with the same bytes.
                if (GetType() != p.GetType())
                {
                    return false;
                }

                // Compares element by element, so two empty arrays (no GPU or no driver) are
                // equal.
                return Uuid.SequenceEqual(p.Uuid);
            }

            /// <summary>
            /// Writes the bytes as decimal numbers, for example {1, 2, 255} becomes "[1,2,255]" and
            /// an empty UUID becomes "[]".
            /// </summary>
            public string ToJson() => $"[{string.Join(",", Uuid)}]";

            public override bool Equals(object? obj) => Equals(obj as UuidWrapper);

            public override int GetHashCode()
            {
                // Hashes the array contents rather than its reference, keeping the hash consistent
                // with the content-based Equals above.
                return ((IStructuralEquatable)Uuid).GetHashCode(EqualityComparer<byte>.Default);
            }

            public static bool operator ==(UuidWrapper? lhs, UuidWrapper? rhs)
            {
                // Two null operands are equal, and a null left side never equals a non-null right
                // side.
                if (lhs is null)
                {
                    return rhs is null;
                }

                // Equals handles the case of null on right side.
                return lhs.Equals(rhs);
            }

            public static bool operator !=(UuidWrapper? lhs, UuidWrapper? rhs) => !(lhs == rhs);
        }
    }

    public VulkanDeviceProperties()
    {
        // Placeholders for a device with nothing known: LUID 0, empty UUIDs and empty driver info;
        // all other fields stay false or 0 unless an initializer sets them.
        _uniqueIdentifier = new VulkanUniqueIdentifier(0, default, default, "");
        _deviceName = "(Unknown)";
    }

    /// <summary>
    /// All these fields take part in the record's generated equality and hash code, including the
    /// identifier with its content-compared UUIDs.
    /// </summary>
    private readonly VulkanUniqueIdentifier _uniqueIdentifier;
    private readonly UInt32 _vendorId;
    private readonly UInt32 _deviceId;
    private readonly Boolean _discrete;
    private readonly Boolean _preferred;
    private readonly Boolean _guestAngleSupported;
    private readonly Boolean _vkExtShaderAtomicFloat2Supported;
    private readonly Boolean _guestCompressionSupportedForNexus;
    private readonly Boolean _timelineSemaphoreSupported;
    private readonly String _deviceName;
    private readonly UInt32 _driverVersion;

    /* Info to IGraphicsDriverCurrentnessStrategy */
    public VulkanUniqueIdentifier UniqueIdentifier
    {
        get => _uniqueIdentifier;
        init => _uniqueIdentifier = value;
    }

    public UInt32 VendorId
    {
        get => _vendorId;
        init => _vendorId = value;
    }

    public UInt32 DeviceId
    {
        get => _deviceId;
        init => _deviceId = value;
    }

    /// <summary>
    /// Whether this device is physical or virtual
    /// </summary>
    public Boolean Discrete
    {
        get => _discrete;
        init => _discrete = value;
    }

    /// <summary>
    /// Device preference level as determined by the driver
    /// </summary>
    public Boolean Preferred
    {
        get => _preferred;
        init => _preferred = value;
    }

    /// <summary>
    /// Whether this device should be allowed to use guest ANGLE
    /// </summary>
    public Boolean GuestAngleSupported
    {
        get => _guestAngleSupported;
        init => _guestAngleSupported = value;
    }

    /// <summary>
    /// Whether this device supports VK_EXT_shader_atomic_float2 extension (required by guest ANGLE)
    /// </summary>
    public Boolean VkExtShaderAtomicFloat2Supported
    {
        get => _vkExtShaderAtomicFloat2Supported;
        init => _vkExtShaderAtomicFloat2Supported = value;
    }

    /// <summary>
    /// Whether this device should be allowed to use Nexus compression
    /// </summary>
    public Boolean GuestCompressionSupportedForNexus
    {
        get => _guestCompressionSupportedForNexus;
        init => _guestCompressionSupportedForNexus = value;
    }

    public Boolean TimelineSemaphoreSupported
    {
        get => _timelineSemaphoreSupported;
        init => _timelineSemaphoreSupported = value;
    }

    // The name of the device.
    public String DeviceName
    {
        get => _deviceName;
        init => _deviceName = value;
    }

    // The driver version of the device.
    public UInt32 DriverVersion
    {
        get => _driverVersion;
        init => _driverVersion = value;
    }
};
