using System;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// Whether an action was performed, plus an optional error. Success false means it was not
    /// performed (cancelled, dismissed); an error response still reports Success.
    /// </summary>
    public class AsyncResponse
    {
        public AsyncResponse(bool success)
        {
            Success = success;
        }

        public AsyncResponse(Exception error)
            : this(true)
        {
            Error = error;
        }

        public bool Success { get; private set; }

        public Exception Error { get; private set; }
    }

    /// <summary>
    /// An <see cref="AsyncResponse"/> that carries a result when it succeeds.
    /// </summary>
    public class AsyncResponse<T> : AsyncResponse
    {
        public AsyncResponse(T result)
            : base(true)
        {
            Result = result;
        }

        public AsyncResponse(bool success)
            : base(success)
        {
        }

        public AsyncResponse(Exception error)
            : base(error)
        {
        }

        public T Result { get; private set; }
    }
}
