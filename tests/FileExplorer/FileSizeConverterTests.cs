/*
 * Checks how the size converter turns a byte count into text for a string target, and that any
 * other target gets the value back, or zero for null.
 */
using System.Globalization;
using Obvovia.Phone.FileExplorer;
using Xunit;

namespace Obvovia.Tests.FileExplorer
{
    public class FileSizeConverterTests
    {
        /// <summary>
        /// Null counts as 0 bytes, 1023 stays in bytes and 1536 is 1.5 × 1024. Two times 1024 to
        /// the fourth power still shows in GB, as 2,048 GB, so GB is the largest unit.
        /// </summary>
        [Theory]
        [InlineData(null, "0 bytes")]
        [InlineData(1023L, "1023 bytes")]
        [InlineData(1536L, "1.50 KB")]
        [InlineData(3L * 1024 * 1024, "3.00 MB")]
        [InlineData(2L * 1024 * 1024 * 1024 * 1024, "2,048.00 GB")]
        public void A_size_shows_in_the_largest_unit_below_it(object size, string text)
        {
            // Sets the invariant culture so the expected texts hold on any machine: "." as the
            // decimal point and "," as the thousands separator.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal(text, new FileSizeConverter().Convert(size, typeof(string), null, null));
        }

        [Fact]
        public void Other_targets_get_the_value_or_zero()
        {
            var converter = new FileSizeConverter();

            Assert.Equal(5L, converter.Convert(5L, typeof(object), null, null));
            // Null for a non-string target comes back as the int 0, not a long, so it is compared
            // with 0 rather than 0L.
            Assert.Equal(0, converter.Convert(null, typeof(object), null, null));
        }
    }
}
