using System.Linq;
using PantheonApi.Common;
using Xunit;

namespace PantheonApi.Tests
{
    public class DataUtilsTests
    {
        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        [Fact]
        public void GetNewUid_PrefixesSiteIdToBase62DigitsOfARandomValue()
        {
            var first = DataUtils.GetNewUid(42);
            var second = DataUtils.GetNewUid(42);

            Assert.NotEqual(first, second);
            Assert.StartsWith("42", first);
            Assert.True(first.Length > 12);
            Assert.All(first.Substring(2), c => Assert.Contains(c, Digits));
        }
    }
}
