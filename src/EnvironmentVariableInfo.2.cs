using System.Collections.Generic;

namespace Google.Draroro.HardwareInfo
{
    public struct EnvironmentVariableInfo
    {
        public Dictionary<string, string> ToSet { get; init; }
        public HashSet<string> ToRemove { get; init; }
    }
}
