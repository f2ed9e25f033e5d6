/*
 * Maps the storage enums MediaType and BusType onto the metrics enums DiskMediaType and
 * DiskInterfaceType for reporting. Each known value goes to the member of the same name, and
 * anything not listed falls to the metrics enum's unknown value.
 */
using Google.Play.Games.Metrics;
using System.Diagnostics.CodeAnalysis;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// Only static methods, so no instance state is involved.
    /// </summary>
    public class MetricsUtils
    {
        /// <summary>
        /// Only Hdd, Ssd and Scm have cases; any other value, including one added to MediaType
        /// later, is reported as Ummtunknown.
        /// </summary>
        public static DiskMediaType ConvertToMediaType(MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.Hdd:
                    return DiskMediaType.Hdd;
                case MediaType.Ssd:
                    return DiskMediaType.Ssd;
                case MediaType.Scm:
                    return DiskMediaType.Scm;
                default:
                    return DiskMediaType.Ummtunknown;
            }
        }

        /// <summary>
        /// Sixteen bus types are matched one to one by name; a value not named here, such as an
        /// unspecified or newly added bus, goes to the default.
        /// </summary>
        public static DiskInterfaceType ConvertToDiskInterfaceType(BusType busType)
        {
            switch (busType)
            {
                case BusType.Scsi:
                    return DiskInterfaceType.Scsi;
                case BusType.Atapi:
                    return DiskInterfaceType.Atapi;
                case BusType.Ata:
                    return DiskInterfaceType.Ata;
                case BusType.Type1394:
                    return DiskInterfaceType.Type1394;
                case BusType.Ssa:
                    return DiskInterfaceType.Ssa;
                case BusType.FibreChannel:
                    return DiskInterfaceType.FibreChannel;
                case BusType.Usb:
                    return DiskInterfaceType.Usb;
                case BusType.Raid:
                    return DiskInterfaceType.Raid;
                case BusType.Iscsi:
                    return DiskInterfaceType.Iscsi;
                case BusType.Sas:
                    return DiskInterfaceType.Sas;
                case BusType.Sata:
                    return DiskInterfaceType.Sata;
                case BusType.Sd:
                    return DiskInterfaceType.Sd;
                case BusType.Mmc:
                    return DiskInterfaceType.Mmc;
                case BusType.FileBackedVirtual:
                    return DiskInterfaceType.FileBackedVirtual;
                case BusType.StorageSpaces:
                    return DiskInterfaceType.StorageSpaces;
                case BusType.Nvme:
                    return DiskInterfaceType.Nvme;
                // A new BusType member needs its own case above, or it is silently reported as
                // UmmtusbrqpuiUnknown.
                default:
                    return DiskInterfaceType.UmmtusbrqpuiUnknown;
            }
        }
    }
}
