/*
 * An exception type that carries no message or extra data.
 */
using System;

namespace Obvovia.Phone.FileSystem {
    public class AuthenticationDeniedException : Exception {
        public AuthenticationDeniedException() : base() { }
    }
}
