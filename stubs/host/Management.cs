/*
 * Stand-in for WMI (System.Management), compiled only where there is none. Instances come from a JSON
 * file, named by the environment variable HARDWAREINFO_WMI_JSON, that maps each class name to a list of
 * objects, the shape of a CIM export. Numbers take the CIM type the class schema below gives them, so
 * they unbox as on Windows; other numbers are read as long. Queries are WQL of the forms
 * "SELECT props FROM Class [WHERE a=b AND c<>'d' OR e IS NOT NULL ...]"; the scope is not needed, since
 * class names do not repeat across namespaces. ManagementEventWatcher takes
 * "SELECT * FROM __InstanceModificationEvent WITHIN n WHERE TargetInstance ISA 'Class' AND
 * TargetInstance.prop op value ...", reads the file again every n seconds and raises EventArrived for
 * each instance that changed and matches. Without the variable there are no instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }

    public sealed class PropertyData
    {
        internal PropertyData(string name, object? value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object? Value { get; }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string className, IReadOnlyDictionary<string, object?> properties)
        {
            ClassName = className;
            PropertyValues = properties;
        }

        internal string ClassName { get; }

        internal IReadOnlyDictionary<string, object?> PropertyValues { get; }

        public IEnumerable<PropertyData> Properties => PropertyValues.Select(p => new PropertyData(p.Key, p.Value));

        public object? this[string propertyName] =>
            PropertyValues.TryGetValue(propertyName, out var value)
                ? value
                : throw new ManagementException($"Not found: {ClassName}.{propertyName}");
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, IReadOnlyDictionary<string, object?> properties)
            : base(className, properties)
        {
        }
    }

    /// <summary>An empty class object.</summary>
    public class ManagementClass : ManagementObject
    {
        public ManagementClass()
            : base("", new Dictionary<string, object?>())
        {
        }
    }

    public sealed class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly IReadOnlyList<ManagementObject> _objects;

        internal ManagementObjectCollection(IReadOnlyList<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count => _objects.Count;

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        /// <summary>
        /// Disposing does nothing here, while the real collection releases the WMI objects it
        /// holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectSearcher(string scope, string queryString)
            : this(queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            var match = Regex.Match(_query, @"^\s*select\s+(?<props>.+?)\s+from\s+(?<class>\w+)(\s+where\s+(?<where>.*))?$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new ManagementException($"Invalid query: {_query}");
            }

            var props = match.Groups["props"].Value.Split(',').Select(p => p.Trim()).ToList();
            var condition = Wql.Parse(match.Groups["where"].Value, "");
            return new ManagementObjectCollection(Wmi.Instances(match.Groups["class"].Value)
                .Where(condition)
                .Select(o => new ManagementObject(o.ClassName, props.Contains("*")
                    ? o.PropertyValues
                    : props.Where(o.PropertyValues.ContainsKey).ToDictionary(p => p, p => o.PropertyValues[p], StringComparer.OrdinalIgnoreCase)))
                .ToList());
        }

        public void Dispose()
        {
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        private readonly TimeSpan _within;
        private readonly string _className;
        private readonly Func<ManagementBaseObject, bool> _condition;
        private Timer? _timer;
        private List<ManagementBaseObject> _last = new();

        public ManagementEventWatcher(string query)
        {
            var match = Regex.Match(query,
                @"^\s*select\s+\*\s+from\s+__InstanceModificationEvent\s+within\s+(?<within>[\d.]+)\s+where\s+TargetInstance\s+isa\s+'(?<class>\w+)'(\s+and\s+(?<where>.*))?$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new ManagementException($"Invalid event query: {query}");
            }

            _within = TimeSpan.FromSeconds(double.Parse(match.Groups["within"].Value, CultureInfo.InvariantCulture));
            _className = match.Groups["class"].Value;
            _condition = Wql.Parse(match.Groups["where"].Value, "TargetInstance.");
        }

        public event EventArrivedEventHandler? EventArrived;

        public void Start()
        {
            _last = Wmi.Instances(_className);
            _timer = new Timer(_ => Poll(), null, _within, _within);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose() => Stop();

        private void Poll()
        {
            var now = Wmi.Instances(_className);
            for (var i = 0; i < now.Count; i++)
            {
                var before = i < _last.Count ? _last[i] : null;
                // Instances are paired by their position in the file, and one beyond the previous
                // count counts as changed. WMI raises __InstanceModificationEvent only for an
                // instance that already existed and reports new ones as __InstanceCreationEvent.
                var changed = before == null || !before.PropertyValues.OrderBy(p => p.Key)
                    .SequenceEqual(now[i].PropertyValues.OrderBy(p => p.Key));
                if (changed && _condition(now[i]))
                {
                    // The event object carries only TargetInstance. The real
                    // __InstanceModificationEvent also has PreviousInstance and TIME_CREATED,
                    // which here throw ManagementException when read through the indexer.
                    var targetInstance = new Dictionary<string, object?> { ["TargetInstance"] = now[i] };
                    EventArrived?.Invoke(this, new EventArrivedEventArgs(
                        new ManagementBaseObject("__InstanceModificationEvent", targetInstance)));
                }
            }

            _last = now;
        }
    }

    /// <summary>The instances in the JSON file, typed by the CIM schema.</summary>
    internal static class Wmi
    {
        private static readonly Dictionary<string, Type> _schema = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Win32_Processor.NumberOfCores"] = typeof(uint),
            ["Win32_Processor.NumberOfLogicalProcessors"] = typeof(uint),
            ["Win32_Processor.CurrentClockSpeed"] = typeof(uint),
            ["Win32_Processor.MaxClockSpeed"] = typeof(uint),
            ["Win32_VideoController.AdapterRAM"] = typeof(uint),
            ["Win32_VideoController.Availability"] = typeof(ushort),
            ["MSFT_PhysicalDisk.MediaType"] = typeof(ushort),
            ["MSFT_PhysicalDisk.BusType"] = typeof(ushort),
            ["MSFT_PhysicalDisk.Size"] = typeof(ulong),
            ["Win32_PhysicalMemory.ConfiguredClockSpeed"] = typeof(uint),
            ["Win32_PhysicalMemory.Capacity"] = typeof(ulong),
            ["Win32_Volume.Capacity"] = typeof(ulong),
            ["Win32_Volume.FreeSpace"] = typeof(ulong),
            ["Win32_SoundDevice.StatusInfo"] = typeof(ushort),
            ["Win32_SoundDevice.ConfigManagerErrorCode"] = typeof(uint),
            ["Win32_OperatingSystem.FreeVirtualMemory"] = typeof(ulong),
            ["Win32_PageFileUsage.AllocatedBaseSize"] = typeof(uint),
            ["Win32_PageFileUsage.CurrentUsage"] = typeof(uint),
            ["Win32_PageFileSetting.InitialSize"] = typeof(uint),
            ["Win32_PageFileSetting.MaximumSize"] = typeof(uint),
            ["Win32_Process.SessionId"] = typeof(uint),
        };

        public static List<ManagementBaseObject> Instances(string className)
        {
            var path = Environment.GetEnvironmentVariable("HARDWAREINFO_WMI_JSON");
            if (string.IsNullOrEmpty(path))
            {
                return new List<ManagementBaseObject>();
            }

            var root = JObject.Parse(File.ReadAllText(path));
            var objects = root.Properties().FirstOrDefault(p => p.Name.Equals(className, StringComparison.OrdinalIgnoreCase))?.Value as JArray;
            return (objects ?? new JArray()).OfType<JObject>()
                .Select(o => new ManagementBaseObject(className,
                    o.Properties().ToDictionary(p => p.Name, p => ToValue(className + "." + p.Name, p.Value),
                        StringComparer.OrdinalIgnoreCase)))
                .ToList();
        }

        private static object? ToValue(string property, JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                    return null;
                case JTokenType.Array:
                    // Every array comes back as string[], whatever its element type, whereas WMI
                    // returns arrays of the property's CIM type, such as ushort[].
                    return token.Select(t => t.ToString()).ToArray();
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Integer:
                    return Convert.ChangeType((long)token, _schema.GetValueOrDefault(property, typeof(long)), CultureInfo.InvariantCulture);
                default:
                    // Floating-point numbers also land here and come back as strings, where WMI
                    // gives float or double for real32 and real64 properties.
                    return token.ToString();
            }
        }
    }

    /// <summary>WQL conditions: comparisons and IS [NOT] NULL tests joined by AND, then by OR.</summary>
    internal static class Wql
    {
        /// <summary>
        /// Parentheses, which WQL accepts for grouping, match no token pattern and are dropped. So
        /// "a=1 AND (b=2 OR c=3)" is read as "a=1 AND b=2 OR c=3".
        /// </summary>
        private static readonly Regex _token = new(@"'(?:[^'\\]|\\.)*'|<>|!=|<=|>=|[=<>]|[\w.:]+", RegexOptions.Compiled);

        public static Func<ManagementBaseObject, bool> Parse(string condition, string prefix)
        {
            var tokens = _token.Matches(condition).Select(m => m.Value).ToList();
            var alternatives = new List<List<Func<ManagementBaseObject, bool>>> { new() };
            for (var i = 0; i < tokens.Count;)
            {
                var word = tokens[i].ToUpperInvariant();
                if (word == "AND")
                {
                    i++;
                    continue;
                }

                if (word == "OR")
                {
                    alternatives.Add(new());
                    i++;
                    continue;
                }

                var name = tokens[i].StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? tokens[i][prefix.Length..] : tokens[i];
                if (tokens[i + 1].ToUpperInvariant() == "IS")
                {
                    var not = tokens[i + 2].ToUpperInvariant() == "NOT";
                    alternatives[^1].Add(o => (Get(o, name) != null) == not);
                    i += not ? 4 : 3;
                    continue;
                }

                var op = tokens[i + 1];
                var literal = tokens[i + 2];
                alternatives[^1].Add(o => Compare(Get(o, name), op, literal));
                i += 3;
            }

            return o => alternatives.Any(all => all.All(test => test(o)));
        }

        private static object? Get(ManagementBaseObject o, string name) => o.PropertyValues.GetValueOrDefault(name);

        private static bool Compare(object? value, string op, string literal)
        {
            if (value == null)
            {
                return false;
            }

            int order;
            if (literal.StartsWith("'"))
            {
                var text = Regex.Replace(literal[1..^1], @"\\(.)", "$1");
                order = string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
            }
            else if (value is bool flag)
            {
                order = flag == bool.Parse(literal) ? 0 : 1;
            }
            else
            {
                order = Convert.ToDecimal(value, CultureInfo.InvariantCulture).CompareTo(decimal.Parse(literal, CultureInfo.InvariantCulture));
            }

            return op switch
            {
                "=" => order == 0,
                "<>" or "!=" => order != 0,
                "<" => order < 0,
                ">" => order > 0,
                "<=" => order <= 0,
                _ => order >= 0,
            };
        }
    }
}
