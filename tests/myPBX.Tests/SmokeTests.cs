using Xunit;

namespace myPBX.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Trace() { new pelvovo.Common.FileTrace("/tmp/x", false).Trace("a"); }
    }
}
