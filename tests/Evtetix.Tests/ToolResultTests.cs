/*
 * Checks label formatting of numeric arrays and value-by-value comparison of arrays.
 */
using Evtetix.Cvb.SampleDatabase;
using Xunit;

namespace Evtetix.Tests
{
    public class ToolResultTests
    {
        [Fact]
        public void LabelsPrintInBracketsAndCompareByValue()
        {
            // "F0" rounds 1.4 to 1 and 2.6 to 3, and without explicit brackets the label is
            // wrapped in parentheses.
            Assert.Equal("(1; 3)", new[] { 1.4f, 2.6f }.ToLabelString("F0", "; "));
            Assert.Equal("[1|2|3]", new[] { 1, 2, 3 }.ToLabelString("|", '[', ']'));
            // Two nulls count as equal; null against an array, or arrays of different length, do
            // not.
            Assert.True(((float[])null).HasSameValues(null));
            Assert.False(new[] { 1f }.HasSameValues(null));
            Assert.False(new[] { 1f }.HasSameValues(new[] { 1f, 2f }));
            // NaN never compares equal to itself, so arrays holding NaN are not the same.
            Assert.False(new[] { float.NaN }.HasSameValues(new[] { float.NaN }));
        }
    }
}
