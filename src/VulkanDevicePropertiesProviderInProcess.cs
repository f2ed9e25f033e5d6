/*
 * Obtains Vulkan device properties in the same process through one lazily created IVulkan instance
 * that every caller shares. The first read of the lazy value, from InitializeVulkanAsync or
 * GetVulkanDevicePropertiesAsync, starts a task that checks each DXGI adapter's driver currentness
 * and, unless any adapter is Ancient, creates the instance on a dedicated thread. A failed
 * creation or a failed driver check yields null. Device enumeration then runs on another dedicated
 * thread, bounded by a timeout that is measured through the injected delayer, and an empty
 * sequence stands in for a missing instance or a timeout. Disposal releases the instance only if
 * creation was ever started.
 */
namespace Google.Draroro.HardwareInfo;

using Google.Draroro.Utils;
using Google.Draroro.Utils.Timing;
using Google.Play.Games;
using Google.Play.Games.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;


/// <summary>
/// In-process IVulkanDevicePropertyProvider implementation.
///
/// Using a managed IVulkanInstanceFactory to create a default Vulkan instance,
/// this class communicates with the default Vulkan instance to retrieve
/// the Vulkan device properties that we care about.
/// </summary>
public sealed class VulkanDevicePropertiesProviderInProcess : IVulkanDevicePropertiesProvider, IAsyncDisposable
{
    private static readonly Logger _log = Logger.ForEnclosingType();

    private readonly IDelayerLite _delayerLite;

    /// <summary>
    /// Bounds device enumeration only, not instance creation; the shorter constructor sets it to 15
    /// seconds.
    /// </summary>
    private readonly TimeSpan _timeout;

    /// <summary>
    /// A lazy instance of managed Vulkan class from ANGLE.
    ///
    /// The Vulkan class is statically created since the process started,
    /// but its loading and internal creation is delayed until its first use.
    /// </summary>
    private readonly Lazy<Task<IVulkan?>> _vulkan;

    public VulkanDevicePropertiesProviderInProcess(
            IDxgiAdapterInfoProvider dxgiAdapterInfoProvider,
            IGraphicsDriverCurrentnessStrategy graphicsDriverCurrentnessStrategy,
            IVulkanFactory vulkanFactory,
            IDelayerLite delayerLite,
            TimeSpan timeout)
    {
        // A Lazy<T> built from only a factory uses thread-safe ExecutionAndPublication mode, so
        // the factory runs at most once and concurrent callers await the same task.
        _vulkan = new(async () =>
        {
            // Only try Vulkan if it's present in the device and both drivers are recent enough.
            if ((await dxgiAdapterInfoProvider.GetDxgiAdapterInfoAsync())
                 .Any(a => graphicsDriverCurrentnessStrategy.GetDriverCurrentnessStatus(a) ==
                           GpuAdapter.DriverCurrentnessStatus.Ancient))
            {
                _log.Warn($"Detected outdated GPU adapter drivers. Skipping Vulkan initialization and ",
                          $"compatibility check");
                // Returning null instead of throwing lets every caller treat this like having no
                // Vulkan and receive an empty device list.
                return null;
            }

            // Initialize new default Vulkan Instance in the new thread.
            try
            {
                _log.Debug($"Calling IVulkanFactory.Create()...");
                // LongRunning asks the scheduler for a dedicated thread, so a Create call that
                // blocks inside the driver does not tie up a thread-pool worker.
                var vulkan = await Task.Factory.StartNew(
                    () => vulkanFactory.Create(),
                    TaskCreationOptions.LongRunning);
                _log.Debug($"IVulkanFactory.Create() returns.");
                return vulkan;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to create the Vulkan instance: {ex:full}");
                // Exceptions from Create are logged and turned into null, so the cached task still
                // completes successfully and no later caller sees the exception.
                return null;
            }
        });

        _delayerLite = delayerLite.NotNull();
        _timeout = timeout;
    }

    public VulkanDevicePropertiesProviderInProcess(
            IDxgiAdapterInfoProvider dxgiAdapterInfoProvider,
            IGraphicsDriverCurrentnessStrategy graphicsDriverCurrentnessStrategy,
            IVulkanFactory vulkanFactory,
            IDelayerLite delayerLite)
            : this(
                dxgiAdapterInfoProvider,
                graphicsDriverCurrentnessStrategy,
                vulkanFactory,
                delayerLite,
                TimeSpan.FromSeconds(15))
    {
    }

    public async Task<IEnumerable<VulkanDeviceProperties>> GetVulkanDevicePropertiesAsync(
            CancellationToken cancellationToken)
    {
        _log.Debug($"Obtaining the Vulkan creation task...");
        // Reading Value starts creation here if InitializeVulkanAsync has not already started it.
        var creationTask = _vulkan.Value;
        _log.Debug($"Wait for the Vulkan creation task to complete...");
        var vulkan = await creationTask.WaitAsync(cancellationToken);
        var vulkanRef = vulkan; // we don't want to dispose when cancelling.
        _log.Debug($"Vulkan instance creation completes.");

        if (vulkanRef == null)
        {
            // Reached when the driver check skipped creation or Create failed.
            return Enumerable.Empty<VulkanDeviceProperties>();
        }

        // GetDevices runs on its own dedicated thread so the wait below can give up on it; nothing
        // cancels it, so after a timeout it keeps running.
        var vulkanDevicePropertiesTask = Task.Factory.StartNew(
            () =>
            {
                _log.Info($"Retrieving Vulkan device properties.");
                return vulkanRef.GetDevices();
            },
            TaskCreationOptions.LongRunning);
        // When this wait returns true the enumeration has finished, and awaiting the task then
        // only unwraps its result or rethrows an exception from GetDevices.
        if (await vulkanDevicePropertiesTask.WaitAsync(_timeout, cancellationToken, _delayerLite))
        {
            var vulkanDeviceProperties = await vulkanDevicePropertiesTask;
            _log.Info($"Vulkan device properties retrieved successfully.");
            return vulkanDeviceProperties;
        }

        _log.Warn($"Failed to retrieve Vulkan device properties in ",
                  $"{_timeout.TotalMilliseconds}ms. The worker thread leaks.");
        // The timeout result is the same empty sequence as the no-Vulkan case, so callers cannot
        // tell the two apart from the return value.
        return Enumerable.Empty<VulkanDeviceProperties>();
    }

    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        // Checking IsValueCreated keeps disposal from starting a Vulkan creation that never
        // happened.
        if (_vulkan.IsValueCreated)
        {
            // Awaiting also waits for a creation still in progress, and a using declaration over a
            // null result skips Dispose, so the skipped and failed paths need no separate check.
            using var value = await _vulkan.Value;
        }
    }

    /// <summary>
    /// Creates and initializes the <see cref="IVulkan"/> instance used to determine Vulkan capability, and returns a
    /// task that completes once initialization is finished.
    ///
    /// There is temporary instability in the GPU drivers and creating a Vulkan instance can cause a GPU hang. (b/378533504) 
    /// By initializing Vulkan as a secondary startup step, we avoid blocking critical activities such as the login
    /// window from appearing to the user.
    /// </summary>
    public Task InitializeVulkanAsync() => _vulkan.Value;

    public Task<Vulkan.VulkanGpuIdentifier> GetBestRenderingGpuAsync(
        CancellationToken cancellationToken)
    {
        // Calls the static Vulkan.GetBestRenderingGpu synchronously on the caller's thread and
        // wraps the result in a completed task; it does not use the cached instance, the driver
        // check or the cancellation token.
        return Task.FromResult(Vulkan.GetBestRenderingGpu());
    }
}
