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
public sealed partial class VulkanDevicePropertiesProviderInProcess : IVulkanDevicePropertiesProvider, IAsyncDisposable
{
    private static readonly Logger _log = Logger.ForEnclosingType();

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

    public async Task<IEnumerable<VulkanDeviceProperties>> GetVulkanDevicePropertiesAsync(
            CancellationToken cancellationToken)
    {
        _log.Debug($"Obtaining the Vulkan creation task...");
        // Reading Value starts creation here if InitializeVulkanAsync has not already started it.
        var creationTask = _vulkan.Value;
        _log.Debug($"Wait for the Vulkan creation task to complete...");
        var vulkan = await creationTask.WaitAsync(cancellationToken);
        _log.Debug($"Vulkan instance creation completes.");

        if (vulkan == null)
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
                return vulkan.GetDevices();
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
