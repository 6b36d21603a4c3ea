/*
 * An exception type that carries only the caller's message text.
 */
using System;

namespace Obvovia.Phone.FileSystem {
    public class DuplicatedFileException : Exception {
        public DuplicatedFileException(string message) : base(message) {
        }
    }
}
