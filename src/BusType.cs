/*
 * Lists storage bus kinds, each tagged with its protobuf enum name through OriginalName, as the
 * shared form that native disk data is converted into.
 */
using Google.Protobuf.Reflection;

namespace Google.Draroro.HardwareInfo {
  public enum BusType {
    [OriginalName("BUS_TYPE_UNKNOWN")] Unknown = 0,
    [OriginalName("BUS_TYPE_SCSI")] Scsi = 1,
    [OriginalName("BUS_TYPE_ATAPI")] Atapi = 2,
    [OriginalName("BUS_TYPE_ATA")] Ata = 3,
    [OriginalName("BUS_TYPE_TYPE1394")] Type1394 = 4,
    [OriginalName("BUS_TYPE_SSA")] Ssa = 5,
    [OriginalName("BUS_TYPE_FIBRE_CHANNEL")] FibreChannel = 6,
    [OriginalName("BUS_TYPE_USB")] Usb = 7,
    [OriginalName("BUS_TYPE_RAID")] Raid = 8,
    [OriginalName("BUS_TYPE_ISCSI")] Iscsi = 9,
    [OriginalName("BUS_TYPE_SAS")] Sas = 10,
    [OriginalName("BUS_TYPE_SATA")] Sata = 11,
    [OriginalName("BUS_TYPE_SD")] Sd = 12,
    [OriginalName("BUS_TYPE_MMC")] Mmc = 13,
    /// <summary>
    /// Numbering differs from the native bus enum, which has an extra Virtual entry, so mapping
    /// must match by name, never by casting.
    /// </summary>
    [OriginalName("BUS_TYPE_FILE_BACKED_VIRTUAL")] FileBackedVirtual = 14,
    [OriginalName("BUS_TYPE_STORAGE_SPACES")] StorageSpaces = 15,
    [OriginalName("BUS_TYPE_NVME")] Nvme = 16,
  }
}
