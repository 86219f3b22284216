/*
 * Checks that CVC_ERROR leaves 0 unchanged and turns the timeout code into a negative flagged
 * value, from which CVC_ERROR_FROM_HRES gets back 4.
 */
using Xunit;

namespace Evtetix.Tests
{
    public class ErrorCodeTests
    {
        [Fact]
        public void ErrorCodesAreFlaggedAndUnflagged()
        {
            Assert.Equal(0, global::Cvb.Error.CVC_ERROR(0));
            int flagged = global::Cvb.Error.CVC_ERROR((int)global::Cvb.Error.CVC_ERROR_CODES.CVC_E_TIMEOUT);
            Assert.True(flagged < 0);
            Assert.Equal(4, global::Cvb.Error.CVC_ERROR_FROM_HRES(flagged));
        }
    }
}
