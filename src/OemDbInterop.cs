/*
 * Forwards each call to the matching export of oem_db.dll through P/Invoke, passing the stage and
 * returning the uint status untouched. As an IOemDbInterop it can be swapped for another
 * implementation in OemDb's constructor.
 */
using System.Runtime.InteropServices;

namespace Google.Draroro.HardwareInfo
{
    public class OemDbInterop : IOemDbInterop
    {
        public uint EnableVirtualizationForStage(int stage)
        {
            return NativeMethods.EnableVirtualizationForStage(stage);
        }
        public uint IsAutomaticVirtualizationSupportedForStage(int stage)
        {
            return NativeMethods.IsAutomaticVirtualizationSupportedForStage(stage);
        }

        /// <summary>
        /// The DLL is loaded on the first call, so a missing oem_db.dll surfaces as an exception
        /// from that call, which OemDb catches.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("oem_db.dll")]
            public static extern uint EnableVirtualizationForStage(int stage);
            [DllImport("oem_db.dll")]
            public static extern uint IsAutomaticVirtualizationSupportedForStage(int stage);
        }
    }
}
