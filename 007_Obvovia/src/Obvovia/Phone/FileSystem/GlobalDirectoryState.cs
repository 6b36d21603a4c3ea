/*
 * Four authentication states: not started, in progress, succeeded and failed.
 */
namespace Obvovia.Phone.FileSystem
{
    public enum GlobalDirectoryState
    {
        NotAuthenticated = 0,
        Authenticating = 1,
        Authenticated = 2,
        AuthenticationFailed = 3
    }
}
