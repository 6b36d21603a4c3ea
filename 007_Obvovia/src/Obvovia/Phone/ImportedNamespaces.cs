// Namespaces that files of the app import without taking anything from them: the Drive folder
// view model imports Obvovia.Phone.Google.Resources and the Drive file system imports
// C1.Phone.FileExplorer. They are declared here, empty, so that those imports resolve.
namespace Obvovia.Phone.Google.Resources
{
}

namespace C1.Phone.FileExplorer
{
}
