// Stand-in for the realm server: the realm's durables and the delivery of their events.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        private readonly List<Durable> myDurables = new List<Durable>();
        private long myLastDurableId;

        /// <summary>
        /// The durables of a channel, in the order they were made.
        /// </summary>
        internal IEnumerable<Durable> Durables(Channel channel)
        {
            return myDurables.Where(d => d.Channel == channel);
        }

        internal Durable FindDurable(Channel channel, string name)
        {
            return Durables(channel).FirstOrDefault(d => d.Name == name);
        }

        internal Durable FindDurable(Channel channel, long id)
        {
            return Durables(channel).FirstOrDefault(d => d.Id == id);
        }

        internal Durable CreateDurable(Channel channel, string name, long startEid, bool shared, bool serial, string selectorText, Selector selector)
        {
            Durable durable = new Durable(channel, ++myLastDurableId, name, startEid, shared, serial, selectorText);
            durable.Filter = selector;
            myDurables.Add(durable);
            return durable;
        }

        /// <summary>
        /// Deletes the durable and the subscriptions that read through it.
        /// </summary>
        internal void DeleteDurable(Durable durable)
        {
            myDurables.Remove(durable);
            durable.Channel.Subscriptions.RemoveAll(s => s.NameId == durable.Id);
        }

        /// <summary>
        /// Hands the waiting events of the channel's durables to their subscribers.
        /// </summary>
        internal void DeliverDurables(Channel channel)
        {
            foreach (Durable durable in Durables(channel).ToArray())
            {
                Deliver(durable);
            }
        }

        /// <summary>
        /// Hands each waiting event of the durable to one of the subscriptions reading through it
        /// whose selector lets it through; iterators wait for the realm to change and take theirs.
        /// </summary>
        internal void Deliver(Durable durable)
        {
            List<Subscription> consumers = durable.Channel.Subscriptions.Where(s => s.NameId == durable.Id).ToList();
            foreach (nPublished evt in durable.Waiting.ToArray())
            {
                List<Subscription> takers = consumers.Where(c => Selector.Matches(c.Filter, evt)).ToList();
                if (takers.Count > 0)
                {
                    Subscription taker = durable.Choose(takers);
                    durable.HandOut(evt, taker.Session);
                    taker.Session.send(evt);
                }
            }
            Monitor.PulseAll(Lock);
        }

        /// <summary>
        /// The events a session had out and not acknowledged go back to its durables, for others.
        /// </summary>
        private void DurablesLeft(ClientConnection session)
        {
            foreach (Durable durable in myDurables.Where(d => d.Out.ContainsValue(session)).ToArray())
            {
                durable.Return(session, null);
                Deliver(durable);
            }
        }
    }
}
