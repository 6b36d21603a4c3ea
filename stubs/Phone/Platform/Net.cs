// Stand-in for the phone's network stack (System.Net.Browser.WebRequestCreator) and network
// information (Microsoft.Phone.Net.NetworkInformation). Requests go to the local service
// replacements when the environment variable PHONE_SERVICES names their address.

namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        private static readonly IWebRequestCreate _clientHttp = new ClientHttpCreator();

        /// <summary>
        /// The client HTTP stack.
        /// </summary>
        public static IWebRequestCreate ClientHttp
        {
            get { return _clientHttp; }
        }

        /// <summary>
        /// With PHONE_SERVICES set (e.g. http://127.0.0.1:5080), the request goes to that address
        /// with the original path and query, and carries the original URL in X-Original-Url; unset,
        /// it goes to the original URL. Responses are buffered, as on the phone.
        /// </summary>
        private sealed class ClientHttpCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                string services = Environment.GetEnvironmentVariable("PHONE_SERVICES");
                HttpWebRequest request;
                if (string.IsNullOrEmpty(services))
                {
                    request = WebRequest.CreateHttp(uri);
                }
                else
                {
                    request = WebRequest.CreateHttp(services.TrimEnd('/') + uri.PathAndQuery);
                    request.Headers["X-Original-Url"] = uri.AbsoluteUri;
                }
                request.AllowReadStreamBuffering = true;
                return request;
            }
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211
    }

    public static class NetworkInterface
    {
        /// <summary>
        /// Always a connection (the machine's network).
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return NetworkInterfaceType.Wireless80211; }
        }
    }
}
