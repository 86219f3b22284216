/*
 * Implements ITelemetryBackend by forwarding each call unchanged to the matching TelemetryLib
 * import. A single instance is exposed through Instance, and the private constructor keeps code
 * outside the class from creating more. The public Module constructors use this instance, while
 * the internal ones accept any other backend.
 */
using System;

namespace Evtetix.Cvb.Telemetry
{
    internal sealed class TelemetryBackend : ITelemetryBackend
    {
        /// <summary>
        /// Shared by every module built through the public constructors.
        /// </summary>
        public static readonly TelemetryBackend Instance = new TelemetryBackend();

        private TelemetryBackend()
        { }
        public void GetModule(string name, string version, out IntPtr moduleHandle, out ModuleConfig config)
        {
            TelemetryLib.GetModule(name, version, out moduleHandle, out config);
        }
        public void CreateLog(IntPtr module, LogLevel level, out IntPtr handle)
        {
            TelemetryLib.CreateLog(module, level, out handle);
        }
        public void SendLog(IntPtr handle, string message)
        {
            TelemetryLib.SendLog(handle, message);
        }
        public void AttributeMapStore(IntPtr handle, Attribute[] attributes, UIntPtr count)
        {
            TelemetryLib.AttributeMapStore(handle, attributes, count);
        }
        public void ModuleStartSpan(IntPtr module, string name, out IntPtr span)
        {
            TelemetryLib.ModuleStartSpan(module, name, out span);
        }
        public void SpanEnd(IntPtr span, SpanStatus status, string statusMessage)
        {
            TelemetryLib.SpanEnd(span, status, statusMessage);
        }
    }
}
