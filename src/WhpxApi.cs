/*
 * Asks the Windows Hypervisor Platform, through WHvGetCapability in WinHvPlatform.dll, whether a
 * hypervisor is present. The instance method forwards unchanged to the native call, exposing it
 * through IWhpxApi. IsHypervisorPresent calls it via the shared Instance and turns every failure
 * into null.
 */
using System;
using System.Runtime.InteropServices;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
    public class WhpxApi : IWhpxApi
    {
        private static readonly Logger _log =
            Logger.ForEnclosingType();

        private static class NativeMethods
        {
            /// <summary>
            /// The DLL is resolved on the first call, so a missing library or export surfaces as an
            /// exception at call time. The buffer is passed by ref so the native code writes into
            /// the managed struct.
            /// </summary>
            [DllImport("WinHvPlatform.dll", EntryPoint = "WHvGetCapability")]
            public static extern uint WHvGetCapability(IWhpxApi.WHvCapabilityCode capabilityCode,
                ref IWhpxApi.WHvCapability capabilityBuffer,
                uint capabilityBufferSizeInBytes,
                ref uint writtenSizeInBytes);
        }

        /// <summary>
        /// A single shared instance; IsHypervisorPresent always goes through it.
        /// </summary>
        public static IWhpxApi Instance { get; } = new WhpxApi();

        public uint WHvGetCapability(IWhpxApi.WHvCapabilityCode capabilityCode,
            ref IWhpxApi.WHvCapability capabilityBuffer, uint capabilityBufferSizeInBytes,
            ref uint writtenSizeInBytes)
        {
            return NativeMethods.WHvGetCapability(capabilityCode, ref capabilityBuffer,
                capabilityBufferSizeInBytes, ref writtenSizeInBytes);
        }

        /// <summary>
        /// Three states: true or false from the capability, and null when the query gives no
        /// answer.
        /// </summary>
        public static bool? IsHypervisorPresent()
        {
            // These could throw a number of exceptions (e.g. DllNotFoundException), and if anything
            // fails, we should simply return null rather than propagating and dooming the entry in the annotations log.
            try
            {
                IWhpxApi.WHvCapability capabilityBuffer = default;
                uint writtenSizeInBytes = default;
                // The size passed is the struct's marshaled size. Only a zero status counts as
                // success; any other code returns null without reading the buffer.
                if (Instance.WHvGetCapability(
                        IWhpxApi.WHvCapabilityCode.WHvCapabilityCodeHypervisorPresent,
                        ref capabilityBuffer,
                        (uint)Marshal.SizeOf(capabilityBuffer),
                        ref writtenSizeInBytes) !=
                    0)

                {
                    // default for bool? is null.
                    return default;
                }

                return capabilityBuffer.HypervisorPresent;
            }
            catch (DllNotFoundException)
            {
                // Only these three exception types are caught; any other exception reaches the
                // caller.
                _log.Error(
                    "WhpxApi: Did not find WinHvPlatform.dll. Returning null.");
                return null;
            }
            catch (EntryPointNotFoundException)
            {
                _log.Error("WhpxApi: Did not find WHvGetCapability method. Returning null.");
                return null;
            }
            catch (AccessViolationException)
            {
                _log.Error("WhpxApi: Whpx calls not allowed. Returning null.");
                return null;
            }
        }
    }
}
