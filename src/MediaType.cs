/*
 * Protobuf enum of disk media; Ssd is 1 and Hdd 2, the reverse of DiskMediaType.
 */
using Google.Protobuf.Reflection;

namespace Google.Draroro.HardwareInfo {
  // Storage media of a disk.
  public enum MediaType {
    [OriginalName("MEDIA_TYPE_UNKNOWN")] Unknown = 0,
    [OriginalName("MEDIA_TYPE_SSD")] Ssd = 1,
    [OriginalName("MEDIA_TYPE_HDD")] Hdd = 2,
    [OriginalName("MEDIA_TYPE_SCM")] Scm = 3,
  }
}
