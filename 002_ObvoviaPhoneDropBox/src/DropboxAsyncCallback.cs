namespace Obvovia.Phone.DropBox
{
    /// <summary>
    /// Called once when a call that returns no data ends.
    /// </summary>
    public delegate void DropboxAsyncCallback(DropboxAsyncResult result);

    /// <summary>
    /// Called once when a call ends, with its value or its error.
    /// </summary>
    public delegate void DropboxAsyncCallback<T>(DropboxAsyncResult<T> result);
}
