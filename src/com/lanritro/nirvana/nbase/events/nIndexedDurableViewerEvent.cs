/*
 * Carries a shared-durable iteration request and, on the way back, the events found. The body
 * follows the base request id and channel id: command, durable id, current event id, then a count
 * and that many events written through the stream's event writer. createInstance gives the empty
 * object that a received event is read into.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// Asks for the next events of a shared durable after the current event id (command 1); the
    /// reply carries them.
    /// </summary>
    public class nIndexedDurableViewerEvent : nCachedChannelAttributes
    {
        private int myCommand;
        private long myDurableId;
        private long myCurrentEid;
        private List<nPublished> myEvents;

        public nIndexedDurableViewerEvent()
        {
        }

        public nIndexedDurableViewerEvent(int command, long channelUniqueId, long durableId)
            : base(nEventFactory.SHARED_DURABLE_ITERATE, channelUniqueId)
        {
            myCommand = command;
            myDurableId = durableId;
        }

        public override nEvent createInstance()
        {
            return new nIndexedDurableViewerEvent();
        }

        public long getDurableId()
        {
            return myDurableId;
        }

        public long getCurrentEid()
        {
            return myCurrentEid;
        }

        public void setCurrentEid(long eid)
        {
            myCurrentEid = eid;
        }

        public List<nPublished> getEvents()
        {
            return myEvents;
        }

        public void setEvents(List<nPublished> events)
        {
            myEvents = events;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myCommand = ois.readInt();
            myDurableId = ois.readLong();
            myCurrentEid = ois.readLong();
            int count = ois.readInt();
            // A count of 0 or less reads back as null, not an empty list. So a sender holding an
            // empty list and one holding null both give a receiver whose getEvents() is null.
            myEvents = count > 0 ? new List<nPublished>(count) : null;
            for (int i = 0; i < count; i++)
            {
                // A non-null event of any other type than nPublished fails the cast with
                // InvalidCastException.
                myEvents.Add((nPublished)ois.readEvent());
            }
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeInt(myCommand);
            oos.writeLong(myDurableId);
            oos.writeLong(myCurrentEid);
            // The count goes ahead of the events so that performRead knows how many readEvent
            // calls to make.
            oos.writeInt(myEvents == null ? 0 : myEvents.Count);
            if (myEvents != null)
            {
                foreach (nPublished evt in myEvents)
                {
                    oos.writeEvent(evt);
                }
            }
        }
    }
}
