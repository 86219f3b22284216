/*
 * Abstracts the native telemetry calls so Module, Log and Span can be given a backend through
 * their internal constructors; TelemetryBackend is the implementation that calls the native
 * library.
 */
using System;

namespace Evtetix.Cvb.Telemetry
{
    internal interface ITelemetryBackend
    {
        void GetModule(string name, string version, out IntPtr moduleHandle, out ModuleConfig config);
        void CreateLog(IntPtr moduleHandle, LogLevel level, out IntPtr handle);
        void SendLog(IntPtr logHandle, string message);
        void AttributeMapStore(IntPtr handle, Attribute[] attributes, UIntPtr count);
        void ModuleStartSpan(IntPtr module, string name, out IntPtr span);
        void SpanEnd(IntPtr span, SpanStatus status, string statusMessage);
    }
}
