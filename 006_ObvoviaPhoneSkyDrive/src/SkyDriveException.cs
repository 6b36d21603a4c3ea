namespace Obvovia.Phone.SkyDrive
{
    using System;

    /// <summary>
    /// Every failure of a SkyDriveClient call. Error is always set: the service's error, or for
    /// any other exception one without a code that carries its message.
    /// </summary>
    public class SkyDriveException : Exception
    {
        public SkyDriveException(Error error)
            : base(error.Message)
        {
            Error = error;
        }

        public SkyDriveException(Exception exception)
            : base(exception.Message, exception)
        {
            Error = new Error() { Message = exception.Message };
        }

        public Error Error { get; private set; }
    }
}
