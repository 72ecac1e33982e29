// Stand-in for the realm server: the channel requests of one session (create, find, list,
// delete, publish, subscribe, iterate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        private static readonly FieldInfo sPrefetchSize = typeof(nChannelIterate)
            .GetField("prefetchSize", BindingFlags.Instance | BindingFlags.NonPublic);

        private void handle(nMakeChannel request)
        {
            lock (myRealm.Lock)
            {
                send(makeChannel(request));
            }
        }

        private void handle(nMakeChannels request)
        {
            lock (myRealm.Lock)
            {
                request.setResponseAttributes(request.getRequestAttributes()
                    .Select(r => (fExternalable)makeChannel((nMakeChannel)r)).ToArray());
            }
            send(request);
        }

        /// <summary>
        /// The request back with the attributes of the channel made, or the error for a name
        /// that is taken.
        /// </summary>
        private nSynchronous makeChannel(nMakeChannel request)
        {
            Channel channel = myRealm.CreateChannel(request.getChannelAttributes(), request.getInitialEID());
            if (channel == null)
            {
                return new nExceptionEvent(nExceptionFactory.nChannelAlreadyExists,
                    request.getChannelAttributes().getName() + " already exists", request.getRequestId());
            }
            request.setChannelAttributes(channel.Attributes);
            return request;
        }

        private void handle(nUserFind request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = myRealm.FindChannel(request.getChannelAttributes().getName());
                if (channel == null)
                {
                    failNotFound(request, request.getChannelAttributes().getName());
                    return;
                }
                request.setChannelAttributes(channel.Attributes);
            }
            send(request);
        }

        /// <summary>
        /// Gives the channels asked for that exist, in the order asked, or, for an empty list,
        /// every channel (in the folder or below it, if one is given: "/p" gives "/p/..." ones).
        /// </summary>
        private void handle(nGetChannelList request)
        {
            lock (myRealm.Lock)
            {
                List<nChannelAttributes> asked = request.getChannelList();
                IEnumerable<Channel> found = asked.Count > 0
                    ? asked.Select(a => myRealm.FindChannel(a.getName())).Where(c => c != null)
                    : myRealm.Channels.Where(c => request.getFolder() == null || c.Name.StartsWith("/" + request.getFolder().Trim('/') + "/"));
                request.setChannelList(found.Select(c => c.Attributes).ToList());
            }
            send(request);
        }

        private void handle(nDeleteChannels request)
        {
            lock (myRealm.Lock)
            {
                request.setResponseAttributes(request.getRequestAttributes().Select(r =>
                {
                    nDeleteChannel delete = (nDeleteChannel)r;
                    Channel channel = myRealm.FindChannel(delete.getChannelAttributes().getName());
                    if (channel == null)
                    {
                        return (fExternalable)new nExceptionEvent(nExceptionFactory.nChannelNotFound,
                            delete.getChannelAttributes().getName() + " not found", delete.getRequestId());
                    }
                    myRealm.DeleteChannel(channel);
                    delete.setChannelAttributes(channel.Attributes);
                    return delete;
                }).ToArray());
            }
            send(request);
        }

        /// <summary>
        /// A publish (no reply): the event is stored on its channel and delivered; a publish to a
        /// channel that is not there is told to the session as an asynchronous error.
        /// </summary>
        private void handle(nPublished request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = myRealm.FindChannel(request.getChannelAttributesId());
                if (channel != null)
                {
                    myRealm.Publish(channel, request);
                }
                else
                {
                    send(new nExceptionEvent(nExceptionFactory.nChannelNotFound, "Channel " + request.getChannelAttributesId() + " not found", 0));
                }
            }
        }

        /// <summary>
        /// Subscribes this session to a channel: the request back first, then the stored events
        /// from the start event id asked for (none for -1), then what is published.
        /// </summary>
        private void handle(nUserSubscribe request)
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
                    subscribeQueue(channel, request, selector);
                    return;
                }
                if (request.getNameId() != -1)
                {
                    subscribeDurable(request, channel, selector);
                    return;
                }
                channel.Subscriptions.RemoveAll(s => s.Session == this && s.NameId == request.getNameId());
                channel.Subscriptions.Add(new Subscription(this, selector, request.getNameId(), request.sendPurge()));
                myRealm.ConnectionChanged(channel, this, request.getSelector(), nConnectionUpdate.add);
                send(request);
                if (request.getEID() >= 0)
                {
                    foreach (nPublished evt in channel.Events.Where(e => e.getEID() >= request.getEID()).ToArray())
                    {
                        if (Selector.Matches(selector, evt))
                        {
                            send(evt);
                        }
                    }
                }
            }
        }

        private void handle(nRemoveSub request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = myRealm.FindChannel(request.getChannelAttributesId());
                if (channel != null)
                {
                    if (channel.Subscriptions.Any(s => s.Session == this && s.NameId == request.getNameId()))
                    {
                        myRealm.ConnectionChanged(channel, this, null, nConnectionUpdate.del);
                    }
                    channel.Subscriptions.RemoveAll(s => s.Session == this && s.NameId == request.getNameId());
                    if (channel.IsQueue)
                    {
                        myRealm.CloseQueueReader(myRealm.ReaderOf(channel, this, QueueReader.AsyncReaderId));
                    }
                    unsubscribedDurable(channel, request.getNameId());
                }
            }
            send(request);
        }

        /// <summary>
        /// A channel iterator: open and close are answered at once; first, last, next and
        /// previous with the event(s) the selector lets through; a next with nothing after its
        /// event id waits for a publish up to its timeout.
        /// </summary>
        private void handle(nChannelIterate request)
        {
            Selector selector;
            if (!parse(request, request.getSelector(), out selector))
            {
                return;
            }
            lock (myRealm.Lock)
            {
                if (channelOf(request) == null)
                {
                    return;
                }
            }
            switch (request.getCommand())
            {
                case nChannelIterate.sNext when request.getNameId() != -1:
                    iterateDurable(request, selector);
                    return;
                case nChannelIterate.sNext:
                    int prefetch = Math.Max(1, (int)sPrefetchSize.GetValue(request));
                    answerWhen(request.getTimeout(), () =>
                    {
                        Channel channel = myRealm.FindChannel(request.getChannelAttributesId());
                        List<nPublished> events = channel == null ? new List<nPublished>() : channel.Events
                            .Where(e => e.getEID() > request.getEID() && Selector.Matches(selector, e))
                            .Take(prefetch).ToList();
                        if (events.Count == 0)
                        {
                            return false;
                        }
                        request.setEventWindow(events);
                        send(request);
                        return true;
                    }, () => send(request));
                    return;
                case nChannelIterate.sFirst:
                case nChannelIterate.sLast:
                case nChannelIterate.sPrev:
                    lock (myRealm.Lock)
                    {
                        Channel channel = myRealm.FindChannel(request.getChannelAttributesId());
                        request.setEvent(request.getCommand() == nChannelIterate.sFirst ? channel.After(request.getEID() - 1, selector)
                            : channel.Before(request.getCommand() == nChannelIterate.sLast ? long.MaxValue : request.getEID(), selector));
                    }
                    break;
            }
            send(request);
        }

        /// <summary>
        /// The selector the text gives; false, with the selector error sent, if it is refused.
        /// </summary>
        private bool parse(nSynchronous request, string text, out Selector selector)
        {
            try
            {
                selector = Selector.Parse(text);
                return true;
            }
            catch (FormatException e)
            {
                selector = null;
                fail(request, nExceptionFactory.nSelectorParser, e.Message);
                return false;
            }
        }

        private void failNotFound(nSynchronous request, string name)
        {
            fail(request, nExceptionFactory.nChannelNotFound, name + " not found");
        }
    }
}
