/*
 * Pairs environment variables to set, each name mapped to its value, with a set of names to clear.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Google.Draroro.HardwareInfo
{
    public struct EnvironmentVariableInfo
    {
        public Dictionary<string, string> ToSet { get; [UsedImplicitly] init; }
        public HashSet<string> ToRemove { get; [UsedImplicitly] init; }
    }
}
