/*
 * Holds disk enums as reported in metrics. DiskMediaType numbers Hdd 1 and Ssd 2, the reverse of
 * MediaType, so converting between them by casting the number swaps the two; map them by name.
 */
namespace Google.Play.Games.Metrics
{
    /// <summary>Disk media as reported in metrics.</summary>
    public enum DiskMediaType
    {
        Ummtunknown = 0,
        Hdd = 1,
        Ssd = 2,
        Scm = 3,
    }

    /// <summary>Disk interface as reported in metrics.</summary>
    public enum DiskInterfaceType
    {
        UmmtusbrqpuiUnknown = 0,
        Scsi = 1,
        Atapi = 2,
        Ata = 3,
        Type1394 = 4,
        Ssa = 5,
        FibreChannel = 6,
        Usb = 7,
        Raid = 8,
        Iscsi = 9,
        Sas = 10,
        Sata = 11,
        Sd = 12,
        Mmc = 13,
        FileBackedVirtual = 14,
        StorageSpaces = 15,
        Nvme = 16,
    }
}
