/*
 * Declares two internal exception types that add nothing beyond System.Exception; each
 * parameterless constructor passes an empty message, and the others forward the message and inner
 * exception unchanged.
 */
using System;

namespace Intel.DSA.Rules.Models {
    internal class NoRstConfig : Exception {
        public NoRstConfig()
            : base(string.Empty) {
        }

        public NoRstConfig(string message)
            : base(message) {
        }

        public NoRstConfig(string message, Exception inner)
            : base(message, inner) {
        }
    }

    internal class MissingRstConfig : Exception {
        public MissingRstConfig()
            : base(string.Empty) {
        }

        public MissingRstConfig(string message)
            : base(message) {
        }

        public MissingRstConfig(string message, Exception inner)
            : base(message, inner) {
        }
    }
}
