using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils;
using Google.Draroro.Utils.Timing;
using Google.Play.Games.Logging;
using Testably.Abstractions;

namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// Extracts from the local hardware the set of <see cref="VulkanDeviceProperties" /> devices.
    /// </summary>
    public interface IVulkanDevicePropertiesProvider
    {
        /// <summary>
        /// Extracts from the local hardware the set of <see cref="VulkanDeviceProperties" /> devices.
        /// </summary>
        /// <param name="cancellationToken">
        /// A token used to cancel the task.
        /// </param>
        /// <returns>
        /// A task that completes when the operation completes.
        /// </returns>
        Task<IEnumerable<VulkanDeviceProperties>> GetVulkanDevicePropertiesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Initialize Vulkan library for the better performance
        /// </summary>
        Task InitializeVulkanAsync();

        /// <summary>
        /// Gets the best GPU available for rendering based on Vulkan capabilities and device properties.
        /// The selection is made using a deterministic ranking algorithm that prefers dedicated GPUs
        /// over integrated ones and considers feature support for optimal rendering performance.
        /// </summary>
        /// <param name="cancellationToken">
        /// A token used to cancel the task.
        /// </param>
        /// <returns>
        /// A task containing the vendorId and deviceId of the best rendering GPU.
        /// </returns>
        Task<Vulkan.VulkanGpuIdentifier> GetBestRenderingGpuAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// In-process implementation of <see cref="IVulkanDevicePropertiesProvider" />.
    /// </summary>
    public sealed partial class VulkanDevicePropertiesProviderInProcess : IVulkanDevicePropertiesProvider,
        IAsyncDisposable
    {
        /// <summary>
        /// For timeouts.
        /// </summary>
        private readonly IDelayerLite _delayerLite;

        /// <summary>
        /// Implementation.
        /// </summary>
        /// <param name="dxgiAdapterInfoProvider">
        /// Provides knowledge about the driver versions being used by the adapters.
        /// </param>
        /// <param name="graphicsDriverCurrentnessStrategy">
        /// Based on the adapters' drivers, determines whether they are considered current.
        /// </param>
        /// <param name="vulkanFactory">
        /// Knows how to create <see cref="IVulkan" /> instances.
        /// </param>
        /// <param name="delayerLite">
        /// For timeouts.
        /// </param>
        /// <param name="timeout">
        /// The maximum amount of time allowed to extract the <see cref="VulkanDeviceProperties" /> values.
        /// </param>
        public VulkanDevicePropertiesProviderInProcess(
            IDxgiAdapterInfoProvider dxgiAdapterInfoProvider,
            IGraphicsDriverCurrentnessStrategy graphicsDriverCurrentnessStrategy,
            IVulkanFactory vulkanFactory,
            IDelayerLite delayerLite,
            TimeSpan timeout)
        {
            _vulkan = new Lazy<Task<IVulkan?>>(async () =>
                {
                    if ((await dxgiAdapterInfoProvider.GetDxgiAdapterInfoAsync())
                        .Any(a => graphicsDriverCurrentnessStrategy.GetDriverCurrentnessStatus(a)
                                 == GpuAdapter.DriverCurrentnessStatus.Ancient))
                    {
                        _log.Warn(
                            $"Detected outdated GPU adapter drivers. Skipping Vulkan initialization and ",
                            $"compatibility check");
                        return null;
                    }

                    try
                    {
                        _log.Debug($"Calling IVulkanFactory.Create()...");

                        IVulkan result = await Task.Factory.StartNew(() => vulkanFactory.Create(),
                            TaskCreationOptions.LongRunning);

                        _log.Debug($"IVulkanFactory.Create() returns.");
                        return result;
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"Failed to create the Vulkan instance: {ex:full}");
                        return null;
                    }
                }
            );

            _delayerLite = Require.NotNull(delayerLite);
            _timeout = timeout;
        }

        /// <summary>
        /// Implementation.
        /// </summary>
        /// <param name="dxgiAdapterInfoProvider">
        /// Provides knowledge about the driver versions being used by the adapters.
        /// </param>
        /// <param name="graphicsDriverCurrentnessStrategy">
        /// Based on the adapters' drivers, determines whether they are considered current.
        /// </param>
        /// <param name="vulkanFactory">
        /// Knows how to create <see cref="IVulkan" /> instances.
        /// </param>
        /// <param name="delayerLite">
        /// For timeouts.
        /// </param>
        public VulkanDevicePropertiesProviderInProcess(
            IDxgiAdapterInfoProvider dxgiAdapterInfoProvider,
            IGraphicsDriverCurrentnessStrategy graphicsDriverCurrentnessStrategy,
            IVulkanFactory vulkanFactory,
            IDelayerLite delayerLite)
            : this(dxgiAdapterInfoProvider, graphicsDriverCurrentnessStrategy, vulkanFactory, delayerLite, TimeSpan.FromSeconds(15))
        {
        }

        /// <summary>
        /// Implements <see cref="IAsyncDisposable" />.
        /// </summary>
        /// <returns>
        /// A task that completes when the operation completes.
        /// </returns>
        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            if (_vulkan.IsValueCreated)
            {
                using IVulkan? vulkan = await _vulkan.Value;
            }
        }
    }
}
