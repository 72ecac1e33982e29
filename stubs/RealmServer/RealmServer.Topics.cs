// Stand-in for the realm server: purges of a channel's events and the sessions that watch who
// subscribes to a channel.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        // The sessions told of subscribes to a channel and of their end, by channel id.
        private readonly Dictionary<long, List<ClientConnection>> myConnectionWatchers = new Dictionary<long, List<ClientConnection>>();

        /// <summary>
        /// Removes the channel's events from start to end that the selector lets through and tells
        /// the subscribers that asked for purges; with joins, the copies that joins allowing purges
        /// made of those events go from their destinations as well.
        /// </summary>
        internal void Purge(Channel channel, long start, long end, Selector selector, string selectorText, bool joins)
        {
            List<nPublished> gone = channel.Events
                .Where(e => e.getEID() >= start && e.getEID() <= end && Selector.Matches(selector, e)).ToList();
            channel.Events.RemoveAll(gone.Contains);
            nPurge notice = new nPurge(channel.Attributes, start, end, selectorText, joins);
            notice.setRequestId(0);
            foreach (ClientConnection session in channel.Subscriptions.Where(s => s.SendPurge).Select(s => s.Session).Distinct().ToArray())
            {
                session.send(notice);
            }
            if (joins)
            {
                foreach (Join join in JoinsOf(channel).Where(j => j.Source == channel && j.Request.allowPurge()))
                {
                    foreach (nPublished evt in gone.Where(e => join.Copies.ContainsKey(e.getEID())))
                    {
                        long copy = join.Copies[evt.getEID()];
                        join.Copies.Remove(evt.getEID());
                        Purge(join.Destination, copy, copy, null, null, true);
                    }
                }
            }
            Monitor.PulseAll(Lock);
        }

        /// <summary>
        /// Starts or stops telling the session of subscribes to the channel.
        /// </summary>
        internal void WatchConnections(Channel channel, ClientConnection watcher, bool watch)
        {
            List<ClientConnection> watchers;
            if (!myConnectionWatchers.TryGetValue(channel.Id, out watchers))
            {
                myConnectionWatchers[channel.Id] = watchers = new List<ClientConnection>();
            }
            watchers.Remove(watcher);
            if (watch)
            {
                watchers.Add(watcher);
            }
        }

        /// <summary>
        /// Tells the channel's watchers that a session subscribed (state 0; through the durable
        /// of that id, if any), unsubscribed (1) or closed (2).
        /// </summary>
        internal void ConnectionChanged(Channel channel, ClientConnection session, string selector, int state, long nameId = -1)
        {
            List<ClientConnection> watchers;
            if (myConnectionWatchers.TryGetValue(channel.Id, out watchers))
            {
                nConnectionUpdate update = session.ConnectionUpdate(channel, selector, state, nameId);
                foreach (ClientConnection watcher in watchers.ToArray())
                {
                    watcher.send(update);
                }
            }
        }

        /// <summary>
        /// A session that has gone watches no more, and its subscriptions' watchers are told.
        /// </summary>
        private void connectionsLeft(ClientConnection session)
        {
            foreach (List<ClientConnection> watchers in myConnectionWatchers.Values)
            {
                watchers.Remove(session);
            }
            foreach (Channel channel in myChannels.Values)
            {
                foreach (Subscription subscription in channel.Subscriptions.Where(s => s.Session == session).ToArray())
                {
                    ConnectionChanged(channel, session, null, 2);
                }
            }
        }
    }
}
