using System;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// The outcome of an asynchronous operation that returns nothing. Error is null on success.
    /// </summary>
    public class AsyncResult
    {
        public AsyncResult()
        {
        }

        public AsyncResult(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }

    /// <summary>
    /// The outcome of an asynchronous operation that returns a value: either Result or Error.
    /// </summary>
    public class AsyncResult<T> : AsyncResult
    {
        private T _result;
        private Func<T> _getResult;

        public AsyncResult(T result)
        {
            _result = result;
        }

        public AsyncResult(Exception error)
            : base(error)
        {
        }

        /// <summary>
        /// The result is computed on the first read.
        /// </summary>
        public AsyncResult(Func<T> result)
        {
            _getResult = result;
        }

        public T Result
        {
            get
            {
                if (_getResult != null)
                {
                    _result = _getResult();
                    _getResult = null;
                }
                return _result;
            }
        }
    }
}
