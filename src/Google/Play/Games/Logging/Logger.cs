using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Google.Play.Games.Logging
{
    /// <summary>
    /// Tagged logger; each call joins its parts into one line and writes it to the trace
    /// listeners, so a host picks where the lines go.
    /// </summary>
    public sealed class Logger
    {
        private readonly string _tag;

        private Logger(string tag)
        {
            _tag = tag;
        }

        public static Logger ForTag(string tag)
        {
            return new Logger(tag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger ForEnclosingType()
        {
            return new Logger(new StackFrame(1).GetMethod()?.DeclaringType?.Name ?? "Unknown");
        }

        public void Debug(params object[] parts) => Write("DEBUG", parts);

        public void Info(params object[] parts) => Write("INFO", parts);

        public void Warn(params object[] parts) => Write("WARN", parts);

        public void Error(params object[] parts) => Write("ERROR", parts);

        public void Fatal(params object[] parts) => Write("FATAL", parts);

        private void Write(string level, object[] parts)
        {
            Trace.WriteLine($"{level} {_tag}: {string.Concat(parts.Select(p => p?.ToString()))}");
        }
    }
}
