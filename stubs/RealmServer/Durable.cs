// Stand-in for the realm server: a durable (named subscription) on a channel, with its position
// and the events it has handed out and not yet had acknowledged.
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    /// <summary>
    /// A durable of one channel: named (exclusive), shared or serial. It holds the channel's events
    /// after its start that its selector lets through, until they are acknowledged or removed;
    /// each event held is waiting, or out with the session it was handed to.
    /// </summary>
    internal class Durable
    {
        private readonly SortedSet<long> myDone = new SortedSet<long>();
        private readonly long myStart;
        private int myTurn;

        public Durable(Channel channel, long id, string name, long startEid, bool shared, bool serial, string selectorText)
        {
            Channel = channel;
            Id = id;
            Name = name;
            Shared = shared;
            Serial = serial;
            SelectorText = selectorText;
            // A durable with no start event id set begins with the channel's first event.
            myStart = startEid < 0 ? -1 : startEid - 1;
        }

        public Channel Channel { get; private set; }

        public long Id { get; private set; }

        public string Name { get; private set; }

        public bool Shared { get; private set; }

        public bool Serial { get; private set; }

        /// <summary>
        /// The persistent, cluster-wide and priority flags of the request that added it.
        /// </summary>
        public bool Persistent { get; set; }

        public bool ClusterWide { get; set; }

        public bool Priority { get; set; }

        public string SelectorText { get; set; }

        public Selector Filter { get; set; }

        /// <summary>
        /// The durable's position: the highest event id acknowledged or removed, or the one before
        /// its start.
        /// </summary>
        public long Position
        {
            get { return myDone.Count > 0 && myDone.Max > myStart ? myDone.Max : myStart; }
        }

        /// <summary>
        /// The events handed out and not yet acknowledged, by event id, with the session holding each.
        /// </summary>
        public readonly Dictionary<long, ClientConnection> Out = new Dictionary<long, ClientConnection>();

        /// <summary>
        /// The events the durable holds (waiting or out), in event id order.
        /// </summary>
        public IEnumerable<nPublished> Held
        {
            get { return Channel.Events.Where(e => e.getEID() > myStart && !myDone.Contains(e.getEID()) && Selector.Matches(Filter, e)); }
        }

        /// <summary>
        /// The events held that wait to be handed out, in event id order.
        /// </summary>
        public IEnumerable<nPublished> Waiting
        {
            get { return Held.Where(e => !Out.ContainsKey(e.getEID())); }
        }

        /// <summary>
        /// Hands the event to a session: it is out until acknowledged or rolled back.
        /// </summary>
        public void HandOut(nPublished evt, ClientConnection session)
        {
            Out[evt.getEID()] = session;
        }

        /// <summary>
        /// Drops the events from the durable: acknowledged or removed.
        /// </summary>
        public void Done(IEnumerable<long> eids)
        {
            foreach (long eid in eids.ToArray())
            {
                myDone.Add(eid);
                Out.Remove(eid);
            }
        }

        /// <summary>
        /// Puts the events back to wait (all those the session holds when eids is null).
        /// </summary>
        public void Return(ClientConnection session, IEnumerable<long> eids)
        {
            foreach (long eid in (eids ?? Out.Where(o => o.Value == session).Select(o => o.Key)).ToArray())
            {
                Out.Remove(eid);
            }
        }

        /// <summary>
        /// The subscription the next event goes to among those given: the only one of a named
        /// durable, the one already holding events of a serial durable, else each in turn.
        /// </summary>
        public Subscription Choose(List<Subscription> consumers)
        {
            if (Serial)
            {
                Subscription holder = consumers.FirstOrDefault(c => Out.ContainsValue(c.Session));
                if (holder != null)
                {
                    return holder;
                }
            }
            if (!Shared && !Serial)
            {
                return consumers[0];
            }
            return consumers[myTurn++ % consumers.Count];
        }
    }
}
