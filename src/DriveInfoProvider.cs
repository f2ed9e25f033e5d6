/*
 * Supplies drive listings, volume serials and bus types to the drive module, backed by the
 * file-system abstraction, Win32 volume calls and a native disk enumerator. GetDrives first
 * rebuilds a drive-letter-to-bus map from the native disk entries and then lists drives.
 * GetVolumeBusType reads that map, so GetDrives has to be called before any bus lookup. Serials
 * come from GetVolumeInformation and are null when that call fails.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Google.Draroro.Utils;
using Google.Draroro.Utils.SystemNative;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public sealed class DriveInfoProvider : IDriveInfoProvider
    {
        private readonly IFileSystem _fileSystem;
        private readonly IKernel32NativeMethods _kernel32NativeMethods;

        /// <summary>
        /// Letter-keyed bus map, null until the first GetDrives call and rebuilt on each one.
        /// </summary>
        private IDictionary<string, BusType> _volumeBusLookup;

        public DriveInfoProvider(IFileSystem fileSystem, IKernel32NativeMethods kernel32NativeMethods)
        {
            _fileSystem = Require.NotNull(fileSystem);
            _kernel32NativeMethods = Require.NotNull(kernel32NativeMethods);
        }

        IEnumerable<IDriveInfo> IDriveInfoProvider.GetDrives()
        {
            // Refreshed here so the bus types match the drive list returned by this same call.
            _volumeBusLookup = GetDriveBusDict();

            return DriveInfo.GetDrives()
                .Select(d => new DriveInfoWrapper(_fileSystem, d));
        }

        string IDriveInfoProvider.GetVolumeSerial(IDriveInfo driveInfo)
        {
            // Only the serial number output is requested; the name and file-system buffers are
            // passed empty.
            bool success = _kernel32NativeMethods.GetVolumeInformation(
                lpRootPathName: driveInfo.Name,
                lpVolumeNameBuffer: default,
                nVolumeNameSize: default,
                out uint serialNum,
                lpMaximumComponentLength: out _,
                out _,
                lpFileSystemNameBuffer: null,
                nFileSystemNameSize: default);

            if (!success)
            {
                _log.Warn($"GetVolumeSerial failed: {_kernel32NativeMethods.GetLastError()}");
                return null;
            }

            // Formatted as eight upper-case hex digits with zero padding, so 0x1A2B becomes
            // "00001A2B".
            return serialNum.ToString("X8");
        }

        /// <summary>
        /// Keys are the first character of the drive name, so a drive named "C:\" looks up "C".
        /// </summary>
        BusType IDriveInfoProvider.GetVolumeBusType(IDriveInfo driveInfo)
        {
            // For unsupported Win versions, IOCTL calls may fail, and hence
            // driveToBusType lookup would fail for drives as key.
            // hence returning unknown busType for failed volumes.
            return _volumeBusLookup.TryGetValue(driveInfo.Name.Substring(0, 1), value: out var busType) ?
                busType :
                BusType.Unknown;
        }

        private static IDictionary<string, BusType> GetDriveBusDict()
        {
            var driveMetaData = new Dictionary<string, BusType>();

            foreach (var diskEntry in HardwareInfoSourceNative.DiskInfoRetrieverCpp.GetDiskEntries())
            {
                foreach (var letter in diskEntry.DriveLetters)
                {
                    // When two disks report the same letter, the first disk's bus is kept and
                    // later ones only log a warning.
                    if (!driveMetaData.TryGetValue(letter, out var bus))
                    {
                        driveMetaData[letter] = diskEntry.Bus;
                    }
                    else
                    {
                        _log.Warn(
                            $"Duplicate drive letter '{letter}' found for multiple disks.",
                            $"Using bus type ({bus}) from first disk.");
                    }
                }
            }

            return driveMetaData;
        }

        private static readonly Logger _log = Logger.ForEnclosingType();
    }
}
