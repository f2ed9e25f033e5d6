// Points the registry, WMI and adapter stand-ins at the sample data, or at files a test writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Google.Draroro.HardwareInfo.Tests
{
    public abstract class HostTest : IDisposable
    {
        protected static readonly string Sample =
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/sample"));

        protected readonly string Dir = Directory.CreateTempSubdirectory("hwinfo").FullName;

        private readonly List<string> _nativeVariables = new();

        protected HostTest()
        {
            UseHost(Path.Combine(Sample, "registry.reg"), Path.Combine(Sample, "wmi.json"));
            UseNative("HARDWAREINFO_DXGI_ADAPTERS", Path.Combine(Sample, "adapters.csv"));
        }

        protected static void UseHost(string? registryFile, string? wmiFile)
        {
            Environment.SetEnvironmentVariable("HARDWAREINFO_REG_FILE", registryFile);
            Environment.SetEnvironmentVariable("HARDWAREINFO_WMI_JSON", wmiFile);
        }

        protected string Write(string name, string text)
        {
            var path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Writes a .reg file holding the given sections and makes it the registry.</summary>
        protected void UseRegistry(string body) =>
            Environment.SetEnvironmentVariable("HARDWAREINFO_REG_FILE",
                Write("registry.reg", "Windows Registry Editor Version 5.00\r\n\r\n" + body));

        /// <summary>A path as a .reg string, with its backslashes escaped.</summary>
        protected static string Reg(string text) => text.Replace("\\", "\\\\");

        /// <summary>A multi-string value in .reg form (hex(7), UTF-16).</summary>
        protected static string MultiString(string value) => "hex(7):" + string.Join(",",
            Encoding.Unicode.GetBytes(value + "\0\0").Select(b => b.ToString("x2")));

        /// <summary>
        /// Sets a variable for the native stand-ins until the test ends: they read the process
        /// environment, which Environment.SetEnvironmentVariable leaves as it is off Windows.
        /// </summary>
        protected void UseNative(string name, string value)
        {
            setenv(name, value, 1);
            _nativeVariables.Add(name);
        }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int unsetenv(string name);

        public void Dispose()
        {
            _nativeVariables.ForEach(name => unsetenv(name));
            Directory.Delete(Dir, true);
        }
    }
}
