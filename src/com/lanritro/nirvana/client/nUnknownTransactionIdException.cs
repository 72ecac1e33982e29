using System;

namespace com.lanritro.nirvana.client
{

    /**
     * There has been a request to operate on an invalid transaction
     *
     */
    public class nUnknownTransactionIdException : nBaseClientException
    {

        /// <summary>
        /// Thrown when the server reports a zero key for a status query on this transaction ID.
        /// </summary>
        public nUnknownTransactionIdException() : base("Realm Server has no knowledge of this TXID, this could mean it has expired")
        {
        }

        public nUnknownTransactionIdException(String message) : base("Realm Server has no knowledge of this TXID, this could mean it has expired:" + message)
        {
        }
    }
}
