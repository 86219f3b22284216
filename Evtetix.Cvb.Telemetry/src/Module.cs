/*
 * Represents a named, versioned telemetry module whose configuration, fetched once from the
 * backend, decides whether spans and logs are produced. StartSpan and the Log methods check that
 * configuration first. When tracing or the level is off, they hand back shared disabled instances,
 * so callers use and dispose the result the same way in both cases. Enabled spans and logs are
 * created through Span.Create and Log.Create with this module's handle.
 */
using System;
using System.Runtime.CompilerServices;

using static Evtetix.Cvb.Telemetry.LogLevel;

namespace Evtetix.Cvb.Telemetry
{
    public sealed class Module : INativeHandle
    {
        private readonly ModuleConfig _config;
        private readonly ITelemetryBackend _backend;

        /// <summary>
        /// Only On enables tracing; UseGlobal and Off both leave it off here.
        /// </summary>
        public bool WouldTrace => _config.Tracing == Tracing.On;
        public bool WouldLog => _config.Logging == Logging.On;
        public LogLevel LogLevel => _config.LogLevel;

        /// <summary>
        /// Shared disabled instances; disposing them returns at once because they are not enabled.
        /// </summary>
        private static readonly Log DisabledLog = new Log(IntPtr.Zero, false, null);
        private static readonly Span DisabledSpan = new Span(IntPtr.Zero, false, null);

        #region INativeHandle / IDisposable

        private readonly Runtime.InteropServices.SafeCvbObjectHandle _handle;
        public event NativeHandleEventDelegate ObjectDisposing;
        public IntPtr Handle => _handle.NativeHandle;
        public bool IsDisposed => _handle.IsInvalid;
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handle.Dispose();
            }
        }
        ~Module() => Dispose(false);
        public void Dispose()
        {
            try
            {
                ObjectDisposing?.Invoke(this);
            }
            catch { }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Version.Parse throws on a string it cannot parse.
        /// </summary>
        public Module(string name, string version)
            : this(name, Version.Parse(version))
        {
        }
        public Module(string name, Version version)
            : this(name, version, TelemetryBackend.Instance)
        {
        }
        internal Module(string name, Version version, ITelemetryBackend backend)
        {
            // A zero handle means the native call failed, and it is reported through
            // ThrowLastError.
            backend.GetModule(name, version.ToString(), out IntPtr ptr, out _config);
            if (ptr == IntPtr.Zero)
            {
                Utilities.SystemInfo.ThrowLastError(true);
            }
            _backend = backend;
            _handle = new Runtime.InteropServices.SafeCvbObjectHandle(ptr);
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name when none is given.
        /// </summary>
        public Span StartSpan([CallerMemberName] string name = "")
        {
            if (!WouldTrace)
            {
                return DisabledSpan;
            }

            return Span.Create(this, name, _backend);
        }
        
        public void Log(LogLevel logLevel, string message)
        {
            // Disposing right away sends the log.
            LogExtended(logLevel).AddMessage(message).Dispose();
        }
        public void LogDebug(string message) => Log(Debug, message);
        public void LogInfo(string message) => Log(Info, message);
        public void LogWarning(string message) => Log(Warning, message);
        public void LogError(string message) => Log(Error, message);
        public void LogFatal(string message) => Log(Fatal, message);
        
        public Log LogExtended(LogLevel logLevel)
        {
            if (!WouldLogLevel(logLevel))
            {
                return DisabledLog;
            }

            return global::Evtetix.Cvb.Telemetry.Log.Create(this, logLevel, _backend);
        }
        public Log LogDebugExtended() => LogExtended(Debug);
        public Log LogInfoExtended() => LogExtended(Info);
        public Log LogWarningExtended() => LogExtended(Warning);
        public Log LogErrorExtended() => LogExtended(Error);
        public Log LogFatalExtended() => LogExtended(Fatal);
        
        internal bool WouldLogLevel(LogLevel level)
        {
            // Logs when the level is at or above the configured one: with Warning configured, Info
            // (1) is dropped and Error (3) is sent.
            return WouldLog && _config.LogLevel <= level;
        }
    }
}
