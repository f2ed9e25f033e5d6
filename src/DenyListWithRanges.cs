using System;
using System.Collections.Generic;
using System.Linq;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// Driver versions to refuse, each range from its first to its last version, both included; a
    /// single version is a range that starts and ends with it.
    /// </summary>
    public sealed class DenyListWithRanges
    {
        private readonly IReadOnlyList<(Version First, Version Last)> _ranges;

        public DenyListWithRanges(params (Version First, Version Last)[] ranges)
        {
            _ranges = ranges;
        }

        public bool IsDenied(Version version)
        {
            return _ranges.Any(range => range.First <= version && version <= range.Last);
        }
    }
}
