/*
 * Builds one string that identifies the machine by running three WMI-backed queries in parallel
 * and joining their results in a fixed order: disk serials, MAC addresses of IP-enabled adapters,
 * then the first CPU's processor ID. The combined task is created once and stored in a static
 * field, so every later caller shares that same task. If a query threw, the stored task stays
 * faulted. Sorting inside each part keeps the string independent of the order WMI returns entries.
 */
using Google.Draroro.Utils;
using Google.Draroro.Utils.Timing;
using Google.Play.Games.Logging;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace Google.Draroro.HardwareInfo
{
    public static class SystemIdUtil
    {
        /// <summary>
        /// Volatile so the unlocked null check in the getter sees a task that another thread has
        /// already published. Null until the first call.
        /// </summary>
        private static volatile Task<string> _uniqueSystemStringTask;

        public static Task<string> GetUniqueSystemStringAsync()
        {
            // Fast path that skips the lock once the task exists.
            if (_uniqueSystemStringTask == null)
            {
                // Lock because otherwise concurrent calls
                // would execute GetUniqueSystemStringInternalAsync twice.
                using Lock heldLock = Lock.On(typeof(SystemIdUtil));
                // Checked again under the lock, so a caller that waited on the lock reuses the
                // task instead of starting a second run.
                _uniqueSystemStringTask ??= GetUniqueSystemStringInternalAsync();
            }

            return _uniqueSystemStringTask;
        }

        private static async Task<string> GetUniqueSystemStringInternalAsync()
        {
            // Use Task.Run so that the queries run in parallel
            Task<string> hardDriveStringTask = Task.Run(() =>
            {
                // Get the management object for physical drives added to the system and returns the drive's serial number
                var physicalMediaSearcher = new ManagementObjectSearcher("select SerialNumber from Win32_PhysicalMedia");
                var physicalMediaManagementObjects = physicalMediaSearcher.Get().Cast<ManagementObject>();
                // Serials are joined with no separator, so no drives gives an empty part.
                return string.Join("", physicalMediaManagementObjects.Select(drive => drive["SerialNumber"]).OrderBy(serialNumber => serialNumber));
            });

            Task<string> macStringTask = Task.Run(() =>
            {
                // Get the mac address from each network interface that has an active IP address
                var macSearcher = new ManagementObjectSearcher("select IPEnabled, MacAddress from Win32_NetworkAdapterConfiguration");
                var macManagementObjects = macSearcher.Get().Cast<ManagementObject>();
                // Adapters are filtered before their MAC is read, and the kept MACs are sorted and
                // joined. For example, MACs B and A give "AB".
                return string.Join("", macManagementObjects.Where(adapter => (bool)adapter["IPEnabled"])
                                                            .Select(adapter => adapter["MacAddress"])
                                                            .OrderBy(address => address));
            });

            Task<string> processorIdTask = Task.Run(() =>
            {
                // Get the processor id using the first CPU information object read.
                var cpuEntries = Retriever.GetCpuEntriesFromWmi().ToList();
                var firstCpu = cpuEntries.FirstOrDefault();
                // Missing CPU entries or a missing processor ID give an empty part instead of an
                // exception.
                return (firstCpu != null && firstCpu.HasProcessorId) ? firstCpu.ProcessorId.ToString() : "";
            });

            // Any query's exception surfaces here. ConfigureAwait(false) keeps the continuation
            // off the caller's context.
            await Task.WhenAll(hardDriveStringTask, macStringTask, processorIdTask).ConfigureAwait(false);
            // These awaits only read results, because all three tasks have finished.
            var hardDriveString = await hardDriveStringTask;
            var macString = await macStringTask;
            var processorId = await processorIdTask;
            // Changing this order or any part's format changes the identifier of every machine.
            return hardDriveString + macString + processorId;
        }
    }
}
