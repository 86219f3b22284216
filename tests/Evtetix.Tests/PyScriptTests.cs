/*
 * Checks the embedded Python bridge: importing a module written at run time, calling its function
 * from several threads at once, evaluating expressions, converting results to .NET types, and
 * turning Python errors into CvbException. Each test instance gets its own temp directory, created
 * in the constructor and deleted recursively in Dispose. The scripting test adds that directory to
 * the interpreter's sys.path before importing from it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Evtetix.Cvb;
using Evtetix.Cvb.PyScript;
using Xunit;

namespace Evtetix.Tests
{
    public class PyScriptTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public PyScriptTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void ScriptWrittenByTheTestComputesFromItsArgumentsOnSeveralThreads()
        {
            // A fresh module name each run keeps Python's module cache from returning a module of
            // the same name imported earlier in the process.
            string module = "evtetix_" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(_dir, module + ".py"), "def measure(a, b, name):\n    return (a * b, name.upper() + '!', a / b)\n");
            var context = Context.CreateOrGet();
            context.AppendSysPath(_dir);
            var measure = context.Import(module).GetAttribute("measure");
            // Parallel.For's upper bound is exclusive, so i runs 1 to 8 on pool threads against
            // one shared function object; for i = 3 the tuple is (12, "ABC!", 0.75).
            Parallel.For(1, 9, i =>
            {
                var result = measure.Run(PythonObject.MakeTuple((long)i, 4L, "abc"));
                Assert.Equal(3, result.ElementCount);
                Assert.Equal(i * 4L, result.GetElement(0).As<long>());
                Assert.Equal("ABC!", result.GetElement(1).As<string>());
                Assert.Equal(i / 4.0, result.GetElement(2).As<double>());
            });
            // Eval of an assignment stores "side" in the context's namespace, where GetItem and
            // later Eval calls can read it.
            context.Eval("side = 6 * 7");
            Assert.Equal(42, context.GetItem("side").As<int>());
            Assert.True(context.Eval("side > 40").As<bool>());
            Assert.Equal(2.5m, context.Eval("2.5").As<decimal>());
        }

        [Fact]
        public void ContextDisposedByTheCallerIsCreatedAnew()
        {
            // Disposing the context that CreateOrGet hands out must not break the next
            // CreateOrGet, which has to return a working context.
            Context.CreateOrGet().Dispose();
            Assert.Equal(42L, Context.CreateOrGet().Eval("6 * 7").As<long>());
        }

        [Fact]
        public void PythonExceptionsBecomeCvbExceptions()
        {
            var context = Context.CreateOrGet();
            Assert.Contains("ZeroDivisionError", Assert.Throws<CvbException>(() => context.Eval("1 / 0")).Message);
            Assert.Contains("ModuleNotFoundError", Assert.Throws<CvbException>(() => context.Import("evtetix_missing_module")).Message);
            // Index 2 is one past the end of the two-element tuple, so the failure is expected to
            // be reported as a CvbException too.
            Assert.Throws<CvbException>(() => context.Eval("(1, 2)").GetElement(2));
        }
    }
}
