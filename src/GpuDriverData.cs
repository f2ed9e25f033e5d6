namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// The driver of one adapter, as tracked by the GPU driver observer.
    /// </summary>
    public class GpuDriverData
    {
        public uint VendorId { get; set; }

        public uint DeviceId { get; set; }

        public string DriverVersion { get; set; } = "";

        public bool IsAmdPreRdna { get; set; }

        public string CabFilePath { get; set; } = "";
    }

    /// <summary>
    /// Versions of running software known to conflict; a version is set only when it was found.
    /// </summary>
    public class IncompatibleSoftware
    {
        public string? AvastVersion { get; set; }

        public string? AvgVersion { get; set; }
    }
}
