// Stand-in for the phone's background transfers (Microsoft.Phone.BackgroundTransfer): the app
// only takes requests off the service's queue, and puts none on it, so the queue is empty here.
using System;

namespace Microsoft.Phone.BackgroundTransfer
{
    public sealed class BackgroundTransferRequest
    {
    }

    public static class BackgroundTransferService
    {
        /// <summary>
        /// Takes the request off the queue: as on the phone, a request that is not on it (here,
        /// every one) is an error.
        /// </summary>
        public static void Remove(BackgroundTransferRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            throw new InvalidOperationException("The request is not in the transfer queue.");
        }
    }
}
