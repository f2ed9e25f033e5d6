using System.Collections.Generic;
using Google.Draroro.Utils;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/windows/desktop/CIMWin32Prov/pagefileusage
    /// These are current state of page file usage in our system.
    /// </summary>
    /// <see cref="PageFileSettingEntry"/>
    public readonly struct PageFileUsageEntry
    {
        public PageFileUsageEntry(IReadOnlyDictionary<string, object> pageFileUsage)
        {
            Name = (string)(pageFileUsage != null ? Retriever.GetOrNull(pageFileUsage, "Name") : null);
            AllocatedBaseSizeMb = (uint?)(pageFileUsage != null ? Retriever.GetOrNull(pageFileUsage, "AllocatedBaseSize") : null);
            CurrentUsageMb = (uint?)(pageFileUsage != null ? Retriever.GetOrNull(pageFileUsage, "CurrentUsage") : null);
        }

        public string Name { get; }
        public uint? AllocatedBaseSizeMb { get; }
        public uint? CurrentUsageMb { get; }
    }
}
