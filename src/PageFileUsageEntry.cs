/*
 * Holds the name, allocated size and current usage of one page file, read by key from a property
 * dictionary.
 */
using System.Collections.Generic;

namespace Google.Draroro.HardwareInfo
{
    public class PageFileUsageEntry
    {
        public PageFileUsageEntry()
        {
        }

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

        public string? Name { get; set; }
        public uint? AllocatedBaseSizeMb { get; set; }
        public uint? CurrentUsageMb { get; set; }
    }
}
