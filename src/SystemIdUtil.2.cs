using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Google.Draroro.Utils;
using Newtonsoft.Json;

namespace Google.Draroro.HardwareInfo
{
    public static class SystemIdUtil
    {
        private static volatile Task<string> _uniqueSystemStringTask;

        public static Task<string> GetUniqueSystemStringAsync()
        {
            if (_uniqueSystemStringTask == null)
            {
                using (Lock.On(typeof(SystemIdUtil)))
                {
                    if (_uniqueSystemStringTask == null)
                    {
                        _uniqueSystemStringTask = GetUniqueSystemStringInternalAsync();
                    }
                }
            }

            return _uniqueSystemStringTask;
        }

        private static async Task<string> GetUniqueSystemStringInternalAsync()
        {
            Task<string> hardDriveStringTask = Task.Run(() =>
            {
                // Get physical drives
                var foundDrives = new ManagementObjectSearcher("select SerialNumber from Win32_PhysicalMedia")
                    .Get()
                    .Cast<ManagementObject>();
                return string.Join("", foundDrives
                    .Select(drive => drive["SerialNumber"])
                    .OrderBy(serialNumber => serialNumber));
            });

            Task<string> macStringTask = Task.Run(() =>
            {
                // Get network adapters that have IP enabled
                var foundAdapters = new ManagementObjectSearcher(
                        "select IPEnabled, MacAddress " +
                        "from Win32_NetworkAdapterConfiguration"
                    )
                    .Get()
                    .Cast<ManagementObject>();
                return string.Join("", foundAdapters
                    .Where(adapter => (bool)adapter["IPEnabled"])
                    .Select(adapter => adapter["MacAddress"])
                    .OrderBy(address => address));
            });

            Task<string> processorIdTask = Task.Run(() =>
            {
                var cpuEntry = Retriever.GetCpuEntriesFromWmi().ToList().FirstOrDefault();
                return cpuEntry.ProcessorId?.ToString() ?? "";
            });

            await Task.WhenAll(hardDriveStringTask, macStringTask, processorIdTask).ConfigureAwait(false);

            string hardDriveString = await hardDriveStringTask;
            string macString = macStringTask.Result;
            string processorId = await processorIdTask;
            return hardDriveString + macString + processorId;
        }

    }
}
