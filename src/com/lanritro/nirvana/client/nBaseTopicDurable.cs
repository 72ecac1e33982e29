/*
 * A durable on a topic on which every removal overload throws. Its viewer browses the parent
 * channel through a channel iterator that opens just past the durable's stored event ID.
 * Acknowledge and rollback each send a named ack or rollback for a single event over the durable's
 * channel, tagged with the durable's id.
 */
using System;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// A Durable Topic/Subscriber NamedObject
	/// </summary>

    public abstract class nBaseTopicDurable : nDurable
    {
        private const String PURGE_NOT_SUPPORTED_MSG = "Events removal is not supported for non shared durables.";
        /// <summary>
        /// DEFAULT_SHARED_QUEUE_ID (-1) fills the base length argument, and the durable is created
        /// with an empty selector.
        /// </summary>
        internal nBaseTopicDurable(nChannelImpl channel, String name, long id, long eid, bool persistent, bool clusterWide) : base(channel, name, id, eid, persistent, clusterWide, DEFAULT_SHARED_QUEUE_ID, "")
        {
        }

        /// <summary>
        /// Each removal overload throws nIllegalStateException with the same message and changes
        /// nothing.
        /// </summary>
        public override void remove(long eid)
        {
            throw new nIllegalStateException(PURGE_NOT_SUPPORTED_MSG);
        }

        public override void remove(long start, long end)
        {
            throw new nIllegalStateException(PURGE_NOT_SUPPORTED_MSG);
        }

        public override void removeAll()
        {
            throw new nIllegalStateException(PURGE_NOT_SUPPORTED_MSG);
        }

        public override void remove(String filter)
        {
            throw new nIllegalStateException(PURGE_NOT_SUPPORTED_MSG);
        }

        public override nDurableViewer createViewer()
        {
            return new nBaseTopicDurableViewer(this);
        }

        internal class nBaseTopicDurableViewer : nDurableViewer
        {
            private const int VIEWER_WAIT_TIME = 1000;
            private const int ITERATOR_OPEN_EID_OFFSET = 1;
            private nChannelImpl channel;
            private nChannelIterator iterator;
            private bool closed;

            internal nBaseTopicDurableViewer(nDurable durable) : base(durable)
            {
                // Registering with the durable lets nDurable.close reach this viewer and close it.
                durable.viewerAdded(this);
                this.channel = durable.channel;
                initIterator();
            }

            
            private void initIterator()
            {
                // The iterator is opened on the session's channel that matches this durable's
                // channel attributes.
                nChannel activeChannel = channel.mySession.findChannel(channel.getChannelAttributes());
                long eid = durable.getEID();
                // Browsing starts one past the stored EID: an EID of 41 opens at 42, while
                // DEFAULT_START_EID (-1) is passed unchanged.
                if (eid != nDurable.DEFAULT_START_EID)
                {
                    eid++;
                }
                iterator = activeChannel.createIterator(durable.getSelector(), eid);
            }

            public override void close()
            {
                // The first call under the lock unregisters the viewer and closes the iterator;
                // later calls do nothing.
                lock(this)
                {
                    if (!closed)
                    {
                        durable.viewerDeleted(this);
                        iterator.close();
                        closed = true;
                    }
                }
            }

            public override nConsumeEvent next()
            {
                if (closed)
                {
                    throw new nIllegalStateException("Durable viewer has already been closed.");
                }
                try
                {
                    // Waits up to VIEWER_WAIT_TIME (1000) for an event. A timeout yields null, so
                    // null means nothing arrived within the wait.
                    return iterator.getNext(VIEWER_WAIT_TIME);
                }
                catch (nRequestTimedOutException)
                {
                    return null;
                }
            }
        }
        public override void acknowledge(nConsumeEventToken eventToken, bool isSynchronous)
        {
            // The one event ID is sent both as the lead ID and as a one-element array, together
            // with this durable's id.
            long[] eids = new long[1];
            eids[0] = eventToken.getEventId();
            channel.sendNamedAck(eventToken.getEventId(), eids, id, isSynchronous, false);
        }

        public override void rollback(nConsumeEventToken eventToken, bool isSynchronous)
        {
            // Same shape as acknowledge, but sent as a named rollback.
            long[] eids = new long[1];
            eids[0] = eventToken.getEventId();
            channel.sendNamedRollback(eventToken.getEventId(), eids, id, isSynchronous, false);
        }
    }
}
