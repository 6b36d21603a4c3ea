/*
 * Checks the static Path helpers against fixed inputs. The helpers cover normalizing, joining and
 * splitting paths, taking parents or prefixes, testing how two paths relate, picking file names
 * and extensions, and mapping extensions to content types both ways. Each test compares a helper's
 * answer to a literal, so the expected values here are the rules the rest of the program relies
 * on.
 */
using System.Linq;
using Obvovia.Phone.FileSystem;
using Xunit;

namespace Obvovia.Tests.Core
{
    /// <summary>
    /// Path: '/', '\' and '|' are separators and '\' is the one produced.
    /// </summary>
    public class PathTests
    {
        /// <summary>
        /// Null and empty both give the empty string, and outer blanks and separators are trimmed.
        /// An inner doubled separator stays doubled, so "a//b" becomes a, two backslashes, b.
        /// </summary>
        [Theory]
        [InlineData(null, "")]
        [InlineData("", "")]
        [InlineData(" /a/b| ", "a\\b")]
        [InlineData("a|b/c\\d", "a\\b\\c\\d")]
        [InlineData("\\\\a\\", "a")]
        [InlineData("a//b", "a\\\\b")]
        public void NormalizePathTrimsAndTurnsSeparators(string path, string expected)
        {
            Assert.Equal(expected, Path.NormalizePath(path));
        }

        [Fact]
        public void CombineJoinsThenNormalizes()
        {
            Assert.Equal("a\\b\\c.txt", Path.Combine("a/b", "c.txt"));
            Assert.Equal("x", Path.Combine("", "x"));
            Assert.Equal("a", Path.Combine("a", null));
        }

        /// <summary>
        /// The root, given as the empty string, splits into one empty segment rather than none.
        /// Separators at either end of other paths are dropped before splitting.
        /// </summary>
        [Fact]
        public void SplitPathGivesOneEmptySegmentForTheRoot()
        {
            Assert.Equal(new[] { "" }, Path.SplitPath(""));
            Assert.Equal(new[] { "a", "b" }, Path.SplitPath("/a/b/"));
        }

        [Theory]
        [InlineData("a/b/c", "a\\b")]
        [InlineData("a", "")]
        [InlineData("", "")]
        public void GetParentPath(string path, string expected)
        {
            Assert.Equal(expected, Path.GetParentPath(path));
        }

        /// <summary>
        /// Prefixes come shortest first, each joined with backslashes. A blank path yields no
        /// prefix at all, unlike SplitPath, which gives one empty segment for the root.
        /// </summary>
        [Fact]
        public void DecomposePathYieldsEachPrefix()
        {
            Assert.Equal(new[] { "a", "a\\b", "a\\b\\c" }, Path.DecomposePath("a/b/c").ToArray());
            Assert.Empty(Path.DecomposePath("  "));
        }

        /// <summary>
        /// The empty base is the root, so a one-segment path is directly below it, and the root
        /// counts as below itself. A path two levels down, or under another first segment, is not a
        /// subdirectory.
        /// </summary>
        [Theory]
        [InlineData("", "a", true)]
        [InlineData("a", "a/b", true)]
        [InlineData("a", "a/b/c", false)]
        [InlineData("a", "b/c", false)]
        [InlineData("", "", true)]
        public void IsSubDirectoryMeansExactlyOneLevelBelow(string baseDir, string sub, bool expected)
        {
            Assert.Equal(expected, Path.IsSubDirectory(baseDir, sub));
        }

        /// <summary>
        /// Matching is by whole segments, so "a" is not a parent of "ab". A path counts as its own
        /// parent, and a longer path is never the parent of a shorter one.
        /// </summary>
        [Theory]
        [InlineData("a/b", "a/b/c", true)]
        [InlineData("a/b", "a/b", true)]
        [InlineData("a/bc", "a/b", false)]
        [InlineData("a", "ab", false)]
        [InlineData("a/b/c", "a/b", false)]
        public void IsParentDirectoryComparesWholeSegments(string parent, string dir, bool expected)
        {
            Assert.Equal(expected, Path.IsParentDirectory(parent, dir));
        }

        [Fact]
        public void RemoveBaseDirectoryDropsTheFirstSegmentWithoutNormalizing()
        {
            Assert.Equal("b", Path.RemoveBaseDirectory("a/b"));
            // The leading separator makes the first segment empty, so only that empty segment is
            // dropped and both a and b remain.
            Assert.Equal("a\\b", Path.RemoveBaseDirectory("/a/b"));
        }

        [Fact]
        public void FileNames()
        {
            Assert.Equal("c.txt", Path.GetFileName("a/b/c.txt"));
            // Only the last extension is removed, so c.tar.gz keeps .tar. A name that is all
            // extension, like .bashrc, leaves the empty string.
            Assert.Equal("c.tar", Path.GetFileNameWithoutExtension("a\\c.tar.gz"));
            Assert.Equal("", Path.GetFileNameWithoutExtension(".bashrc"));
            Assert.Equal("noext", Path.GetFileNameWithoutExtension("noext"));
            Assert.True(Path.HasExtension("a.jpg"));
            Assert.False(Path.HasExtension("a"));
            Assert.False(Path.HasExtension(null));
        }

        [Fact]
        public void ContentTypes()
        {
            // Lookup trims blanks and ignores case but needs the leading dot, so "jpg", unknown
            // extensions and null all give null.
            Assert.Equal("image/jpeg", Path.GetContentTypeFromExtension(" .JPG "));
            Assert.Equal("application/pdf", Path.GetContentTypeFromExtension(".pdf"));
            Assert.Null(Path.GetContentTypeFromExtension("jpg"));
            Assert.Null(Path.GetContentTypeFromExtension(".xyz"));
            Assert.Null(Path.GetContentTypeFromExtension(null));
            Assert.Equal(".jpeg", Path.GetExtensionsFromContentType("IMAGE/JPEG").First());
            Assert.Equal(".docx", Path.GetExtensionsFromContentType("application/msword").First());
            Assert.Null(Path.GetExtensionsFromContentType("x/y"));
            // A file's ContentType comes from its own name's extension and is the empty string,
            // not null, when no type matches.
            Assert.Equal("image/png", new FileSystemFile { Name = "a.PNG" }.ContentType);
            Assert.Equal("", new FileSystemFile { Name = "a.xyz" }.ContentType);
        }
    }
}
