using Obvovia.Phone.FileSystem;
using Xunit;

namespace Obvovia.Tests.Core
{
    public class PathTests
    {
        [Fact]
        public void CombineNormalizesSeparators()
        {
            Assert.Equal(Path.NormalizePath("a\\b\\c.txt"), Path.Combine("a/b", "c.txt"));
        }
    }
}
