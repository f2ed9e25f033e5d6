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

    if (pageFileUsageEntries.Count == pageFileSettingEntries.Count)
    {
      // Them being inequal means at least 1 page file is system managed and so setting is not listed.
      pageFileState.PageFiles.Add(
        Require.NotNull(pageFileUsageEntries)
        .Join(
          Require.NotNull(pageFileSettingEntries),
          pageFileUsage => pageFileUsage.Name.ToLower(),
          pageFileEntry => pageFileEntry.Name.ToLower(),
          (pageFileUsage, pageFileSetting) => new PageFile
          {
            Name = pageFileUsage.Name,
            IsSystemManaged = pageFileSetting.HasMaximumSizeMb && pageFileSetting.MaximumSizeMb == 0,
            MaximumSizeMb = pageFileSetting.MaximumSizeMb,
            UsageMb = pageFileUsage.CurrentUsageMb.GetValueOrDefault(),
            AllocatedMb = pageFileUsage.AllocatedBaseSizeMb.GetValueOrDefault()
          })
        .ToList());
    }
    else
    {
      pageFileState.PageFiles.Add(
        Require.NotNull(pageFileUsageEntries)
        .Select(pageFileUsage => new PageFile
        {
          Name = pageFileUsage.Name,
          IsSystemManaged = true,
          MaximumSizeMb = 0,
          UsageMb = pageFileUsage.CurrentUsageMb.GetValueOrDefault(),
          AllocatedMb = pageFileUsage.AllocatedBaseSizeMb.GetValueOrDefault()
        })
        .ToList());
    }

    pageFileState.IsAutomaticManagedPageFile =
      isAutomaticManagedPageFile ? isAutomaticManagedPageFile : pageFileState.PageFiles.Any(pageFile => pageFile.IsSystemManaged);

    return pageFileState;
  }
}
}
