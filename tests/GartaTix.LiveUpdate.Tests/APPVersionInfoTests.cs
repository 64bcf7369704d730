using GartaTix.LiveUpdate.Business;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GartaTix.LiveUpdate.Tests
{
    public class APPVersionInfoTests
    {
        [Fact]
        public void CompareReturnsOneWhenTheFirstIsOlder()
        {
            // 1 means the first argument is older, the reverse of the usual compare order.
            Assert.Equal(1, APPVersionInfo.Compare(new APPVersionInfo("1.0.0.1"), new APPVersionInfo("1.0.0.2")));
            Assert.Equal(0, APPVersionInfo.Compare(new APPVersionInfo("1.2.3.4"), new APPVersionInfo("1.2.3.4")));
            Assert.Equal(-1, APPVersionInfo.Compare(new APPVersionInfo("1.1.0.0"), new APPVersionInfo("1.0.99.99")));
            // Parts compare as whole numbers from the left; a large later part never outweighs an
            // earlier one.
            Assert.Equal(1, APPVersionInfo.Compare(new APPVersionInfo("1.0.0.100"), new APPVersionInfo("1.0.1.0")));
            Assert.Equal(1, APPVersionInfo.Compare(new APPVersionInfo("1.0.250.0"), new APPVersionInfo("1.2.0.0")));
        }

        [Fact]
        public void EqualsComparesTheFourParts()
        {
            Assert.True(new APPVersionInfo("1.2.3.4").Equals(new APPVersionInfo("1.2.3.4")));
            Assert.False(new APPVersionInfo("1.0.100.0").Equals(new APPVersionInfo("1.1.0.0")));
        }
    }
}
