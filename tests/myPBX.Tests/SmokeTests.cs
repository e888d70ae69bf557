using Xunit;

namespace myPBX.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Trace()
        {
            var app = Ui.Run(() => new myPBXwrap.myPBXWrapperApplication());
            Assert.NotNull(app.mainForm);
        }
    }
}
