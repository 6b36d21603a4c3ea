// Stand-in for the phone platform's System.Net.HttpUtility (URL encoding of query values).
namespace System.Net
{
    public static class HttpUtility
    {
        /// <summary>
        /// Form-encodes a value: a space becomes "+", other reserved characters "%XX". Null stays
        /// null.
        /// </summary>
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}
