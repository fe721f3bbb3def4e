/*
 * Checks that the next RST version raises the last field given, so a bare 19 becomes 20.0 while
 * 19.1 becomes 19.2.
 */
using System;
using Intel.DSA.Rules.Controllers.Detection;
using Xunit;

namespace Intel.DSA.Rules.Tests
{
    public class RstVersionControllerTests
    {
        [Theory]
        [InlineData("19", "20.0")]
        [InlineData("19.1", "19.2")]
        public void NextVersionMovesTheLastGivenField(string configVersion, string expected)
        {
            Assert.Equal(new Version(expected), RstVersionController.GetNextRstVersion(configVersion));
        }
    }
}
