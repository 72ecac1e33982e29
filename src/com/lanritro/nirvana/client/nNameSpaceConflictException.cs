using System;

namespace com.lanritro.nirvana.client {
    /// <summary>
    /// Thrown when some form of conflict occurs within the nirvana name space.
    /// </summary>
    public class nNameSpaceConflictException : nBaseClientException {
        /// <summary>
        /// c'tor
        /// </summary>
        public nNameSpaceConflictException() :
            base("There is a conflict in the name space and the attempted operation failed") {
        }

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="message">an additional message</param>
        public nNameSpaceConflictException(String message)
            : base("There is a conflict in the name space and the attempted operation failed:" + message) {
        }
    }
}
