/*
 * Stand-in for the Windows registry (Microsoft.Win32), compiled only where there is none: a read-only
 * registry loaded from a Windows .reg export whose path is in the environment variable
 * HARDWAREINFO_REG_FILE. Keys are matched without regard to case, as Windows does; both views see the
 * same keys. Value kinds read: strings, dword, qword, hex(2) expandable strings, hex(7) multi-strings
 * and plain hex binaries. Without the variable the registry is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Win32
{
    public enum RegistryHive
    {
        ClassesRoot = unchecked((int)0x80000000),
        CurrentUser = unchecked((int)0x80000001),
        LocalMachine = unchecked((int)0x80000002),
        Users = unchecked((int)0x80000003),
        CurrentConfig = unchecked((int)0x80000005),
    }

    public enum RegistryView
    {
        Default = 0,
        Registry64 = 0x100,
        Registry32 = 0x200,
    }

    public static class Registry
    {
        /// <summary>
        /// Each read reloads the .reg file and builds a new key, where the real
        /// Registry.LocalMachine is a single static field opened once. The same holds for
        /// CurrentUser.
        /// </summary>
        public static RegistryKey LocalMachine => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

        public static RegistryKey CurrentUser => RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
    }

    public sealed class RegistryKey : IDisposable
    {
        private static readonly Dictionary<RegistryHive, string> _hiveNames = new()
        {
            [RegistryHive.ClassesRoot] = "HKEY_CLASSES_ROOT",
            [RegistryHive.CurrentUser] = "HKEY_CURRENT_USER",
            [RegistryHive.LocalMachine] = "HKEY_LOCAL_MACHINE",
            [RegistryHive.Users] = "HKEY_USERS",
            [RegistryHive.CurrentConfig] = "HKEY_CURRENT_CONFIG",
        };

        private readonly Node _node;

        private RegistryKey(string name, Node node)
        {
            Name = name;
            _node = node;
        }

        public string Name { get; }

        public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
        {
            var name = _hiveNames[hKey];
            return new RegistryKey(name, Load().Child(name) ?? new Node());
        }

        public RegistryKey? OpenSubKey(string name)
        {
            var node = _node;
            foreach (var part in name.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            {
                node = node.Child(part);
                if (node == null)
                {
                    return null;
                }
            }

            return new RegistryKey(Name + "\\" + name, node);
        }

        public object? GetValue(string? name) => GetValue(name, null);

        public object? GetValue(string? name, object? defaultValue)
        {
            return _node.Values.TryGetValue(name ?? "", out var value) ? value : defaultValue;
        }

        public string[] GetSubKeyNames() => _node.Children.Values.Select(c => c.Name).ToArray();

        public string[] GetValueNames() => _node.Values.Keys.ToArray();

        /// <summary>
        /// Disposing does nothing here, while the real key closes its handle.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString() => Name;

        private static Node Load()
        {
            var root = new Node();
            var path = Environment.GetEnvironmentVariable("HARDWAREINFO_REG_FILE");
            if (string.IsNullOrEmpty(path))
            {
                return root;
            }

            Node? key = null;
            foreach (var line in JoinContinuations(File.ReadAllLines(path)))
            {
                if (line.StartsWith("[-"))
                {
                    key = null;
                }
                else if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    key = root;
                    foreach (var part in line[1..^1].Split('\\', StringSplitOptions.RemoveEmptyEntries))
                    {
                        key = key.Child(part) ?? key.Add(part);
                    }
                }
                else if (key != null && (line.StartsWith("\"") || line.StartsWith("@=")))
                {
                    var (name, rest) = line.StartsWith("@=") ? ("", line[2..]) : ReadString(line, 0);
                    if (name == null || !rest.StartsWith("="))
                    {
                        throw new FormatException($"Bad registry value line: {line}");
                    }

                    key.Values[name] = ParseValue(rest[1..]);
                }
            }

            return root;
        }

        private static IEnumerable<string> JoinContinuations(IEnumerable<string> lines)
        {
            var current = new StringBuilder();
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.EndsWith("\\") && !line.StartsWith("["))
                {
                    current.Append(line, 0, line.Length - 1);
                    continue;
                }

                current.Append(line);
                yield return current.ToString();
                current.Clear();
            }
        }

        /// <summary>Reads a quoted .reg string at start; returns it and the text after it.</summary>
        private static (string? Value, string After) ReadString(string line, int start)
        {
            var value = new StringBuilder();
            for (var i = start + 1; i < line.Length; i++)
            {
                if (line[i] == '\\' && i + 1 < line.Length)
                {
                    value.Append(line[++i]);
                }
                else if (line[i] == '"')
                {
                    return (value.ToString(), line[(i + 1)..]);
                }
                else
                {
                    value.Append(line[i]);
                }
            }

            return (null, "");
        }

        private static object ParseValue(string data)
        {
            if (data.StartsWith("\""))
            {
                return ReadString(data, 0).Value ?? throw new FormatException($"Bad registry string: {data}");
            }

            if (data.StartsWith("dword:"))
            {
                return unchecked((int)Convert.ToUInt32(data[6..], 16));
            }

            var colon = data.IndexOf(':');
            var kind = data[..colon];
            var bytes = data[(colon + 1)..].Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(b => Convert.ToByte(b.Trim(), 16)).ToArray();
            switch (kind)
            {
                case "hex(b)":
                    return BitConverter.ToInt64(bytes, 0);
                case "hex(2)":
                    // The text is returned with its %NAME% references unexpanded, whereas the real
                    // GetValue expands environment variables in REG_EXPAND_SZ values unless told
                    // not to.
                    return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
                case "hex(7)":
                    return Encoding.Unicode.GetString(bytes).TrimEnd('\0').Split('\0');
                case "hex(4)":
                    return BitConverter.ToInt32(bytes, 0);
                default:
                    return bytes;
            }
        }

        private sealed class Node
        {
            public string Name { get; init; } = "";

            public Dictionary<string, Node> Children { get; } = new(StringComparer.OrdinalIgnoreCase);

            public Dictionary<string, object> Values { get; } = new(StringComparer.OrdinalIgnoreCase);

            public Node? Child(string name) => Children.TryGetValue(name, out var child) ? child : null;

            public Node Add(string name) => Children[name] = new Node { Name = name };
        }
    }
}
