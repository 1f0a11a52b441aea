using Xunit;

namespace IDGForNDBG.Tests
{
    public class ExtendMethdTests
    {
        [Fact]
        public void ToDoubleAndToDecimal_RoundNegativeValuesToo()
        {
            Assert.Equal(2.35, 2.346.ToDouble(2));
            // The sign is kept: -2.346 becomes -2.35, not 2.35.
            Assert.Equal(-2.35, (-2.346).ToDouble(2));
            Assert.Equal(-2.35m, "-2.346".ToDecimal(2));
        }
    }
}
