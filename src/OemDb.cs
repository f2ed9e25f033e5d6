/*
 * Wraps the native virtualization calls behind IOemDbInterop and turns their status codes into
 * logging. Each method passes the stage on unchanged. SUCCESS is not logged, the two unsupported
 * codes are logged at info level and any other code at error level. Exceptions from the interop
 * layer are caught and logged instead of being thrown.
 */
using Google.Draroro.Utils;
using Google.Play.Games.Logging;
using System;

namespace Google.Draroro.HardwareInfo
{
    public class OemDb : IOemDb
    {
        /// <summary>
        /// EnableVirtualization returns this when the interop call throws, so every path gives the
        /// caller a code.
        /// </summary>
        private const uint InteropFailedCode = 4;

        private static readonly Logger _log = Logger.ForEnclosingType();
        private readonly IOemDbInterop _oemDbInterop;

        public OemDb(IOemDbInterop oemDbInterop)
        {
            _oemDbInterop = Require.NotNull(oemDbInterop);
        }

        /// <summary>
        /// Returns the interop status unchanged on both success and failure, so callers can compare
        /// it with OemReturnCode values; only the exception path substitutes InteropFailedCode.
        /// </summary>
        public uint EnableVirtualization(int stage)
        {
            try
            {
                var result = _oemDbInterop.EnableVirtualizationForStage(stage);
                if (result == (uint)OemReturnCode.SUCCESS)
                {
                    return result;
                }

                if (IsUnsupported(result))
                {
                    _log.Info($"EnableVirtualization failed: {CodeToString(result)}");
                }
                else
                {
                    _log.Error($"EnableVirtualization failed: {CodeToString(result)}");
                }
                return result;
            }
            catch (Exception e)
            {
                _log.Error($"EnableVirtualization failed: {e}");
            }

            return InteropFailedCode;
        }

        /// <summary>
        /// Reduces the status to a bool: true only for SUCCESS, and false for every other code and
        /// for an exception, so the caller cannot tell an unsupported device from a failed call.
        /// </summary>
        public bool IsAutomaticVirtualizationSupported(int stage)
        {
            try
            {
                var result = _oemDbInterop.IsAutomaticVirtualizationSupportedForStage(stage);
                if (result == (uint)OemReturnCode.SUCCESS)
                {
                    return true;
                }
                else if (IsUnsupported(result))
                {
                    _log.Info($"IsAutomaticVirtualizationSupported failed: {CodeToString(result)}");
                }
                else
                {
                    _log.Error($"IsAutomaticVirtualizationSupported failed: {CodeToString(result)}");
                }
            }
            catch (Exception e)
            {
                _log.Error($"IsAutomaticVirtualizationSupported failed: {e}");
            }

            return false;
        }

        /// <summary>
        /// Devices or OEMs the library does not cover are expected outcomes and are logged at info
        /// level; every other code is logged as an error.
        /// </summary>
        private static bool IsUnsupported(uint code)
        {
            return code == (uint)OemReturnCode.UNSUPPORTED_DEVICE ||
                   code == (uint)OemReturnCode.UNSUPPORTED_OEM;
        }

        /// <summary>
        /// Gives log text only. Some names differ from the enum, for example NV_DATA_WRITE prints
        /// as NV_DATA_LOCKED, and a code outside the listed cases prints as "Invalid error code"
        /// followed by the number.
        /// </summary>
        private static string CodeToString(uint code)
        {
            switch (code)
            {
                case (uint)OemReturnCode.FETCH:
                    return "WMI_FETCH_FAILED";
                case (uint)OemReturnCode.GET_DB:
                    return "GET_DB_FAILED";
                case (uint)OemReturnCode.UNSUPPORTED_DEVICE:
                    return "UNSUPPORTED_DEVICE";
                case (uint)OemReturnCode.THREAD:
                    return "WMI_THREAD_FAILED";
                case (uint)OemReturnCode.PRIVILEGE:
                    return "ACQUIRE_PRIVILEGE_FAILED";
                case (uint)OemReturnCode.GET_FIRMWARE_TYPE:
                    return "GET_FIRMWARE_TYPE_FAILED";
                case (uint)OemReturnCode.NOT_UEFI:
                    return "NOT_UEFI_FIRMWARE";
                case (uint)OemReturnCode.NV_DATA_READ:
                    return "NV_DATA_READ_FAILED";
                case (uint)OemReturnCode.NV_DATA_WRITE:
                    return "NV_DATA_LOCKED";
                case (uint)OemReturnCode.V12N_READ:
                    return "V12N_READ_FAILED";
                case (uint)OemReturnCode.V12N_WRITE:
                    return "V12N_WRITE_FAILED";
                case (uint)OemReturnCode.UNSUPPORTED_OEM:
                    return "UNSUPPORTED_OEM";
                default:
                    return $"Invalid error code {code}";
            }
        }
    }
}
