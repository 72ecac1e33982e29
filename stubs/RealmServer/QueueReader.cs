// Stand-in for the realm server: one reader of a queue, with the events it holds until it
// commits or rolls them back.
using System.Collections.Generic;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    /// <summary>
    /// A session's reader of a queue: a synchronous reader by the id the client gave it, or the
    /// session's asynchronous reader (id -1). Events taken without acknowledgement wait in
    /// <see cref="Pending"/>, in event id order, for a commit (gone) or a rollback (back on the queue).
    /// </summary>
    internal class QueueReader
    {
        /// <summary>
        /// The id the client gives every asynchronous queue reader.
        /// </summary>
        public const long AsyncReaderId = -1;

        public QueueReader(Channel queue, ClientConnection session, long readerId)
        {
            Queue = queue;
            Session = session;
            ReaderId = readerId;
        }

        public Channel Queue { get; private set; }

        public ClientConnection Session { get; private set; }

        public long ReaderId { get; private set; }

        /// <summary>
        /// For the asynchronous reader: 0 takes each event delivered for good, more keeps up to that
        /// many delivered events pending (a transactional reader).
        /// </summary>
        public long Window { get; set; }

        public readonly List<nPublished> Pending = new List<nPublished>();
    }
}
