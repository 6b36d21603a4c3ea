/*
 * Tests which actions the explorer's action manager offers for a selection, and what Open and
 * Delete do against an in-memory file system and an app service double. Each test selects items
 * through the selection manager with a short spec, finds the action by its display name and runs
 * it on an inline dispatcher. It reads the response from the completion callback. The shared
 * selection, currency and file system let a test read back the current directory, the remaining
 * items and what stays selected.
 */
using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;
using Xunit;

namespace Obvovia.Tests.FileExplorer
{
    public class FileSystemActionManagerTests
    {
        /// <summary>
        /// docs holds two files and two subfolders, and pics holds one photo; a name with an
        /// extension becomes a file.
        /// </summary>
        private readonly MemoryFileSystem _fs = new MemoryFileSystem("docs", "docs/a.txt", "docs/b.txt", "docs/sub", "docs/sub2", "pics", "pics/p.jpg");
        /// <summary>
        /// Only text/plain is set as openable; the theory below expects Open for a.txt but not for
        /// p.jpg.
        /// </summary>
        private readonly AppServiceDouble _app = new AppServiceDouble { OpenableContentType = "text/plain" };
        private readonly FileSystemSelectionManager _selection = new FileSystemSelectionManager();
        private readonly FileSystemCurrency _currency;
        private readonly FileSystemActionManager _manager;

        public FileSystemActionManagerTests()
        {
            _currency = new FileSystemCurrency(_fs);
            _manager = new FileSystemActionManager(_app, _currency, _fs, null, _selection);
        }

        /// <summary>
        /// Selects the items of "dir:name,name;dir:name" through the selection manager; "dir:"
        /// alone is the folder itself (one group without items).
        /// </summary>
        private FileSystemActionContext Select(string spec)
        {
            // Adds to the manager's own Selection, so the returned context is the object the
            // manager empties or keeps after a delete.
            var context = _selection.Selection;
            foreach (var group in spec.Split(';'))
            {
                var dir = group.Split(':')[0];
                var names = group.Split(':')[1];
                // An empty name list, as in "docs:", adds a group with no items, which stands for
                // the folder itself. The Where below then skips the one empty name that Split
                // returns.
                if (names == "")
                    context.Groups.Add(new FileSystemActionContextGroup { BaseDirectory = dir });
                foreach (var name in names.Split(',').Where(n => n != ""))
                    _selection.AddItem(dir, _fs[dir + "/" + name]);
            }
            return context;
        }

        private AsyncResponse Run(string actionName, string spec)
        {
            AsyncResponse response = null;
            // Actions are asked for with docs as the current directory; Single fails the test if
            // the name is missing or repeated.
            var action = _manager.GetActions(Select(spec), "docs").Single(a => a.DisplayName == actionName);
            action.ExecuteAction(new InlineDispatcher(), _app, r => response = r);
            return response;
        }

        /// <summary>
        /// Several items of one kind get only Delete, while mixed selections get no actions at all:
        /// a file with a folder, or items from two folders.
        /// </summary>
        [Theory]
        [InlineData("docs:", "Refresh")]
        [InlineData("docs:sub", "Open,Delete")]
        [InlineData("docs:a.txt", "Open,Delete")]
        [InlineData("pics:p.jpg", "Delete")]
        [InlineData("docs:a.txt,b.txt", "Delete")]
        [InlineData("docs:sub,sub2", "Delete")]
        [InlineData("docs:a.txt,sub", "")]
        [InlineData("docs:a.txt;pics:p.jpg", "")]
        public void A_selection_gets_the_actions_its_items_allow(string spec, string expected)
        {
            var actions = _manager.GetActions(Select(spec), "docs");

            Assert.Equal(expected, string.Join(",", actions.Select(a => a.DisplayName)));
        }

        [Fact]
        public void Opening_a_directory_makes_it_current()
        {
            Assert.True(Run("Open", "docs:sub").Success);

            // The new current directory is the backslash-joined path, though the spec used a colon
            // and the file system a slash.
            Assert.Equal(@"docs\sub", _currency.GetCurrentDirectory());
        }

