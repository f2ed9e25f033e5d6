/*
 * Holds the name, allocated size and current usage of one page file, read by key from a property
 * dictionary.
 */
using System.Collections.Generic;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/windows/desktop/CIMWin32Prov/pagefileusage
    /// These are current state of page file usage in our system.
    /// </summary>
    /// <see cref="PageFileSettingEntry"/>
    public readonly struct PageFileUsageEntry
    {
        /// <summary>
        /// A null dictionary leaves all three properties null. Values are unboxed by cast, so a
        /// value of any other type makes the cast throw.
        /// </summary>
        public PageFileUsageEntry(IReadOnlyDictionary<string?, object?>? pageFileUsage)
        {
            Name = (string?)pageFileUsage?.GetOrNull("Name");
            AllocatedBaseSizeMb = (uint?)pageFileUsage?.GetOrNull("AllocatedBaseSize");
            CurrentUsageMb = (uint?)pageFileUsage?.GetOrNull("CurrentUsage");
        }

        public string? Name { get; }
        public uint? AllocatedBaseSizeMb { get; }
        public uint? CurrentUsageMb { get; }
    }
}
