/*
 * Checks telemetry modules: one test lets the native backend write spans and logs as JSON lines to
 * a file, and the others wrap the native backend in a recorder. The recorder overrides the module
 * configuration and logs each call. Through it the tests check level filtering, the Logging
 * switch, multi-line messages, and the order of log creation, attribute storage and sending. Each
 * test instance gets its own temp directory, removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Evtetix.Cvb.Telemetry;
using Xunit;

namespace Evtetix.Tests
{
    public class TelemetryTests : IDisposable
    {
        // Records the calls and hands them on to the native library, with the test's module configuration.
        private sealed class Backend : ITelemetryBackend
        {
            /// <summary>
            /// One shared native backend receives every call the recorder forwards.
            /// </summary>
            private static readonly ITelemetryBackend Native = TelemetryBackend.Instance;
            /// <summary>
            /// Replaces the configuration the native library would return, so each test chooses
            /// tracing, logging and level itself.
            /// </summary>
            public ModuleConfig Config;
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// The native module handle is kept, but its configuration is discarded in favour of
            /// Config.
            /// </summary>
            public void GetModule(string name, string version, out IntPtr module, out ModuleConfig config) { Native.GetModule(name, version, out module, out _); config = Config; }
            public void CreateLog(IntPtr module, LogLevel level, out IntPtr handle) { Calls.Add("log " + level); Native.CreateLog(module, level, out handle); }
            public void SendLog(IntPtr log, string message) { Calls.Add("send " + message); Native.SendLog(log, message); }
            public void ModuleStartSpan(IntPtr module, string name, out IntPtr span) => Native.ModuleStartSpan(module, name, out span);
            public void SpanEnd(IntPtr span, SpanStatus status, string message) => Native.SpanEnd(span, status, message);
            public void AttributeMapStore(IntPtr log, Cvb.Telemetry.Attribute[] attributes, UIntPtr count)
            {
                // Each attribute's name and value are read from unmanaged memory by type: strings
                // as ANSI text, booleans as one byte (so true shows as 1), and any other type as a
                // 64-bit integer, matching the Int64 attribute used here.
                foreach (var a in attributes)
                    Calls.Add(Marshal.PtrToStringAnsi(a.Name) + " " + a.Type + " " + (a.Type == AttributeType.String ? Marshal.PtrToStringAnsi(a.Data)
                        : a.Type == AttributeType.Bool ? Marshal.ReadByte(a.Data) : Marshal.ReadInt64(a.Data)));
                Native.AttributeMapStore(log, attributes, count);
            }
        }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public TelemetryTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private static Module NewModule(Backend backend, Tracing tracing, Logging logging, LogLevel level)
        {
            // The configuration is stored on the backend first; GetModule hands it out in place of
            // the native one.
            backend.Config = new ModuleConfig { Tracing = tracing, Logging = logging, LogLevel = level };
            return new Module("test", new Version(1, 2), backend);
        }

        [Fact]
        public void FinishedSpanAndSentLogAreWrittenToTheTelemetryFile()
        {
            string path = Path.Combine(_dir, "telemetry.jsonl");
            // The test relies on this variable to send the native backend's output to the temp
            // file; the finally block clears it again.
            Environment.SetEnvironmentVariable("CVTELEMETRY_FILE", path);
            try
            {
                using (var module = new Module("camera", "1.2.3"))
                using (var span = module.StartSpan("grab").AddAttribute("frames", 3L).AddAttribute("exposure", 1.5))
                {
                    // The log is disposed while the span is still open, so its line comes first
                    // and refers to that span.
                    module.LogWarningExtended().AddAttribute("ok", false).AddMessage("too \"dark\"").Dispose();
                    span.Return(3);
                }
            }
            finally { Environment.SetEnvironmentVariable("CVTELEMETRY_FILE", null); }
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("{\"kind\":\"log\",\"module\":\"camera\",\"version\":\"1.2.3\",\"level\":\"Warning\"", lines[0]);
            // Quotes inside the message must be escaped in the JSON text.
            Assert.EndsWith("\"message\":\"too \\\"dark\\\"\",\"attributes\":{\"ok\":false}}", lines[0]);
            Assert.StartsWith("{\"kind\":\"span\",\"module\":\"camera\",\"version\":\"1.2.3\",\"name\":\"grab\"", lines[1]);
            Assert.EndsWith("\"status\":\"Error\",\"message\":\"\",\"attributes\":{\"frames\":3,\"exposure\":1.5}}", lines[1]);
            // the log names the span open while it was sent
            var ids = new Regex("\"span\":\"([0-9a-f]{16})\"");
            // Both lines carry a 16-hex-digit span id, and the log's id must equal the span's.
            Assert.Equal(ids.Match(lines[1]).Groups[1].Value, ids.Match(lines[0]).Groups[1].Value);
        }

        [Fact]
        public void OnlyLevelsAtOrAboveTheModuleLevelAreLogged()
        {
            var backend = new Backend();
            using (var module = NewModule(backend, Tracing.Off, Logging.On, LogLevel.Warning))
            {
                // Info is below the module's Warning level, so no log is created and nothing is
                // recorded.
                module.LogInfo("quiet");
                module.LogWarning("loud");
                // AddMessageLine ends its text with Environment.NewLine; the log is sent when the
                // using block disposes it.
                using (module.LogErrorExtended().AddMessageLine("a").AddMessage("b")) { }
            }
            Assert.Equal(new[] { "log Warning", "send loud", "log Error", "send a" + Environment.NewLine + "b" }, backend.Calls);
            var off = new Backend();
            // With Logging off, even Fatal at a Debug threshold makes no backend call.
            using (var module = NewModule(off, Tracing.Off, Logging.Off, LogLevel.Debug)) module.LogFatal("x");
            Assert.Empty(off.Calls);
        }

        [Fact]
        public void AttributesAreStoredWithTheirTypesBeforeTheMessageIsSent()
        {
            var backend = new Backend();
            using (var module = NewModule(backend, Tracing.Off, Logging.On, LogLevel.Debug))
            using (module.LogDebugExtended().AddAttribute("s", "text").AddAttribute("b", true).AddAttribute("n", -5L)) { }
            // The attributes are stored after the log is created and before it is sent; with no
            // message added, an empty message is sent.
            Assert.Equal(new[] { "log Debug", "s String text", "b Bool 1", "n Int64 -5", "send " }, backend.Calls);
        }
    }
}
