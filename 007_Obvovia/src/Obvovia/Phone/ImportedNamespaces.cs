// A namespace that a file of the app imports without taking anything from it: the Drive file
// system imports C1.Phone.FileExplorer. It is declared here, empty, so that the import resolves.
namespace C1.Phone.FileExplorer
{
}
