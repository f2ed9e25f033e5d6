/*
 * Routes log messages from the native library into the managed logger. The static constructor
 * builds one callback that forwards each message at its matching severity and registers it with
 * the native side; EnsureLogCallbackInitialized exists only so other classes can trigger that
 * constructor. Tests can register a different callback that receives the severity as a number.
 */
using System;
using System.Runtime.InteropServices;

using Google.Play.Games.Logging;

namespace Google.Draroro.HardwareInfo.HardwareInfoSourceNative {
  public static class LoggerCpp {
    /// <summary>
    /// Order matters: the native side passes severity as a number, so Debug is 0 through Fatal 4.
    /// </summary>
    internal enum LogSeverity {
      Debug,
      Info,
      Warn,
      Error,
      Fatal,
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void LogCallback(LogSeverity severity, [MarshalAs(UnmanagedType.LPStr)] string log);

    private const string DllFileName = "HardwareInfoSourceNative.dll";
    private static readonly Logger _log;
    /// <summary>
    /// Kept in a static field for the same reason as _logCallback: the native side holds only a
    /// pointer to the delegate.
    /// </summary>
    private static LogCallback _testLogCallback;
    // Make sure the log callback isn't garbage collected since it won't be pinned.
    private static readonly LogCallback _logCallback;

    static LoggerCpp() {
      _log = Logger.ForEnclosingType();

      _logCallback = new LogCallback((severity, log) => {
        switch (severity) {
          case LogSeverity.Debug:
            _log.Debug($"{log}");
            break;
          case LogSeverity.Info:
            _log.Info($"{log}");
            break;
          case LogSeverity.Warn:
            _log.Warn($"{log}");
            break;
          case LogSeverity.Error:
            _log.Error($"{log}");
            break;
          case LogSeverity.Fatal:
            _log.Fatal($"{log}");
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(severity), severity, null);
        }
      });

      NativeMethods.SetLogCallback(_logCallback);
    }

    public static void EnsureLogCallbackInitialized() {
      // Nothing to do here, this is just to ensure that the static constructor is called.
    }

    public static void LogTest() {
      NativeMethods.LogTest();
    }

    public static void SetLogCallbackForTests(Action<int, string> logCallback) {
      // Severity reaches the test action as its number, 0 for Debug up to 4 for Fatal.
      _testLogCallback = new LogCallback((severity, log) => logCallback((int)severity, log));
      NativeMethods.SetLogCallback(_testLogCallback);
    }

    // Native functions
    private static class NativeMethods {
      [DllImport(DllFileName, EntryPoint = "LogTest", CallingConvention = CallingConvention.Cdecl)]
      public static extern void LogTest();

      [DllImport(DllFileName, EntryPoint = "SetLogCallback", CallingConvention = CallingConvention.Cdecl)]
      public static extern void SetLogCallback(LogCallback logCallback);
    }
  }
}
