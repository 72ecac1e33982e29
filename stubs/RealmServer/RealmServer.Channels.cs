// Stand-in for the realm server: the realm's channels and queues, publishing and delivery.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        private readonly Dictionary<string, Channel> myChannels = new Dictionary<string, Channel>();
        private readonly Dictionary<long, Channel> myChannelsById = new Dictionary<long, Channel>();

        // Channels, queues and data groups share one id space: the client tells a data group's
        // events from a channel's by the id alone.
        private long myLastUniqueId = 100;

        /// <summary>
        /// A new id for a channel, queue or data group.
        /// </summary>
        internal long NextUniqueId()
        {
            return Interlocked.Increment(ref myLastUniqueId);
        }

        /// <summary>
        /// The channels and queues, in the order they were made.
        /// </summary>
        internal IEnumerable<Channel> Channels
        {
            get { return myChannels.Values.OrderBy(c => c.Id); }
        }

        internal Channel FindChannel(string name)
        {
            Channel channel;
            return name != null && myChannels.TryGetValue(name, out channel) ? channel : null;
        }

        internal Channel FindChannel(long id)
        {
            Channel channel;
            return myChannelsById.TryGetValue(id, out channel) ? channel : null;
        }

        /// <summary>
        /// Makes a channel or queue from the attributes asked for, with a new unique id; its first
        /// event gets the id after <paramref name="lastEid"/>. Null if the name is taken.
        /// </summary>
        internal Channel CreateChannel(nChannelAttributes attributes, long lastEid)
        {
            if (FindChannel(attributes.getName()) != null)
            {
                return null;
            }
            nChannelAttributes stored = new nChannelAttributes(attributes);
            stored.setUniqueId(NextUniqueId());
            Channel channel = new Channel(stored, lastEid < 0 ? 0 : lastEid + 1);
            myChannels.Add(channel.Name, channel);
            myChannelsById.Add(channel.Id, channel);
            return channel;
        }

        /// <summary>
        /// Deletes the channel; its subscribers are told (an nDeleteChannel event).
        /// </summary>
        internal void DeleteChannel(Channel channel)
        {
            myChannels.Remove(channel.Name);
            myChannelsById.Remove(channel.Id);
            nDeleteChannel deleted = new nDeleteChannel(channel.Attributes);
            deleted.setRequestId(0);
            foreach (Subscription subscription in channel.Subscriptions.ToArray())
            {
                subscription.Session.send(deleted);
            }
            channel.Subscriptions.Clear();
            Monitor.PulseAll(Lock);
        }

        /// <summary>
        /// Stores a published event on its channel under the channel's next event id and hands it
        /// to the subscribers whose selectors let it through.
        /// </summary>
        internal nPublished Publish(Channel channel, nPublished request)
        {
            nPublished stored = new nPublished(request);
            stored.setHeader(request.getHeader());
            MarkDelta(stored);
            stored.setChannelAttributesId(channel.Id);
            stored.setEID(channel.NextEid++);
            channel.Events.Add(stored);
            if (channel.IsQueue)
            {
                return Pushed(channel, stored);
            }
            foreach (Subscription subscription in channel.Subscriptions.ToArray())
            {
                if (subscription.NameId == -1 && Selector.Matches(subscription.Filter, stored))
                {
                    subscription.Session.send(stored);
                }
            }
            DeliverDurables(channel);
            publishToJoins(channel, stored);
            Monitor.PulseAll(Lock);
            return stored;
        }

        /// <summary>
        /// Drops what a session that has gone held in the realm.
        /// </summary>
        private void SessionLeft(ClientConnection session)
        {
            connectionsLeft(session);
            foreach (Channel channel in myChannels.Values)
            {
                channel.Subscriptions.RemoveAll(s => s.Session == session);
            }
            QueuesLeft(session);
            dataStreamLeft(session);
            multicastLeft(session);
            DurablesLeft(session);
        }
    }
}
