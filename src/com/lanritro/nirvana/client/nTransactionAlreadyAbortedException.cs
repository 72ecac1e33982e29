/*
 * Thrown when publish, commit or abort is tried on an aborted transaction; any given text is
 * appended to the fixed message.
 */
namespace com.lanritro.nirvana.client
{
    public class nTransactionAlreadyAbortedException : nTransactionException
    {

        public nTransactionAlreadyAbortedException() : base("The transaction has already been aborted")
        {

        }

        public nTransactionAlreadyAbortedException(string message) : base("The transaction has already been aborted:" + message)
        {
        }
    }
}
