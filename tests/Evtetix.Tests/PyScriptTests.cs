using System;
using Evtetix.Cvb.PyScript;
using Xunit;

namespace Evtetix.Tests
{
    public class PyScriptTests
    {
        [Fact]
        public void OnlyMappedTypesBecomePythonObjects()
        {
            Assert.Throws<NotSupportedException>(() => PythonObject.Create(Guid.Empty));
            Assert.Throws<NotSupportedException>(() => PythonObject.Create<object>(5));
            using (var decoder = CodeReaderTests.NewDecoder())
                Assert.Throws<NotSupportedException>(() => PythonObject.Create(decoder));
            Assert.Throws<ArgumentOutOfRangeException>(() => PythonObject.MakeVoidTuple(-1));
        }
    }
}
