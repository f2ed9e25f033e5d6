using Google.Draroro.Utils;
using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo
{
public class OemDb : IOemDb
{
  private static readonly Logger _log = Logger.ForEnclosingType();

  public OemDb(IOemDbInterop oemDbInterop)
  {
    _oemDbInterop = Require.NotNull(oemDbInterop);
  }

  public uint EnableVirtualization(int stage)
  {
    try
    {
      uint code = _oemDbInterop.EnableVirtualizationForStage(stage);
      if (IsUnsupported(code))
      {
        _log.Info($"EnableVirtualization failed: {CodeToString(code)}");
      }
      else
      {
        _log.Error($"EnableVirtualization failed: {CodeToString(code)}");
      }
      return code;
    }
    catch (System.Exception e)
    {
      _log.Error($"EnableVirtualization failed: {e}");
    }
    // Unknown Exception, return unknown error
    return (uint)OemDbErrorCodes.UNKNOWN_EXCEPTION;
  }

  public bool IsAutomaticVirtualizationSupported(int stage)
  {
    try
    {
      uint code = _oemDbInterop.IsAutomaticVirtualizationSupportedForStage(stage);
      if (code == (uint)OemDbErrorCodes.NO_ERROR)
      {
        return true;
      }
      else
      {
        if (IsUnsupported(code))
        {
          _log.Info($"IsAutomaticVirtualizationSupported failed: {CodeToString(code)}");
        }
        else
        {
          _log.Error($"IsAutomaticVirtualizationSupported failed: {CodeToString(code)}");
        }
      }
    }
    catch (System.Exception e)
    {
      _log.Error($"IsAutomaticVirtualizationSupported failed: {e}");
    }
    return false;
  }

  private static bool IsUnsupported(uint code)
  {
    return code == (uint)OemDbErrorCodes.UNSUPPORTED_DEVICE ||
           code == (uint)OemDbErrorCodes.UNSUPPORTED_OEM;
  }

  private static string CodeToString(uint code)
  {
    switch ((OemDbErrorCodes)code)
    {
      case OemDbErrorCodes.WMI_FETCH_FAILED:
        return "WMI_FETCH_FAILED";
      case OemDbErrorCodes.GET_DB_FAILED:
        return "GET_DB_FAILED";
      case OemDbErrorCodes.UNSUPPORTED_DEVICE:
        return "UNSUPPORTED_DEVICE";
      case OemDbErrorCodes.WMI_THREAD_FAILED:
        return "WMI_THREAD_FAILED";
      case OemDbErrorCodes.ACQUIRE_PRIVILEGE_FAILED:
        return "ACQUIRE_PRIVILEGE_FAILED";
      case OemDbErrorCodes.GET_FIRMWARE_TYPE_FAILED:
        return "GET_FIRMWARE_TYPE_FAILED";
      case OemDbErrorCodes.NOT_UEFI_FIRMWARE:
        return "NOT_UEFI_FIRMWARE";
      case OemDbErrorCodes.NV_DATA_READ_FAILED:
        return "NV_DATA_READ_FAILED";
      case OemDbErrorCodes.NV_DATA_LOCKED:
        return "NV_DATA_LOCKED";
      case OemDbErrorCodes.V12N_READ_FAILED:
        return "V12N_READ_FAILED";
      case OemDbErrorCodes.V12N_WRITE_FAILED:
        return "V12N_WRITE_FAILED";
      case OemDbErrorCodes.UNSUPPORTED_OEM:
        return "UNSUPPORTED_OEM";
      default:
        return string.Format("Invalid error code {0}", code);
    }
  }

  private readonly IOemDbInterop _oemDbInterop;
}
}
