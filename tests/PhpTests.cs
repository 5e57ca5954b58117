using MineRia.Php;
using Xunit;

namespace MineRia.Tests
{
    public class PhpTests
    {
        [Fact]
        public void ExplodeHonoursTheThreeKindsOfLimit()
        {
            Assert.Equal(new[] { "a", "b", "c", "d" }, Strings.explode(",", "a,b,c,d"));
            Assert.Equal(new[] { "a", "b,c,d" }, Strings.explode(",", "a,b,c,d", 2));
            Assert.Equal(new[] { "a", "b" }, Strings.explode(",", "a,b,c,d", -2));
            Assert.Empty(Strings.explode(",", "a,b", -5));
        }
    }
}
