using System;
using Microsoft.MobileDevices.TuxNet;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    public class TuxNetTests
    {
        [Fact]
        public void StringToTestTypeAcceptsEveryType()
        {
            foreach (TestType type in Enum.GetValues(typeof(TestType)))
                Assert.Equal(type, TestCaseAttribute.StringToTestType(type.ToString().ToUpper()));
            Assert.Throws<ArgumentException>(() => TestCaseAttribute.StringToTestType("Nightly"));
        }
    }
}
