/*
 * Immutable description of one DXGI adapter as returned by the hardware compatibility library,
 * where Name, Vendor and DriverVersion read "(Unknown)" instead of null, whether they are left
 * unset or initialized with null.
 */
namespace Google.Draroro.HardwareInfo
{
    public record DxgiAdapterInfo()
    {
        private const string UnknownDefault = "(Unknown)";

        /// <summary>
        /// The field initializers supply the default when no init accessor runs; the init accessors
        /// map an explicit null to the same text.
        /// </summary>
        private readonly string _driverVersion = UnknownDefault;
        private readonly string _name = UnknownDefault;
        private readonly string _vendor = UnknownDefault;

        public string Name
        {
            get => _name;
            init => _name = value ?? UnknownDefault;
        }

        /// <summary>
        /// The provider uses this to drop duplicate adapters, and flip-model queries take it to
        /// identify an adapter.
        /// </summary>
        public long Luid { get; init; }

        public uint VendorId { get; init; }

        public uint DeviceId { get; init; }

        public string Vendor
        {
            get => _vendor;
            init => _vendor = value ?? UnknownDefault;
        }

        public uint SubSysId { get; init; }

        public uint Revision { get; init; }

        public ulong DedicatedVideoMemory { get; init; }

        public ulong DedicatedSystemMemory { get; init; }

        public bool Uma { get; init; }

        public bool Software { get; init; }

        public string DriverVersion
        {
            get => _driverVersion;
            init => _driverVersion = value ?? UnknownDefault;
        }

        public ulong OutputCount { get; init; }
    }
}
