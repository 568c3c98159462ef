using InstantApp.Views;
using Xunit;

namespace InstantApp.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void WithoutSavedEventStartOpensListEvent()
        {
            Phone.Start();

            Assert.True(Phone.WaitFor("== ListEvent"), Phone.Screen);
            Assert.IsType<ListEvent>(Phone.Page);
        }
    }
}
