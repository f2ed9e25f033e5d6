using Google.Play.Games.Metrics;

namespace Google.Draroro.HardwareInfo
{
public class MetricsUtils
{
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
        return DiskMediaType.Unspecified;
    }
  }

  // Converts Disk.java BusType to Metrics.Protos DiskInterfaceType.
  // DirectStorage does not use certain raw enum values newer or older than the
  // most recent Windows update, whereas Metrics offers a broader proto range.
  // This translation then allows us to avoid re-compiling for new enums and
  // to always use the Metrics enum. However, given that not all are enumerated,
  // the Metrics proto does not match current documentation. For reference, see:
  // - DirectStorage: https://learn.microsoft.com/en-us/windows/win32/api/dstorage/ne-dstorage-dstorage_bus_type
  public static DiskInterfaceType ConvertToDiskInterfaceType(BusType busType)
  {
    switch (busType)
    {
      case BusType.Scsi:
        return DiskInterfaceType.Scsi;
      case BusType.Atapi:
        return DiskInterfaceType.Ide0;
      case BusType.Ata:
        return DiskInterfaceType.Ata;
      case BusType.Type1394:
        return DiskInterfaceType.Ieee1394;
      case BusType.Ssa:
        return DiskInterfaceType.Ssa;
      case BusType.FibreChannel:
        return DiskInterfaceType.Fibre;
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
      default:
        return DiskInterfaceType.Unspecified;
    }
  }
}
}
