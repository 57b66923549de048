using Xunit;

namespace MatchSolitaire.Tests
{
    public class BuildTests
    {
        [Fact]
        public void ProjectAssemblyLoads()
        {
            Assert.NotNull(typeof(NorreTo.Serialization.PortableBinary.PortableBinaryToken).Assembly);
        }
    }
}
