using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evtetix.Cvb.Telemetry;
using Xunit;

namespace Evtetix.Tests
{
    public class TelemetryTests
    {
        // Records what would go to the native library; the handles are stand-in image objects.
        private sealed class Backend : ITelemetryBackend
        {
            public ModuleConfig Config;
            public readonly List<string> Calls = new List<string>();

            public void GetModule(string name, string version, out IntPtr module, out ModuleConfig config) { module = NewHandle(); config = Config; }
            public void CreateLog(IntPtr module, LogLevel level, out IntPtr handle) { Calls.Add("log " + level); handle = NewHandle(); }
            public void SendLog(IntPtr log, string message) => Calls.Add("send " + message);
            public void ModuleStartSpan(IntPtr module, string name, out IntPtr span) { Calls.Add("span " + name); span = NewHandle(); }
            public void SpanEnd(IntPtr span, SpanStatus status, string message) => Calls.Add("end " + status + " " + message);
            public void AttributeMapStore(IntPtr log, Cvb.Telemetry.Attribute[] attributes, UIntPtr count)
            {
                foreach (var a in attributes)
                    Calls.Add(Marshal.PtrToStringAnsi(a.Name) + " " + a.Type + " " + (a.Type == AttributeType.String ? Marshal.PtrToStringAnsi(a.Data)
                        : a.Type == AttributeType.Bool ? Marshal.ReadByte(a.Data) : Marshal.ReadInt64(a.Data)));
            }
            private static IntPtr NewHandle() => ClassicImageTests.NewImage().ToIntPtr();
        }

        private static Module NewModule(Backend backend, Tracing tracing, Logging logging, LogLevel level)
        {
            backend.Config = new ModuleConfig { Tracing = tracing, Logging = logging, LogLevel = level };
            return new Module("test", new Version(1, 2), backend);
        }

        [Fact]
        public void OnlyLevelsAtOrAboveTheModuleLevelAreLogged()
        {
            var backend = new Backend();
            using (var module = NewModule(backend, Tracing.Off, Logging.On, LogLevel.Warning))
            {
                module.LogInfo("quiet");
                module.LogWarning("loud");
                using (module.LogErrorExtended().AddMessageLine("a").AddMessage("b")) { }
            }
            Assert.Equal(new[] { "log Warning", "send loud", "log Error", "send a" + Environment.NewLine + "b" }, backend.Calls);
            var off = new Backend();
            using (var module = NewModule(off, Tracing.Off, Logging.Off, LogLevel.Debug)) module.LogFatal("x");
            Assert.Empty(off.Calls);
        }

        [Fact]
        public void AttributesAreStoredWithTheirTypesBeforeTheMessageIsSent()
        {
            var backend = new Backend();
            using (var module = NewModule(backend, Tracing.Off, Logging.On, LogLevel.Debug))
            using (module.LogDebugExtended().AddAttribute("s", "text").AddAttribute("b", true).AddAttribute("n", -5L)) { }
            Assert.Equal(new[] { "log Debug", "s String text", "b Bool 1", "n Int64 -5", "send " }, backend.Calls);
        }

        [Fact]
        public void SpanStatusFollowsTheReturnedValue()
        {
            var backend = new Backend();
            using (var module = NewModule(backend, Tracing.On, Logging.Off, LogLevel.Debug))
            {
                using (var span = module.StartSpan("zero")) span.Return(0);
                using (var span = module.StartSpan("three")) span.Return(3);
                using (var span = module.StartSpan("bool")) span.ReturnBool(false);
                using (var span = module.StartSpan("raise")) Assert.Throws<TimeoutException>(() => span.Raise(new TimeoutException("late")));
            }
            Assert.Equal(new[] { "span zero", "end Ok ", "span three", "end Error ", "span bool", "end Error ", "span raise", "end Error late" }, backend.Calls);
        }
    }
}
