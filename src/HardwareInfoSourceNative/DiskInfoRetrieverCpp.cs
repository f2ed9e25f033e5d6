/*
 * Reads disk descriptions from a native library and turns them into DiskEntry objects.
 * GetDiskEntries creates a native collection, reads its count, copies out each item, and destroys
 * the collection in a finally block, so the handle is released even when a step throws. Native
 * enums are converted to the shared MediaType and BusType by name through switch expressions. The
 * static constructor registers the native log callback before any of these native calls run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo.HardwareInfoSourceNative {
  public static class DiskInfoRetrieverCpp {
    /// <summary>
    /// Mirrors the native media values, which arrive through DiskInfo and are translated by the
    /// first ToDiskEntryEnum overload.
    /// </summary>
    public enum MediaType
    {
        Unknown = 0,
        Hdd = 1,
        Ssd = 2,
        Scm = 3,
    }

    /// <summary>
    /// Follows the native numbering, so after Scsi each entry counts up by one; Virtual and Max
    /// have no shared counterpart and convert to Unknown.
    /// </summary>
    public enum BusType
    {
        Unknown = 0,
        Scsi = 1,
        Atapi,
        Ata,
        Bus1394,
        Ssa,
        Fibre,
        Usb,
        Raid,
        IScsi,
        Sas,
        Sata,
        Sd,
        Mmc,
        Virtual,
        FileBackedVirtual,
        Spaces,
        Nvme,
        Max,
    }

    /// <summary>
    /// Filled by the native side field by field in declaration order, so order and types here must
    /// match the native struct; string fields are marshaled as ANSI char pointers.
    /// </summary>
    public struct DiskInfo {
      [MarshalAs(UnmanagedType.LPStr)]
      public string Name;
      public MediaType MediaType;
      public BusType BusType;
      public ulong SizeBytes;
      /// <summary>
      /// Holds one character per drive letter; for example "CE" becomes the list ["C", "E"] in
      /// GetDiskEntries.
      /// </summary>
      [MarshalAs(UnmanagedType.LPStr)]
      public string DriveLetters;
      [MarshalAs(UnmanagedType.LPStr)]
      public string DeviceId;
    }

    private const string DllFileName = "HardwareInfoSourceNative.dll";
    private static readonly Logger _log;

    /// <summary>
    /// Touching LoggerCpp here forces its static constructor, so native log output is routed into
    /// managed logging before the first disk call.
    /// </summary>
    static DiskInfoRetrieverCpp() {
      _log = Logger.ForEnclosingType();
      LoggerCpp.EnsureLogCallbackInitialized();
    }

    public static nint CreateDiskInfoCollection() {
      return NativeMethods.CreateDiskInfoCollection();
    }

    public static void DestroyDiskInfoCollection(nint collection) {
      NativeMethods.DestroyDiskInfoCollection(collection);
    }

    public static uint GetDiskInfoCollectionCount(nint collection) {
      return NativeMethods.GetDiskInfoCollectionCount(collection);
    }

    public static bool GetDiskInfoAtIndex(nint collection, uint index, out DiskInfo outDiskInfo) {
      return NativeMethods.GetDiskInfoAtIndex(collection, index, out outDiskInfo);
    }

    public static IReadOnlyCollection<DiskEntry> GetDiskEntries()
    {
      var collection = System.IntPtr.Zero;
      var result = new List<DiskEntry>();
      try
      {
        collection = CreateDiskInfoCollection();
        // A zero handle means the native side could not build the collection; throwing here still
        // runs the finally block, which skips destruction for a zero handle.
        if (collection == System.IntPtr.Zero)
        {
          throw new System.Exception("DiskInfoRetrieverCpp.CreateDiskInfoCollection() returned null");
        }

        uint diskCount = GetDiskInfoCollectionCount(collection);

        for (uint i = 0; i < diskCount; ++i)
        {
          DiskInfo diskInfo;
          // An entry that fails to read is logged and skipped, so the result may hold fewer items
          // than diskCount.
          if (!GetDiskInfoAtIndex(collection, i, out diskInfo))
          {
            _log.Warn($"DiskInfoRetrieverCpp.GetDiskInfoAtIndex({i}) failed.");
            continue;
          }

          // Null native strings become empty strings so callers never see null names, ids or drive
          // letters.
          result.Add(
            new DiskEntry
            {
              Name = diskInfo.Name ?? "",
              Media = ToDiskEntryEnum(diskInfo.MediaType),
              Bus = ToDiskEntryEnum(diskInfo.BusType),
              DiskSizeBytes = diskInfo.SizeBytes,
              DriveLetters = (diskInfo.DriveLetters ?? "").ToCharArray().Select(s => s.ToString()).ToList(),
              DeviceId = diskInfo.DeviceId ?? "",
            }
          );
        }
      }
      finally
      {
        if (collection != System.IntPtr.Zero)
        {
          DestroyDiskInfoCollection(collection);
        }
      }
      return result;
    }

    /// <summary>
    /// Convert enum
    /// </summary>
    private static Google.Draroro.HardwareInfo.MediaType ToDiskEntryEnum(MediaType value)
    {
      return value switch
      {
        MediaType.Unknown => Google.Draroro.HardwareInfo.MediaType.Unknown,
        MediaType.Hdd => Google.Draroro.HardwareInfo.MediaType.Hdd,
        MediaType.Ssd => Google.Draroro.HardwareInfo.MediaType.Ssd,
        MediaType.Scm => Google.Draroro.HardwareInfo.MediaType.Scm,
        _ => Google.Draroro.HardwareInfo.MediaType.Unknown,
      };
    }

    /// <summary>
    /// Convert enum
    /// </summary>
    private static Google.Draroro.HardwareInfo.BusType ToDiskEntryEnum(BusType value)
    {
      // Values are matched by name; Virtual and Max fall to the default arm and become Unknown, as
      // does any unexpected number from native code.
      return value switch
      {
        BusType.Unknown => Google.Draroro.HardwareInfo.BusType.Unknown,
        BusType.Scsi => Google.Draroro.HardwareInfo.BusType.Scsi,
        BusType.Atapi => Google.Draroro.HardwareInfo.BusType.Atapi,
        BusType.Ata => Google.Draroro.HardwareInfo.BusType.Ata,
        BusType.Bus1394 => Google.Draroro.HardwareInfo.BusType.Type1394,
        BusType.Ssa => Google.Draroro.HardwareInfo.BusType.Ssa,
        BusType.Fibre => Google.Draroro.HardwareInfo.BusType.FibreChannel,
        BusType.Usb => Google.Draroro.HardwareInfo.BusType.Usb,
        BusType.Raid => Google.Draroro.HardwareInfo.BusType.Raid,
        BusType.IScsi => Google.Draroro.HardwareInfo.BusType.Iscsi, // Capital S changes formatting with proto code
        BusType.Sas => Google.Draroro.HardwareInfo.BusType.Sas,
        BusType.Sata => Google.Draroro.HardwareInfo.BusType.Sata,
        BusType.Sd => Google.Draroro.HardwareInfo.BusType.Sd,
        BusType.Mmc => Google.Draroro.HardwareInfo.BusType.Mmc,
        BusType.FileBackedVirtual => Google.Draroro.HardwareInfo.BusType.FileBackedVirtual,
        BusType.Spaces => Google.Draroro.HardwareInfo.BusType.StorageSpaces,
        BusType.Nvme => Google.Draroro.HardwareInfo.BusType.Nvme,
        _ => Google.Draroro.HardwareInfo.BusType.Unknown,
      };
    }

    /// <summary>
    /// Entry points use the cdecl convention and share the library named by DllFileName, which is
    /// loaded on the first call.
    /// </summary>
    private static class NativeMethods {
      [DllImport(DllFileName, EntryPoint = "CreateDiskInfoCollection", CallingConvention = CallingConvention.Cdecl)]
      public static extern nint CreateDiskInfoCollection();

      [DllImport(DllFileName, EntryPoint = "DestroyDiskInfoCollection", CallingConvention = CallingConvention.Cdecl)]
      public static extern void DestroyDiskInfoCollection(nint collection);

      [DllImport(DllFileName, EntryPoint = "GetDiskInfoCollectionCount", CallingConvention = CallingConvention.Cdecl)]
      public static extern uint GetDiskInfoCollectionCount(nint collection);

      [DllImport(DllFileName, EntryPoint = "GetDiskInfoAtIndex", CallingConvention = CallingConvention.Cdecl)]
      public static extern bool GetDiskInfoAtIndex(nint collection, uint index, out DiskInfo outDiskInfo);
    }
  }
}
