/*
 * Merges per-page-file usage data with the configured page-file settings into one list of PageFile
 * records. When both input lists have the same length, the two are matched by case-insensitive
 * name. Otherwise only the usage data is used and every page file is treated as system-managed.
 * Either way, the overall automatic-management flag is derived last from the given flag and the
 * merged list.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Draroro.Utils;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// A flat record of one page file; missing sizes from the inputs are stored as 0 rather than
    /// null.
    /// </summary>
    public class PageFile
    {
        public PageFile()
        {
        }

        public PageFile(string name, bool isSystemManaged, uint maximumSizeMb, uint usageMb, uint allocatedMb)
        {
            Name = name;
            IsSystemManaged = isSystemManaged;
            MaximumSizeMb = maximumSizeMb;
            UsageMb = usageMb;
            AllocatedMb = allocatedMb;
        }

        public string Name { get; set; }
        public bool IsSystemManaged { get; set; }
        public uint MaximumSizeMb { get; set; }
        public uint UsageMb { get; set; }
        public uint AllocatedMb { get; set; }
    }


    public class PageFileState
    {
        public PageFileState()
        {
        }

        public PageFileState(
            IList<PageFileUsageEntry> pageFileUsageEntries,
            IList<PageFileSettingEntry> pageFileSettingEntries,
            bool isAutomaticManagedPageFile
        )
        {
            // The settings are only trusted when there is one per usage entry; with any count
            // mismatch they are ignored entirely.
            if (pageFileUsageEntries.Count == pageFileSettingEntries.Count)
            {
                var usages = Require.NotNull(pageFileUsageEntries);
                var settings = Require.NotNull(pageFileSettingEntries);
                // This is an inner join on lowercased names, so a usage entry without a matching
                // setting is dropped, and duplicate names produce one PageFile per matching pair.
                // A null maximum becomes 0 but is not counted as system-managed.
                var pageFiles = usages
                    .Join(settings,
                        pageFileUsage => pageFileUsage.Name.ToLowerInvariant(),
                        pageFileEntry => pageFileEntry.Name.ToLowerInvariant(),
                        (pageFileUsage, pageFileSetting)
                            => new PageFile(
                                name: pageFileUsage.Name,
                                isSystemManaged: pageFileSetting.MaximumSizeMb == 0,
                                maximumSizeMb: pageFileSetting.MaximumSizeMb ?? 0,
                                usageMb: pageFileUsage.CurrentUsageMb ?? 0,
                                allocatedMb: pageFileUsage.AllocatedBaseSizeMb ?? 0));

                PageFiles = pageFiles.ToList();
            }
            else
            {
                var usages = Require.NotNull(pageFileUsageEntries);
                // Without usable settings, each usage entry becomes a system-managed page file
                // with a maximum of 0.
                var pageFiles = usages
                    .Select(pageFileUsage
                        => new PageFile(
                            name: pageFileUsage.Name,
                            isSystemManaged: true,
                            maximumSizeMb: 0,
                            usageMb: pageFileUsage.CurrentUsageMb ?? 0,
                            allocatedMb: pageFileUsage.AllocatedBaseSizeMb ?? 0));
                PageFiles = pageFiles.ToList();
            }

            // A true argument wins outright; otherwise the flag is true if any merged page file is
            // system-managed, so an empty list gives false.
            IsAutomaticManagedPageFile = isAutomaticManagedPageFile
                ? isAutomaticManagedPageFile
                : PageFiles.Any(pageFile => pageFile.IsSystemManaged);
        }

        public bool IsAutomaticManagedPageFile { get; set; }
        public List<PageFile> PageFiles { get; set; } = new List<PageFile>();

    }
}
