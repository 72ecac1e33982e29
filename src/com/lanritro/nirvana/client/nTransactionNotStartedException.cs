namespace com.lanritro.nirvana.client
{
    /**
     * We attempted to operate on a transaction that had not been started
     *
     */
    public class nTransactionNotStartedException : nTransactionException
    {

        /// <summary>
        /// Thrown on commit or abort when nothing was ever published and no events are held.
        /// </summary>
        public nTransactionNotStartedException() : base("The transaction has not been started")
        {

        }

        public nTransactionNotStartedException(string message) : base("The transaction has not been started:" + message)
        {
        }
    }
}
