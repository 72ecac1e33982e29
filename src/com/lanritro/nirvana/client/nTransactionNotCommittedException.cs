namespace com.lanritro.nirvana.client
{

    /**
     * We were expecting the transaction to be committed but it wasn't
     *
     */
    public class nTransactionNotCommittedException : nTransactionException
    {

        /// <summary>
        /// Thrown when start or end event IDs are read before a successful commit.
        /// </summary>
        public nTransactionNotCommittedException() : base("The transaction has not been committed")
        {

        }

        public nTransactionNotCommittedException(string message) : base("The transaction has not been comitted:" + message)
        {
        }
    }
}
