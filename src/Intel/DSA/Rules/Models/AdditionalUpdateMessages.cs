/*
 * Declares three internal exception types with no members of their own; each forwards an optional
 * message and inner exception to System.Exception, so handlers can only tell these failures apart
 * by type.
 */
using System;

namespace Intel.DSA.Rules.Models {
    internal class ArcDetectionOutputNotFoundException : Exception {
        /// <summary>
        /// The parameterless constructors here pass an empty string rather than no message, so
        /// Message is empty instead of the framework's default text.
        /// </summary>
        public ArcDetectionOutputNotFoundException()
            : base(string.Empty) {
        }

        public ArcDetectionOutputNotFoundException(string message)
            : base(message) {
        }

        public ArcDetectionOutputNotFoundException(string message, Exception inner)
            : base(message, inner) {
        }
    }

    internal class ArcDetectionOutputDeserializationFailedException : Exception {
        public ArcDetectionOutputDeserializationFailedException()
            : base(string.Empty) {
        }

        public ArcDetectionOutputDeserializationFailedException(string message)
            : base(message) {
        }

        public ArcDetectionOutputDeserializationFailedException(string message, Exception inner)
            : base(message, inner) {
        }
    }

    internal class UnsupportedRebarMessageIdException : Exception {
        public UnsupportedRebarMessageIdException()
            : base(string.Empty) {
        }

        public UnsupportedRebarMessageIdException(string message)
            : base(message) {
        }

        public UnsupportedRebarMessageIdException(string message, Exception inner)
            : base(message, inner) {
        }
    }
}
