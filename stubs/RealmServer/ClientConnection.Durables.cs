// Stand-in for the realm server: the durable requests of one session (add, get, delete, unbind,
// rebuild; subscribe and iterate through a durable; acknowledge and roll back; remove and view
// the events a shared or serial durable holds).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        // The kind and selector a durable is made with travel in fields nManageNamedSub does not
        // give out; the listed objects take them in fields of their own.
        private static readonly FieldInfo sAskedShared = typeof(nManageNamedSub).GetField("isShared", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo sAskedSerial = typeof(nManageNamedSub).GetField("isSerial", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo sAskedSelector = typeof(nManageNamedSub).GetField("mySelector", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Adds (command 0: or gives the one of that name; 4: fails if the name is taken), gets one
        /// by name or all (2), deletes (1), unbinds this session from (3) or gives a new selector
        /// to (5) a durable of the channel. The reply is the request, listing the durables.
        /// </summary>
        private void handle(nManageNamedSub request)
        {
            string selectorText = (string)sAskedSelector.GetValue(request);
            Selector selector;
            if (!parse(request, selectorText, out selector))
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
                int command = request.getCommand();
                bool adding = command == nManageNamedSub.sAdd || command == nManageNamedSub.sAddOrFail;
                bool byName = adding || command == nManageNamedSub.sGet;
                Durable durable = byName ? myRealm.FindDurable(channel, request.getName()) : myRealm.FindDurable(channel, request.getNameId());
                if (durable != null && command == nManageNamedSub.sAddOrFail)
                {
                    fail(request, nExceptionFactory.nNamedBound, request.getName() + " already exists");
                    return;
                }
                // A get with no name (it comes as an empty one) lists every durable of the channel.
                if (durable == null && !adding && !(command == nManageNamedSub.sGet && request.getName() == ""))
                {
                    fail(request, nExceptionFactory.nNameDoesNotExist, "Durable " + (byName ? request.getName() : request.getNameId().ToString()) + " not found");
                    return;
                }
                switch (command)
                {
                    case nManageNamedSub.sAdd:
                    case nManageNamedSub.sAddOrFail:
                        if (durable == null)
                        {
                            durable = myRealm.CreateDurable(channel, request.getName(), request.getEID(),
                                (bool)sAskedShared.GetValue(request), (bool)sAskedSerial.GetValue(request), selectorText, selector);
                            durable.Persistent = request.isPersistant();
                            durable.ClusterWide = request.isClusterWide();
                            durable.Priority = request.getPriorityEnabled();
                        }
                        break;
                    case nManageNamedSub.sDel:
                        myRealm.DeleteDurable(durable);
                        break;
                    case nManageNamedSub.sUnbind:
                        channel.Subscriptions.RemoveAll(s => s.Session == this && s.NameId == durable.Id);
                        unsubscribedDurable(channel, durable.Id);
                        break;
                    case nManageNamedSub.sRebuild:
                        durable.SelectorText = selectorText;
                        durable.Filter = selector;
                        myRealm.Deliver(durable);
                        break;
                }
                IEnumerable<Durable> listed = durable != null ? new[] { durable } : myRealm.Durables(channel);
                request.setList(describe(listed, d => request.createNamedObject(d.Name, d.Position, d.Id, d.Persistent, d.ClusterWide, d.Priority)));
            }
            send(request);
        }

        /// <summary>
        /// The durables as the objects nManageNamedSub lists: name, position, id, kind and selector.
        /// </summary>
        private static List<T> describe<T>(IEnumerable<Durable> durables, Func<Durable, T> create)
        {
            List<T> list = new List<T>();
            foreach (Durable durable in durables)
            {
                T named = create(durable);
                typeof(T).GetField("shared", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(named, durable.Shared);
                typeof(T).GetField("serial", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(named, durable.Serial);
                typeof(T).GetField("selector", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(named, durable.SelectorText);
                list.Add(named);
            }
            return list;
        }

        /// <summary>
        /// Subscribes this session through a durable (the channel's watchers are told): the request
        /// back, then the events the durable holds that wait (those not acknowledged), then what is
        /// published.
        /// </summary>
        private void subscribeDurable(nUserSubscribe request, Channel channel, Selector selector)
        {
            Durable durable = myRealm.FindDurable(channel, request.getNameId());
            if (durable == null)
            {
                fail(request, nExceptionFactory.nNameDoesNotExist, "Durable " + request.getNameId() + " not found");
                return;
            }
            channel.Subscriptions.RemoveAll(s => s.Session == this && s.NameId == durable.Id);
            channel.Subscriptions.Add(new Subscription(this, selector, durable.Id, request.sendPurge()));
            myRealm.ConnectionChanged(channel, this, request.getSelector(), nConnectionUpdate.add, durable.Id);
            send(request);
            myRealm.Deliver(durable);
        }

        /// <summary>
        /// This session no longer reads through the durable: what it had out and not acknowledged
        /// goes back to wait.
        /// </summary>
        private void unsubscribedDurable(Channel channel, long nameId)
        {
            Durable durable = myRealm.FindDurable(channel, nameId);
            if (durable != null)
            {
                durable.Return(this, null);
                myRealm.Deliver(durable);
            }
        }

        /// <summary>
        /// The next events of an iterator through a durable: the waiting ones, which are then out
        /// with this session; with none, it waits for a publish or a rollback up to its timeout.
        /// A serial durable hands out nothing while another session holds its events.
        /// </summary>
        private void iterateDurable(nChannelIterate request, Selector selector)
        {
            int prefetch = Math.Max(1, (int)sPrefetchSize.GetValue(request));
            answerWhen(request.getTimeout(), () =>
            {
                Channel channel = myRealm.FindChannel(request.getChannelAttributesId());
                Durable durable = channel == null ? null : myRealm.FindDurable(channel, request.getNameId());
                if (durable == null)
                {
                    fail(request, nExceptionFactory.nNameDoesNotExist, "Durable " + request.getNameId() + " not found");
                    return true;
                }
                List<nPublished> events = durable.Serial && durable.Out.Values.Any(s => s != this) ? new List<nPublished>()
                    : durable.Waiting.Where(e => Selector.Matches(selector, e)).Take(prefetch).ToList();
                if (events.Count == 0)
                {
                    return false;
                }
                events.ForEach(e => durable.HandOut(e, this));
                request.setEventWindow(events);
                send(request);
                return true;
            }, () => send(request));
        }

        /// <summary>
        /// Acknowledges events of a durable (the listed ones, or, not one by one, all up to the
        /// event: the durable's new position) or rolls them back (the listed ones, or, not one by
        /// one or for Int64.MinValue, all this session has out: they come again from the
        /// position). A synchronous request gets itself back.
        /// </summary>
        private void handle(nAckEvent request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = myRealm.FindChannel(request.getChannelAttributesId());
                Durable durable = channel == null ? null : myRealm.FindDurable(channel, request.getNameId());
                if (durable == null)
                {
                    if (request.isSynchronous())
                    {
                        fail(request, nExceptionFactory.nNameDoesNotExist, "Durable " + request.getNameId() + " not found");
                    }
                    return;
                }
                long[] eids = request.getAckedEventIds() ?? new[] { request.getEID() };
                if (request.isCommit())
                {
                    durable.Done(request.isAckIndividual() ? eids
                        : durable.Held.Select(e => e.getEID()).Where(eid => eid <= request.getEID()));
                }
                else
                {
                    durable.Return(this, eids.Contains(long.MinValue) || !request.isAckIndividual() ? null : eids);
                }
                myRealm.Deliver(durable);
            }
            if (request.isSynchronous())
            {
                send(request);
            }
        }

        /// <summary>
        /// Removes from a shared or serial durable one event (type 1), a range (2), all (3) or those
        /// in the range that the selector lets through (4).
        /// </summary>
        private void handle(nIndexedDurablePurgeEvent request)
        {
            Selector selector;
            if (!parse(request, request.getPurgeType() == 4 ? request.getSelector() : null, out selector))
            {
                return;
            }
            lock (myRealm.Lock)
            {
                Durable durable = findIndexed(request, request.getDurableId());
                if (durable == null)
                {
                    return;
                }
                long end = request.getPurgeType() == 1 ? request.getCurrentEid() : request.getEndEid();
                durable.Done(durable.Held.Where(e => request.getPurgeType() == 3
                    || (e.getEID() >= request.getCurrentEid() && e.getEID() <= end && Selector.Matches(selector, e)))
                    .Select(e => e.getEID()));
            }
            send(request);
        }

        /// <summary>
        /// The events a shared or serial durable holds after the event id asked for.
        /// </summary>
        private void handle(nIndexedDurableViewerEvent request)
        {
            lock (myRealm.Lock)
            {
                Durable durable = findIndexed(request, request.getDurableId());
                if (durable == null)
                {
                    return;
                }
                request.setEvents(durable.Held.Where(e => e.getEID() > request.getCurrentEid()).ToList());
            }
            send(request);
        }

        /// <summary>
        /// The durable of the request's channel with the id; null, with the error sent, if there is none.
        /// </summary>
        private Durable findIndexed(nCachedChannelAttributes request, long durableId)
        {
            Channel channel = channelOf(request);
            Durable durable = channel == null ? null : myRealm.FindDurable(channel, durableId);
            if (channel != null && durable == null)
            {
                fail(request, nExceptionFactory.nNameDoesNotExist, "Durable " + durableId + " not found");
            }
            return durable;
        }
    }
}
