using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// A nIllegalStateException should be thrown when you try to access Kuantan methods in another thread after kuantan has issued a disconnect message to that thread.
    /// e.g. If you call addsubscriber in thread A and then disconnect in thread B (before the add subscriber returns), then you can get either a ClosedObjectException or a IllegalStateException.
    /// </summary>
    public class nIllegalStateException : nBaseClientException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public nIllegalStateException()
            : base("Illegal State Exception")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="msg">Message to be displayed</param>
        public nIllegalStateException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// .NET constructor
        /// </summary>
        /// <param name="msg">message to be displayed</param>
        /// <param name="innerException">the inner exception</param>
        public nIllegalStateException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }
    }
}
