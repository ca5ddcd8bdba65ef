using rides.protocol;
using Xunit;

namespace Briteria.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void ResException_WithoutCode_KeepsTheOriginalException_AndWithCode_MakesAProtocolException()
        {
            var plain = new System.InvalidOperationException("boom");
            Assert.Same(plain, new ResException(plain).Exception);

            // With an error code set, Exception is built from that code instead of kept, so the
            // code must come back on it.
            var coded = new ResException { _dwec = ProtocolException.ErrorCodes.expiredSession };
            var ex = Assert.IsType<ProtocolException>(coded.Exception);
            Assert.Equal(ProtocolException.ErrorCodes.expiredSession, ex.errorCode);
        }
    }
}
