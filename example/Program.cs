// Prints what the library reads from this machine. Off Windows the registry, WMI and DXGI adapters
// come from the files named by HARDWAREINFO_REG_FILE, HARDWAREINFO_WMI_JSON and
// HARDWAREINFO_DXGI_ADAPTERS (samples in stubs/sample).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.HardwareInfo;
using Google.Draroro.Utils.SystemNative;
using Google.Draroro.Utils.Timing;
using Newtonsoft.Json;
using Testably.Abstractions;

// Goes four directories up from the build output directory to reach the stubs/sample folder.
var sample = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/sample");
// A variable already set in the environment is kept, so real files can be given instead of the
// samples.
UseSampleUnlessSet("HARDWAREINFO_REG_FILE", "registry.reg");
UseSampleUnlessSet("HARDWAREINFO_WMI_JSON", "wmi.json");
UseSampleUnlessSet("HARDWAREINFO_DXGI_ADAPTERS", "adapters.csv");

// The native stand-ins read the process environment, which Environment.SetEnvironmentVariable
// leaves as it is off Windows, so the variable is set there too.
void UseSampleUnlessSet(string variable, string file)
{
    if (Environment.GetEnvironmentVariable(variable) != null)
        return;
    var path = Path.GetFullPath(Path.Combine(sample, file));
    Environment.SetEnvironmentVariable(variable, path);
    // Overwrite 1 replaces any existing value; the early return above means this line runs only
    // when the variable was unset.
    setenv(variable, path, 1);
}

[DllImport("libc")]
static extern int setenv(string name, string value, int overwrite);

// Any value, null included, is written as indented JSON; null prints as null.
void Print(string name, object? value) =>
    Console.WriteLine($"{name}: {JsonConvert.SerializeObject(value, Formatting.Indented)}");

// CollectionType.All includes the audio devices printed next, and the false flag asks for no
// forced refresh.
var hardwareInfo = await new HardwareInfoProvider(new SystemClock())
    .GetAggregatedHardwareInfoAsync(IHardwareInfoProvider.CollectionType.All, false, CancellationToken.None);
Print("Aggregated hardware info", hardwareInfo);
Print("Audio devices", hardwareInfo.AudioDeviceEntries);

var dxgi = new DxgiAdapterInfoProvider(new HardwareCompatibilityLib(new HardwareCompatibilityInterop()));
var adapters = await dxgi.GetDxgiAdapterInfoAsync();
Print("DXGI adapters", adapters);
// Select is lazy: each adapter's flip model support is queried only when JsonConvert enumerates
// the sequence inside Print.
Print("Flip model supported", adapters.Select(a => dxgi.GetDxgiFlipModelSupported(a.Luid)));

// Create gives null when Vulkan is unusable; using accepts null, and the ?. then prints null.
using (var vulkan = new Vulkan.Factory(new VulkanDriverInfoProvider()).Create())
    Print("Vulkan devices", vulkan?.GetDevices());

var gpuAdapters = await dxgi.GetAsync();
Print("Vulkan support", Vulkan.VerifyPhysicalDeviceSupport(gpuAdapters.ToList()));
var observer = new GpuDriverObserver();
// The handler is removed when UpdateGpuDriversData returns, so it prints only the notifications
// delivered before then.
using (observer.GpuDriversData.Subscribe(data => { Print("GPU drivers changed", data); return Task.CompletedTask; }))
    observer.UpdateGpuDriversData(gpuAdapters);

var oemDb = new OemDb(new OemDbInterop());
Print("Automatic virtualization supported (stage 0)", oemDb.IsAutomaticVirtualizationSupported(0));
Print("Hypervisor present", WhpxApi.IsHypervisorPresent());
Print("Unique system string", await SystemIdUtil.GetUniqueSystemStringAsync());
Print("System spec", await Retriever.GetSystemSpecAsync(dxgi, "C", "C"));

// Uses the real file system and the real kernel32 calls, so on this path no sample file stands in.
var drives = new DriveInfoModule(new DriveInfoProvider(new RealFileSystem(), Kernel32NativeMethods.Instance));
Print("Fixed volumes", drives.GetFixedVolumeInfo());
