namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Entry point to the nirvana transaction functionality
    /// </summary>
    public class nTransactionFactory
    {
        /// <summary>
        /// Creates a new nTransaction object for the transaction
        /// </summary>
        /// <param name="attr">The nTransactionAttributes required to create a new transaction</param>
        /// <returns>A new nTransaction</returns>
        public static nTransaction create(nTransactionAttributes attr)
        {
            return new nTransaction(attr);
        }

        /// <summary>
        /// oldTXId is passed through with the attributes to the nTransaction constructor.
        /// </summary>
        public static nTransaction create(nTransactionAttributes attr, long oldTXId)
        {
            return new nTransaction(attr, oldTXId);
        }

        /// <summary>
        /// Returns the size of the publish buffer
        /// </summary>
        /// <returns>the current size of the publish buffer </returns>
        public static int getPublishBufferSize()
        {
            return sMyPubBuffer;
        }
        
        /// <summary>
        /// Set the publish buffering size for transactions this must be set before creating a transaction otherwise it has no effect
        /// </summary>
        /// <param name="size">The number of publishes to buffer if sync publish is set on a transaction</param>
        public static void setPublishBufferSize(int size)
        {
            // The value is read when a transaction is created, so changing it affects only
            // transactions created later.
            sMyPubBuffer = size;
        }
        
        /// <summary>
        /// Defaults to 1. This static value is shared by all transactions in the process.
        /// </summary>
        private static int sMyPubBuffer = 1;
    }
}
