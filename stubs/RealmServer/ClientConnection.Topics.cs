// Stand-in for the realm server: a session's further channel requests (purge, last event ids,
// batches, attribute changes, joins, connection listeners).
using System.Collections.Generic;
using System.Linq;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.client;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        private string myConnectionId;

        /// <summary>
        /// The name this session goes by in connection updates: the client's host and a number of
        /// its own.
        /// </summary>
        private string connectionId()
        {
            return myConnectionId ?? (myConnectionId = myClientHost + ":" + System.Threading.Interlocked.Increment(ref sLastConnectionId));
        }

        private static int sLastConnectionId;

        /// <summary>
        /// The update that tells a channel's watchers that this session subscribed with the
        /// selector (state 0; through the durable of that id, if any), unsubscribed (1) or
        /// closed (2). A subscribe names the session's transport and the durable.
        /// </summary>
        internal nConnectionUpdate ConnectionUpdate(Channel channel, string selector, int state, long nameId)
        {
            nConnectionUpdate update = state == nConnectionUpdate.add
                ? new nConnectionUpdate(channel.Attributes, myProtocol, connectionId(), mySubject, selector, myRealm.FindDurable(channel, nameId)?.Name ?? "")
                : new nConnectionUpdate(channel.Attributes, connectionId(), state == nConnectionUpdate.close);
            update.setRequestId(0);
            return update;
        }

        /// <summary>
        /// The channel the request names, or null with the not-found error sent.
        /// </summary>
        private Channel channelOf(nCachedChannelAttributes request)
        {
            Channel channel = myRealm.FindChannel(request.getChannelAttributesId());
            if (channel == null)
            {
                failNotFound(request, "Channel " + request.getChannelAttributesId());
            }
            return channel;
        }

        private void handle(nPurge request)
        {
            Selector selector;
            if (!parse(request, request.getSelector(), out selector))
            {
                return;
            }
            lock (myRealm.Lock)
            {
                Channel channel = channelOf(request);
                if (channel == null)
                {
                    return;
                }
                if (channel.IsQueue)
                {
                    myRealm.PurgeQueue(channel, request.getStartEID(), request.getEndEID(), selector);
                }
                else
                {
                    myRealm.Purge(channel, request.getStartEID(), request.getEndEID(), selector, request.getSelector(), request.getPurgeJoinsFlag());
                }
            }
            send(request);
        }

        /// <summary>
        /// The last event id given out on the channel and the number of events it holds.
        /// </summary>
        private void handle(nGetLastEID request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = channelOf(request);
                if (channel == null)
                {
                    return;
                }
                request.setEID(channel.NextEid - 1);
                request.setEventCount(channel.Events.Count);
            }
            send(request);
        }

        /// <summary>
        /// The id of the last event the channel still holds, or -1.
        /// </summary>
        private void handle(nGetLastStoredEID request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = channelOf(request);
                if (channel == null)
                {
                    return;
                }
                request.setEID(channel.Events.Count > 0 ? channel.Events[channel.Events.Count - 1].getEID() : -1);
            }
            send(request);
        }

        /// <summary>
        /// Each event goes, as a plain publish does, to every destination (publish to all) or to
        /// the destination at its own position; the request comes back when it asked for a reply.
        /// </summary>
        private void handle(nBatchPublish request)
        {
            nPublished[] events = request.getEvents();
            long[] destinations = request.getDestinations();
            lock (myRealm.Lock)
            {
                for (int i = 0; i < events.Length; i++)
                {
                    foreach (long destination in request.publishToAll() ? destinations : new[] { destinations[i] })
                    {
                        nPublished evt = new nPublished(events[i]);
                        evt.setHeader(events[i].getHeader());
                        evt.setChannelAttributesId(destination);
                        handle(evt);
                    }
                }
            }
            if (request.isSynchronous())
            {
                send(request);
            }
        }

        /// <summary>
        /// Subscribes to each channel named: the request back with, per entry, the channel's
        /// attributes or the error, then the stored events from each start event id asked for.
        /// The request carries no purge flag, so each subscription is sent purge notices; the
        /// client hands them only to the listeners that asked.
        /// </summary>
        private void handle(nFindAndSubscribe request)
        {
            List<(Channel channel, Subscription subscription, long eid)> replays = new List<(Channel, Subscription, long)>();
            lock (myRealm.Lock)
            {
                request.setResponseAttributes(request.getSubscriptionAttributes().Select(asked =>
                {
                    Selector selector;
                    Channel channel = myRealm.FindChannel(asked.getChannelName());
                    if (channel == null)
                    {
                        return (fExternalable)new nExceptionEvent(nExceptionFactory.nChannelNotFound, asked.getChannelName() + " not found", request.getRequestId());
                    }
                    try
                    {
                        selector = Selector.Parse(asked.getSelector());
                    }
                    catch (System.FormatException e)
                    {
                        return new nExceptionEvent(nExceptionFactory.nSelectorParser, e.Message, request.getRequestId());
                    }
                    Subscription subscription = new Subscription(this, selector, asked.getNamedSubscriberID(), true);
                    channel.Subscriptions.RemoveAll(s => s.Session == this && s.NameId == subscription.NameId);
                    channel.Subscriptions.Add(subscription);
                    myRealm.ConnectionChanged(channel, this, asked.getSelector(), nConnectionUpdate.add, subscription.NameId);
                    replays.Add((channel, subscription, asked.getEID()));
                    return channel.Attributes;
                }).ToArray());
                send(request);
                foreach (var replay in replays.Where(r => r.eid >= 0))
                {
                    foreach (nPublished evt in replay.channel.Events.Where(e => e.getEID() >= replay.eid && Selector.Matches(replay.subscription.Filter, e)).ToArray())
                    {
                        send(evt);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the new attributes' metadata (where protobuf descriptors and store properties
        /// live); the channel keeps its name, id and mode.
        /// </summary>
        private void handle(nChangeAttributes request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = channelOf(request);
                if (channel == null)
                {
                    return;
                }
                channel.Attributes.setMetaData(request.getNewAttributes().getMetaData());
            }
            send(request);
        }

        private void handle(nAddJoin request)
        {
            Selector selector;
            if (!parse(request, request.getSelector(), out selector))
            {
                return;
            }
            lock (myRealm.Lock)
            {
                Channel source = channelOf(request);
                if (source == null)
                {
                    return;
                }
                Channel destination = myRealm.FindChannel(request.getDestination().getName());
                if (destination == null)
                {
                    failNotFound(request, request.getDestination().getName());
                    return;
                }
                if (!myRealm.AddJoin(new Join(source, destination, request, selector)))
                {
                    fail(request, nExceptionFactory.nDuplicateJoin, source.Name + " is already joined to " + destination.Name);
                    return;
                }
            }
            send(request);
        }

        private void handle(nDelJoin request)
        {
            lock (myRealm.Lock)
            {
                Channel source = channelOf(request);
                if (source == null)
                {
                    return;
                }
                myRealm.DeleteJoin(source, request.getDestination() ?? request.getDestinationAttributes().getName());
            }
            send(request);
        }

        /// <summary>
        /// The joins the channel is source or destination of, each naming the channel at its
        /// other end.
        /// </summary>
        private void handle(nGetJoin request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = channelOf(request);
                if (channel == null)
                {
                    return;
                }
                request.setInfo(myRealm.JoinsOf(channel).Select(j => new nJoinInformation(
                    j.Source == channel ? j.Destination.Name : j.Source.Name, j.Request.getHopCount(), j.Request.getSelector(),
                    j.Source == channel, j.LastEid, j.Request.allowPurge(), j.Request.isArchival())).ToArray());
            }
            send(request);
        }

        /// <summary>
        /// Starts (update flag set) or stops telling this session who subscribes to the channel.
        /// </summary>
        private void handle(nConnectionSubscribe request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = channelOf(request);
                if (channel == null)
                {
                    return;
                }
                myRealm.WatchConnections(channel, this, request.getUpdateFlag());
            }
            send(request);
        }
    }
}
