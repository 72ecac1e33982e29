/*
 * Exception types for batch sends, producer creation and session state. BatchException and
 * CreateProducersException each carry an array of per-item records, SendException or
 * CreateProducerException, that pair a name with its error. These records are plain classes, not
 * exceptions, so they cannot be thrown on their own. A separate namespace holds the
 * commit-or-rollback exception.
 */
using System;

namespace GarnoNia.Nirvana
{
    public class BatchException : Exception
    {
        public SendException[] Exceptions { get; private set; }

        /// <summary>
        /// The array is stored as given, without a copy, and the base message is the default one.
        /// </summary>
        public BatchException(SendException[] exceptions)
        {
            Exceptions = exceptions;
        }
    }

    public class CreateProducerException
    {
        public string Name { get; private set; }
        public Exception Error { get; private set; }

        public CreateProducerException(string name, Exception error)
        {
            Name = name;
            Error = error;
        }
    }

    public class CreateProducersException : Exception
    {
        public CreateProducerException[] Exceptions { get; private set; }

        public CreateProducersException(CreateProducerException[] exceptions)
            : base()
        {
            Exceptions = exceptions;
        }
    }

    public class NirvanaSessionAlreadyInitializedException : Exception
    {
        public NirvanaSessionAlreadyInitializedException()
            : base("The session has already been initialized.")
        {

        }
    }

    public class SendException
    {
        public string Name { get; private set; }
        public Exception Error { get; private set; }

        public SendException(string name, Exception error)
        {
            Name = name;
            Error = error;
        }
    }
}

namespace nirvana.Ex.Public.Exceptions
{
    public class CommitRollbackRequiredException : Exception
    {
        public CommitRollbackRequiredException()
            : base("Commit or rollback outstanding events.")
        {
        }
    }
}