        [Fact]
        public void Opening_a_file_hands_it_to_the_phone()
        {
            Run("Open", "docs:a.txt");

            Assert.Equal(new[] { @"docs\a.txt" }, _app.OpenedFiles);
        }

        [Fact]
        public void A_trial_user_is_asked_to_buy_and_nothing_is_deleted()
        {
            _app.IsTrial = true;

            Run("Delete", "docs:a.txt");

            // The buy question replaces the delete confirmation: it is the only question asked,
            // the buy flow runs once and the file stays.
            Assert.Equal(new[] { GlobalResources.BuyApplicationQuestion }, _app.Questions);
            Assert.Equal(1, _app.BuyAppCalls);
            Assert.True(_fs.Items.ContainsKey(@"docs\a.txt"));
        }

        [Fact]
        public void A_paid_user_deletes_the_selected_files_after_confirming()
        {
            var response = Run("Delete", "docs:a.txt,b.txt");

            Assert.True(response.Success);
            // The confirmation for two files puts the count into the question, and after a full
            // success the selection is emptied.
            Assert.Equal(new[] { "Do you want to delete the files 2?" }, _app.Questions);
            Assert.False(_fs.Items.ContainsKey(@"docs\a.txt") || _fs.Items.ContainsKey(@"docs\b.txt"));
            Assert.Empty(_selection.Selection.Groups);
        }

        [Fact]
        public void A_declined_question_deletes_nothing()
        {
            // Answering the confirmation with Cancel makes the response fail and leaves the folder
            // in place.
            _app.Answer = System.Windows.MessageBoxResult.Cancel;

            Assert.False(Run("Delete", "docs:sub").Success);
            Assert.True(_fs.Items.ContainsKey(@"docs\sub"));
        }

        [Fact]
        public void Without_network_the_action_fails_and_says_so()
        {
            // The network check comes first: its error is shown, no question is asked and nothing
            // is deleted.
            _app.NetworkAvailable = false;

            Assert.False(Run("Delete", "docs:a.txt").Success);

            Assert.Equal(new[] { GlobalResources.NetworkUnavailableMessage }, _app.Errors);
            Assert.Empty(_app.Questions);
            Assert.True(_fs.Items.ContainsKey(@"docs\a.txt"));
        }

        [Theory]
        [InlineData("docs:a.txt,b.txt", "An error occurred while deleting 2 files: cannot delete docs\\a.txt, cannot delete docs\\b.txt")]
        [InlineData("docs:sub,sub2", "An error occurred while deleting 2 folders: cannot delete docs\\sub, cannot delete docs\\sub2")]
        public void Failed_deletes_are_reported_and_stay_selected(string spec, string message)
        {
            // Marks every path broken, so each delete fails with "cannot delete" and its path.
            foreach (var path in _fs.Items.Keys)
                _fs.Broken.Add(path);

            var response = Run("Delete", spec);

            // The failures come back together as an AggregateException, and a single message lists
            // each path.
            Assert.IsType<AggregateException>(response.Error);
            Assert.Equal(new[] { message }, _app.Errors);
            // Failed items stay selected, one for each comma-separated name in the spec.
            Assert.Equal(spec.Split(',').Length, _selection.Selection.Items.Count());
        }

        [Theory]
        [InlineData("docs:a.txt", "An error occurred while deleting one file: cannot delete docs\\a.txt")]
        [InlineData("docs:sub", "An error occurred while deleting one folder: cannot delete docs\\sub")]
        public void A_single_failed_delete_shows_its_error_in_the_message(string spec, string message)
        {
            // With one item the message says "one file" or "one folder" instead of giving a count.
            _fs.Broken.UnionWith(_fs.Items.Keys);

            Run("Delete", spec);

            Assert.Equal(new[] { message }, _app.Errors);
        }
    }
}
