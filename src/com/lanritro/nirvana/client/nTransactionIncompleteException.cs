namespace com.lanritro.nirvana.client
{
    /**
     * The transaction is not an accurate representation of the one on the realm
     *
     */
    public class nTransactionIncompleteException : nTransactionException
    {

        /// <summary>
        /// Thrown by status queries made before anything has been sent to the server.
        /// </summary>
        public nTransactionIncompleteException() : base("The transaction has not been constructed with the server")
        {

        }


        public nTransactionIncompleteException(string message) : base(message)
        {
        }
    }
}
