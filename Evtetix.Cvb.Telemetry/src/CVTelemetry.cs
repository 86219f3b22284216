/*
 * Declares the interop types and native entry points of the CVTelemetry library. The structs and
 * enums mirror values passed across the boundary and use explicit numbers so they marshal as fixed
 * integers. TelemetryLib holds the DllImport declarations that TelemetryBackend forwards to.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Telemetry
{
    /// <summary>
    /// Sequential layout keeps Name, Type and Data in this order when an array of these is
    /// marshalled to AttributeMapStore.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Attribute
    {
        public IntPtr Name;
        public AttributeType Type;
        public IntPtr Data;
    }
    internal enum AttributeType
    {
        Undefined = 0,
        String = 1,
        Bool = 2,
        Int64 = 3,
        Double = 4
    }
    internal enum Logging
    {
        UseGlobal = 0,
        On = 1,
        Off = 2
    }
    internal enum Tracing
    {
        UseGlobal = 0,
        On = 1,
        Off = 2
    }
    internal struct ModuleConfig
    {
        public Tracing Tracing;
        public Logging Logging;
        public LogLevel LogLevel;
    }
    /// <summary>
    /// Values rise with severity, and Module.WouldLogLevel compares them numerically.
    /// </summary>
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Fatal = 4,
    }
    /// <summary>
    /// Unset is the status a span keeps if nothing sets one before it ends.
    /// </summary>
    internal enum SpanStatus
    {
        Unset = 0,
        Ok = 1,
        Error = 2
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Context
    {
        /// <summary>
        /// Marshalled inline as fixed arrays of 16 and 8 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] TraceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] SpanID;
    }

    internal static class TelemetryLib
    {
        private const string TELEMETRYLIB = "CVTelemetry";

        #region Context

        [DllImport(TELEMETRYLIB, CallingConvention = CallingConvention.Winapi, EntryPoint = "CVTPropagateContext")]
        public static extern void PropagateContext(ref Context context);
        #endregion

        #region Module
        /// <summary>
        /// Returns the module handle together with its tracing and logging configuration; name and
        /// version use the default ANSI string marshalling.
        /// </summary>
        [DllImport(TELEMETRYLIB, CallingConvention = CallingConvention.Winapi, EntryPoint = "CVTGetModule")]
        public static extern void GetModule(string name, string version, out IntPtr module, out ModuleConfig config);

        [DllImport(TELEMETRYLIB, CallingConvention = CallingConvention.Winapi, EntryPoint = "CVTModuleStartSpan")]
        public static extern void ModuleStartSpan(IntPtr module, string name, out IntPtr span);
        #endregion

        #region Span
        [DllImport(TELEMETRYLIB, CallingConvention = CallingConvention.Winapi, EntryPoint = "CVTSpanEnd")]
        public static extern void SpanEnd(IntPtr span, SpanStatus status, string statusMessage);
        #endregion

        #region AttributeMap
        [DllImport(TELEMETRYLIB, CallingConvention = CallingConvention.Winapi, EntryPoint = "CVTAttributeMapStore")]
        public static extern void AttributeMapStore(IntPtr attributeMap,
            [In] Attribute[] attributes, UIntPtr attributeCount);
        #endregion
        
        #region Log
        [DllImport(TELEMETRYLIB, CallingConvention = CallingConvention.Winapi, EntryPoint = "CVTCreateLog")]
        public static extern void CreateLog(IntPtr moduleHandle, LogLevel logLevel, out IntPtr log);

        /// <summary>
        /// Unlike the other string parameters, the message is marshalled as UTF-8.
        /// </summary>
        [DllImport(TELEMETRYLIB, CallingConvention = CallingConvention.Winapi, EntryPoint = "CVTSendLog")]
        public static extern void SendLog(IntPtr log, [MarshalAs(UnmanagedType.LPUTF8Str)] string message);
        #endregion
    }
}
