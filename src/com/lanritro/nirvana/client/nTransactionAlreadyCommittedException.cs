/*
 * Thrown when publish, commit or abort is tried on a committed transaction; any given text is
 * appended to the fixed message.
 */
namespace com.lanritro.nirvana.client {

    public class nTransactionAlreadyCommittedException : nTransactionException {

        public nTransactionAlreadyCommittedException() : base("The transaction has already been committed") {

        }

        public nTransactionAlreadyCommittedException(string message) : base("The transaction has already been committed:" + message) {
        }
    }
}
