// Stand-in for the realm server: a channel or queue held in memory, its events and subscribers.
using System.Collections.Generic;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    /// <summary>
    /// A channel or queue: its attributes (with the unique id the realm gave it), the events it
    /// holds in event id order, and the sessions subscribed to it.
    /// </summary>
    internal class Channel
    {
        public Channel(nChannelAttributes attributes, long firstEid)
        {
            Attributes = attributes;
            NextEid = firstEid;
        }

        public nChannelAttributes Attributes { get; private set; }

        public long Id
        {
            get { return Attributes.getUniqueId(); }
        }

        public string Name
        {
            get { return Attributes.getName(); }
        }

        public bool IsQueue
        {
            get { return Attributes.getChannelMode() == com.lanritro.nirvana.client.nChannelAttributes.QUEUE_MODE; }
        }

        /// <summary>
        /// The event id the next event gets.
        /// </summary>
        public long NextEid { get; set; }

        public readonly List<nPublished> Events = new List<nPublished>();

        public readonly List<Subscription> Subscriptions = new List<Subscription>();

        /// <summary>
        /// The first event held after the given event id that the selector lets through, or null.
        /// </summary>
        public nPublished After(long eid, Selector selector)
        {
            foreach (nPublished evt in Events)
            {
                if (evt.getEID() > eid && Selector.Matches(selector, evt))
                {
                    return evt;
                }
            }
            return null;
        }

        /// <summary>
        /// The last event held before the given event id that the selector lets through, or null.
        /// </summary>
        public nPublished Before(long eid, Selector selector)
        {
            for (int i = Events.Count - 1; i >= 0; i--)
            {
                if (Events[i].getEID() < eid && Selector.Matches(selector, Events[i]))
                {
                    return Events[i];
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One session's subscription to a channel, with its selector.
    /// </summary>
    internal class Subscription
    {
        public Subscription(ClientConnection session, Selector selector, long nameId, bool sendPurge)
        {
            Session = session;
            Filter = selector;
            NameId = nameId;
            SendPurge = sendPurge;
        }

        public ClientConnection Session { get; private set; }

        public Selector Filter { get; private set; }

        /// <summary>
        /// The durable the subscription reads through, or -1.
        /// </summary>
        public long NameId { get; private set; }

        public bool SendPurge { get; private set; }
    }
}
