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
}
