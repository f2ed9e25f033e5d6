using System.Collections.Generic;
using Google.Draroro.Utils;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/windows/desktop/CIMWin32Prov/pagefilesetting
    /// These are suggested page file settings set in our system.
    /// If and only if the user manually allocated a specific size to be used by page file,
    /// non-zero values are being reported, otherwise the system is responsible for figuring out
    /// the adequate page file size depending on the system needs.
    /// </summary>
    /// <see cref="PageFileUsageEntry"/>
    public class PageFileSettingEntry
    {
        public PageFileSettingEntry()
        {
        }

        public PageFileSettingEntry(IReadOnlyDictionary<string, object> pageFileSetting)
        {
            Name = (string)(pageFileSetting != null ? Retriever.GetOrNull(pageFileSetting, "Name") : null);
            InitialSizeMb = (uint?)(pageFileSetting != null ? Retriever.GetOrNull(pageFileSetting, "InitialSize") : null);
            MaximumSizeMb = (uint?)(pageFileSetting != null ? Retriever.GetOrNull(pageFileSetting, "MaximumSize") : null);
        }

        public string Name { get; set; }
        // The starting size of the paging file in MB
        public uint? InitialSizeMb { get; set; }
        // The maximum size of the paging file in MB. If this value is 0, the system pages as efficiently as possible but might run out of memory.
        public uint? MaximumSizeMb { get; set; }

        public bool HasMaximumSizeMb => MaximumSizeMb.HasValue;

        /// <summary>
        /// True when the maximum size is reported as 0, i.e. the system handles the page file size
        /// </summary>
        public bool IsSystemManaged => MaximumSizeMb == 0;
    }
}
