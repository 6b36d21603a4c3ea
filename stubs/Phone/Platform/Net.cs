// Stand-in for the phone's network stack (System.Net.Browser.WebRequestCreator) and network
// information (Microsoft.Phone.Net.NetworkInformation). Requests go to the local service
// replacements when the environment variable PHONE_SERVICES names their address. The host reads
// how many requests are waiting for their answer, to know when the app is idle.
using System.Diagnostics;
using System.Threading;

namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        private const string RequestActivity = "System.Net.Http.HttpRequestOut";

        private static readonly IWebRequestCreate _clientHttp = new ClientHttpCreator();
        private static readonly ActivityListener _requests = ListenToRequests();
        private static int _requestsInFlight;

        /// <summary>
        /// Host side: the HTTP requests sent and not yet answered.
        /// </summary>
        internal static int RequestsInFlight
        {
            get { return Volatile.Read(ref _requestsInFlight); }
        }

        /// <summary>
        /// Counts the requests through the activity that the HTTP stack starts for each one.
        /// </summary>
        private static ActivityListener ListenToRequests()
        {
            var listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
                ActivityStarted = activity =>
                {
                    if (activity.OperationName == RequestActivity)
                        Interlocked.Increment(ref _requestsInFlight);
                },
                ActivityStopped = activity =>
                {
                    if (activity.OperationName == RequestActivity)
                        Interlocked.Decrement(ref _requestsInFlight);
                }
            };
            ActivitySource.AddActivityListener(listener);
            return listener;
        }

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
