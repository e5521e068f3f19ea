/*
 * Checks that DataValid.IsIPAddr accepts a dotted quad and rejects one with a fifth part.
 */
using AlleRel.Common;
using Xunit;

namespace AlleRel.Tests
{
    public class DataValidTests
    {
        [Fact]
        public void IsIPAddrTakesOnlyAWholeAddress()
        {
            Assert.True(DataValid.IsIPAddr("127.0.0.1"));
            Assert.False(DataValid.IsIPAddr("127.0.0.1.5"));
        }
    }
}
