namespace com.lanritro.nirvana.client {

    /**
     * The transaction has no events associated with it
     *
     */
    public class nTransactionNoEventsException : nTransactionException
    {

        /// <summary>
        /// Thrown when publish is handed an empty list; the single-event publish swallows it.
        /// </summary>
        public nTransactionNoEventsException() : base("No events to publish")
        {

        }

        public nTransactionNoEventsException(string message) : base("No events to publish:" + message)
        {
        }
    }
}
