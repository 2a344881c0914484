using Xunit;
using VentityGlobals;

namespace VentityRuntime.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void StringManagerGivesIndexes()
        {
            var sm = new StringManager();
            Assert.Equal(1, sm.GetStringIndex("a"));
        }
    }
}
