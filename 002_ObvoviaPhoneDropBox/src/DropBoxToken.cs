namespace Obvovia.Phone.DropBox
{
    /// <summary>
    /// An OAuth 1.0 token and its secret: the app's consumer key, a request token or an access
    /// token.
    /// </summary>
    public class DropBoxToken
    {
        public string Token { get; set; }

        public string Secret { get; set; }
    }
}
