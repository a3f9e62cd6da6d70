/*
 * Checks that Reverb id 3 is named Cave while ids 6 and -1 both give Unknown.
 */
using Xunit;

namespace ZaldeNix.Tests
{
    public class ReverbTests
    {
        [Fact]
        public void ReverbIdGivesItsNameAndUnknownOutsideTheSix()
        {
            Assert.Equal("Cave", new Reverb(3).Name);
            Assert.Equal("Unknown", new Reverb(6).Name);
            Assert.Equal("Unknown", new Reverb(-1).Name);
        }
    }
}
