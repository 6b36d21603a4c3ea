/*
 * Checks that the selection manager groups items by base directory, drops a group when its last
 * item is removed, and raises SelectionChanged for each add, remove and clear.
 */
using System.Linq;
using Obvovia.Phone.FileExplorer;
using Xunit;

namespace Obvovia.Tests.FileExplorer
{
    public class FileSystemSelectionManagerTests
    {
        [Fact]
        public void Items_are_grouped_by_directory_and_an_emptied_group_is_dropped()
        {
            var fs = new MemoryFileSystem("docs/a.txt", "docs/sub", "pics/p.jpg");
            var selection = new FileSystemSelectionManager();
            int changes = 0;
            selection.SelectionChanged += (s, e) => changes++;

            selection.AddItem("docs", fs["docs/a.txt"]);
            selection.AddItem("docs", fs["docs/sub"]);
            selection.AddItem("pics", fs["pics/p.jpg"]);
            selection.RemoveItem("pics", fs["pics/p.jpg"]);

            var group = selection.Selection.Groups.Single();
            Assert.Equal("docs", group.BaseDirectory);
            // The folder comes before the file even though it was added after it.
            Assert.Equal(new[] { "sub", "a.txt" }, group.Items.Select(i => i.Name));
            // Three adds and one remove give 4 changes; Clear adds a fifth.
            Assert.Equal(4, changes);

            selection.Clear();

            Assert.Empty(selection.Selection.Groups);
            Assert.Equal(5, changes);
        }
    }
}
