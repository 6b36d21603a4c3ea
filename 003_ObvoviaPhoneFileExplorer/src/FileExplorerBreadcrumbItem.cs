/*
 * Holds the identifier, directory identifier and display name of one breadcrumb entry.
 */
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class FileExplorerBreadcrumbItem
    {
        public string Id { get; set; }

        public string DirectoryId { get; set; }

        public string Name { get; set; }
    }
}
