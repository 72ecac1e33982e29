// Stand-in for the realm server: producer transactions, whose events are held apart until the
// transaction commits.
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        // By transaction id: the client makes the ids from its session id, so they are unique in
        // the realm. Ended transactions stay, so that their state can still be asked for.
        private readonly Dictionary<long, Transaction> myTransactions = new Dictionary<long, Transaction>();

        internal Transaction FindTransaction(long txId)
        {
            Transaction tx;
            return myTransactions.TryGetValue(txId, out tx) ? tx : null;
        }

        /// <summary>
        /// Holds the events for the transaction, which starts with its first events; an ended
        /// transaction takes no more.
        /// </summary>
        internal Transaction Hold(long txId, List<nPublished> events)
        {
            Transaction tx = FindTransaction(txId);
            if (tx == null)
            {
                tx = new Transaction();
                myTransactions.Add(txId, tx);
            }
            if (tx.State == nTXIsCommitted.UNKNOWN)
            {
                tx.Events.AddRange(events);
            }
            return tx;
        }

        /// <summary>
        /// Publishes the transaction's held events on the channel in the order they came, so they
        /// get consecutive event ids; gives back the events as stored.
        /// </summary>
        internal List<nPublished> Commit(Transaction tx, Channel channel)
        {
            List<nPublished> stored = tx.Events.Select(e => Publish(channel, e)).ToList();
            tx.Events.Clear();
            tx.State = nTXIsCommitted.COMMITTED;
            return stored;
        }

        /// <summary>
        /// Drops the transaction's held events: nobody sees them.
        /// </summary>
        internal void Abort(Transaction tx)
        {
            tx.Events.Clear();
            tx.State = nTXIsCommitted.ABORTED;
        }
    }

    /// <summary>
    /// A producer transaction: the events it holds until it ends, and its state (nTXIsCommitted's
    /// UNKNOWN while open, then COMMITTED or ABORTED).
    /// </summary>
    internal class Transaction
    {
        public readonly List<nPublished> Events = new List<nPublished>();

        public int State = nTXIsCommitted.UNKNOWN;
    }
}
