/*
 * Merges page file usage entries with page file setting entries into one PageFileState and decides
 * whether paging is automatically managed.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Draroro.Utils;

namespace Google.Draroro.HardwareInfo
{
    internal static class PageFileStateUtil
    {
        public static PageFileState CreatePageFileState(
            IList<PageFileUsageEntry> pageFileUsageEntries,
            IList<PageFileSettingEntry> pageFileSettingEntries,
            bool isAutomaticManagedPageFile)
        {
            var pageFileState = new PageFileState();
            // Settings are paired with usage only when both lists have the same length. The join
            // ignores case through ToLowerInvariant, so C:\pagefile.sys pairs with c:\PAGEFILE.SYS, and a
            // usage entry with no setting of the same name is dropped. A setting counts as system
            // managed when it has a maximum size and that size is 0.
            if (pageFileUsageEntries.Count == pageFileSettingEntries.Count)
            {
                pageFileState.PageFiles.AddRange(Require.NotNull(pageFileUsageEntries).Join(
                                                          Require.NotNull(pageFileSettingEntries),
                                                          pageFileUsage => pageFileUsage.Name.ToLowerInvariant(),
                                                          pageFileEntry => pageFileEntry.Name.ToLowerInvariant(),
                                                          (pageFileUsage, pageFileSetting) => new PageFile
                                                          {
                                                              Name = pageFileUsage.Name,
                                                              IsSystemManaged = pageFileSetting.HasMaximumSizeMb
                                                                                && pageFileSetting.MaximumSizeMb == 0,
                                                              MaximumSizeMb = pageFileSetting.MaximumSizeMb ?? 0,
                                                              UsageMb = pageFileUsage.CurrentUsageMb ?? default,
                                                              AllocatedMb = pageFileUsage.AllocatedBaseSizeMb ?? default
                                                          }).ToList()
                );
            }
            else
            {
                // When the counts differ, the settings are ignored and every usage entry is
                // treated as system managed with no maximum. Example: two usage entries and one
                // setting give two PageFiles, both system managed.
                pageFileState.PageFiles.AddRange(Require.NotNull(pageFileUsageEntries).Select(pageFileUsage => new PageFile
                {
                    Name = pageFileUsage.Name,
                    IsSystemManaged = true,
                    MaximumSizeMb = 0,
                    UsageMb = pageFileUsage.CurrentUsageMb ?? 0,
                    AllocatedMb = pageFileUsage.AllocatedBaseSizeMb ?? 0
                }).ToList()
                );
            }

            // A true flag from the caller wins; otherwise one system-managed page file is enough.
            pageFileState.IsAutomaticManagedPageFile = isAutomaticManagedPageFile || pageFileState.PageFiles
                .Any(pageFile => pageFile.IsSystemManaged);

            return pageFileState;
        }
    }
}
