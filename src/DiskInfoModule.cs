/*
 * Converts numeric disk media and bus codes to enums and builds a snapshot of fixed local volumes
 * for later lookup. GetFixedVolumeInfo asks the drive provider for drives and keeps ready fixed
 * drives on ATA, RAID, SATA or NVMe buses. It gives each one a serial-based id and stores them in
 * a dictionary that GetVolumeForSerial then reads. Call GetFixedVolumeInfo first; until then
 * lookups find nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace Google.Draroro.HardwareInfo
{
    internal static class DiskEntryUtil
    {
        /// <summary>
        /// Any code other than 3, 4 or 5 yields MediaType.Unknown, so unmapped codes never throw.
        /// </summary>
        public static MediaType ConvertToMediaType(ushort mediaType)
        {
            return mediaType switch
            {
                3 => MediaType.Hdd,
                4 => MediaType.Ssd,
                5 => MediaType.Scm,
                _ => MediaType.Unknown,
            };
        }

        /// <summary>
        /// Code 14 and any code above 17 have no case and fall to BusType.Unknown.
        /// </summary>
        public static BusType ConvertToBusType(ushort busType)
        {
            return busType switch
            {
                1 => BusType.Scsi,
                2 => BusType.Atapi,
                3 => BusType.Ata,
                4 => BusType.Type1394,
                5 => BusType.Ssa,
                6 => BusType.FibreChannel,
                7 => BusType.Usb,
                8 => BusType.Raid,
                9 => BusType.Iscsi,
                10 => BusType.Sas,
                11 => BusType.Sata,
                12 => BusType.Sd,
                13 => BusType.Mmc,
                15 => BusType.FileBackedVirtual,
                16 => BusType.StorageSpaces,
                17 => BusType.Nvme,
                _ => BusType.Unknown,
            };
        }
    }

    public sealed class DriveInfoModule : IDriveInfoModule
    {
        private readonly IDriveInfoProvider _driveInfoProvider;
        /// <summary>
        /// Each GetFixedVolumeInfo call replaces this dictionary wholesale, so lookups only see
        /// volumes from the latest scan.
        /// </summary>
        private Dictionary<string, VolumeInfo> _serialToVolumeInfo = new Dictionary<string, VolumeInfo>();

        public DriveInfoModule(IDriveInfoProvider driveInfoProvider)
        {
            _driveInfoProvider = driveInfoProvider;
        }

        public IEnumerable<VolumeInfo> GetFixedVolumeInfo()
        {
            _serialToVolumeInfo = _driveInfoProvider.GetDrives()
                .Where(d => d.DriveType == System.IO.DriveType.Fixed && d.IsReady)
                .Where(d => _driveInfoProvider.GetVolumeBusType(d) switch
                {
                    BusType.Ata or
                    BusType.Raid or
                    BusType.Sata or
                    BusType.Nvme => true,
                    _ => false,
                })
                .Select(d =>
                {
                    var serial = _driveInfoProvider.GetVolumeSerial(d);
                    // A volume whose serial cannot be read yields null and is filtered out before
                    // the dictionary is built.
                    if (serial == null)
                    {
                        return null;
                    }

                    // The drive letter is appended so the id is distinct per letter; for serial
                    // "00001A2B" and name "C:\" the id becomes "00001A2B_DRIVE_LETTER_C".
                    serial = serial + "_DRIVE_LETTER_" + d.Name.Replace("\\", string.Empty).Replace(":", string.Empty);

                    return new VolumeInfo(serial, d.TotalSize,
                        d.AvailableFreeSpace, d.Name, d.VolumeLabel);
                })
                .Where(v => v != null)
                .ToDictionary(v => v.VolumeId, v => v);

            return _serialToVolumeInfo.Values;
        }

        public VolumeInfo GetVolumeForSerial(string serial)
        {
            // Returns null for an id not in the latest scan, or before any scan has run.
            return
                _serialToVolumeInfo.TryGetValue(serial, out var volume) ?
                volume :
                null;
        }
    }
}
