/*
 * Bundles one or more published events with a target list and serialises them; the targets are
 * either stream names (IsStreams true) or numeric data group ids (IsStreams false), depending on
 * which constructor was used. A single event may be held in myEvent or wrapped in myEvents, and
 * performWrite prefers myEvents whenever it is set. Both performWrite and performRead use the same
 * order: base fields, a flag byte, an event count with the events, then a target count with the
 * targets. createInstance returns a blank instance from the protected constructor, which
 * performRead then fills.
 */
using System.Collections.Generic;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;

namespace com.lanritro.nirvana.nbase.events
{
    public class nDataStreamPublish : nSynchronous
    {
        /// <summary>
        /// Holds the lone event when myEvents is null; performWrite falls back to it in that case.
        /// </summary>
        private nPublished myEvent;

        private nPublished[] myEvents;

        private string[] myStreams;

        private bool isRegisteredEvent = false;

        private long[] myDataGroups;

        private bool IsStreams = false;

        /// <summary>
        /// Defaults to true; the overloads without a pubToAll argument chain with true.
        /// </summary>
        private bool IsPubToAllGroups = true; 

        public nDataStreamPublish(nPublished evt, string streams) : this()
        {
            myEvent = evt;
            myStreams = new string[1];
            myStreams[0] = streams;
            IsStreams = true;
        }

        public nDataStreamPublish(nPublished evt, string[] streams) : this()
        {
            myEvent = evt;
            myStreams = streams;
            IsStreams = true;
        }

        public nDataStreamPublish(nPublished[] evt, string streams) : this()
        {
            myEvents = evt;
            myStreams = new string[1];
            myStreams[0] = streams;
            IsStreams = true;
        }

        public nDataStreamPublish(nPublished[] evt, string[] streams) : this(evt, streams, true)
        {
        }

        public nDataStreamPublish(nPublished[] evt, string[] streams, bool pubToAll) : this()
        {
            myEvents = evt;
            myStreams = streams;
            IsStreams = true;
            IsPubToAllGroups = pubToAll;
        }

        public nDataStreamPublish(nPublished evt, long dataGroup) : this()
        {
            myEvent = evt;
            myDataGroups = new long[1];
            myDataGroups[0] = dataGroup;
            IsStreams = false;
        }

        /// <summary>
        /// Unlike the other single-event overloads, this one stores the event in a one-element
        /// myEvents array, so getEvent stays null.
        /// </summary>
        public nDataStreamPublish(nPublished evt, long[] dataGroup) : this()
        {
            myEvents = new nPublished[1];
            myEvents[0] = evt;
            myDataGroups = dataGroup;
            IsStreams = false;
        }

        public nDataStreamPublish(nPublished[] evt, long dataGroup) : this()
        {
            myEvents = evt;
            myDataGroups = new long[1];
            myDataGroups[0] = dataGroup;
            IsStreams = false;
        }

        public nDataStreamPublish(nPublished[] evt, long[] dataGroup) : this(evt, dataGroup, true)
        {
        }

        public nDataStreamPublish(nPublished[] evt, long[] dataGroup, bool pubToAll) : this()
        {
            myEvents = evt;
            myDataGroups = dataGroup;
            IsStreams = false;
            IsPubToAllGroups = pubToAll;
        }

        public virtual nPublished[] getEvents()
        {
            return myEvents;
        }
        public nPublished getEvent()
        {
            return myEvent;
        }
        public virtual string[] getStreams()
        {
            return myStreams;
        }
        public virtual long[] getGroups()
        {
            return myDataGroups;
        }
        public virtual void setEvents(nPublished[] events)
        {
            myEvents = events;
        }
        public virtual void setStreams(string[] streams)
        {
            myStreams = streams;
        }
        public virtual bool isStreams()
        {
            return IsStreams;
        }

        public bool isRegistered()
        {
            return isRegisteredEvent;
        }

        public void setRegistered(bool reg)
        {
            isRegisteredEvent = reg;
        }

        /// <summary>
        /// Sets only the event type; every other constructor chains here first, and createInstance
        /// uses it for instances that performRead fills.
        /// </summary>
        protected internal nDataStreamPublish() : base(nEventFactory.DATA_STREAM_PUBLISH)
        {

        }

        public bool publishToAllGroups()
        {
            return IsPubToAllGroups;
        }

        public override nEvent createInstance()
        {
            return new nDataStreamPublish();
        } 

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // Flag bits: 0 stream targets, 1 the inherited isSync, 2 registered, 3 publish to all
            // groups; a stream target that is both synchronous and to all groups gives 1 + 2 + 8 =
            // 11.
            byte flag = 0;
            if (IsStreams)
                flag |= (1 << 0);
            if (isSync)
                flag |= (1 << 1);

            if (isRegisteredEvent)
                flag |= (1 << 2);

            if (IsPubToAllGroups)
                flag |= (1 << 3);

            oos.writeByte(flag);

            // With myEvents null the count is written as 1, so myEvent must then be set or the
            // call fails.
            if (myEvents != null)
            {
                oos.writeInt(myEvents.Length);
                for (int i = 0; i < myEvents.Length; i++)
                {
                    // Setting the id changes the caller's own event objects, not copies, and the
                    // change stays after the write.
                    myEvents[i].setId(9);
                    myEvents[i].writeExternal(oos);
                }

            }
            else
            {
                oos.writeInt(1);
                myEvent.setId(9);
                myEvent.writeExternal(oos);
            }

            // Only the list chosen by IsStreams is written, so that list must be non-null; the
            // other one is ignored.
            if (IsStreams)
            {
                oos.writeInt(myStreams.Length);
                for (int i = 0; i < myStreams.Length; i++)
                {
                    oos.writeString(myStreams[i]);
                }
            }
            else
            {
                oos.writeInt(myDataGroups.Length);
                for (int i = 0; i < myDataGroups.Length; i++)
                {
                    oos.writeLong(myDataGroups[i]);
                }
            }
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            byte flag = ois.readByte();
            // Decodes the same four bits that performWrite sets, so the bit positions must match
            // on both sides.
            IsStreams = ((flag & (1 << 0)) != 0);
            isSync = ((flag & (1 << 1)) != 0);
            isRegisteredEvent = ((flag & (1 << 2)) != 0);
            IsPubToAllGroups = ((flag & (1 << 3)) != 0);
            int count = ois.readInt();
            // A count of 1 is read into the single-event field, so getEvents is null after a
            // one-event read.
            if(count != 1)
            {
                List<nPublished> events = new List<nPublished>();
                for (int i = 0; i < count; i++)
                {
                    nPublished evt = new nPublished();
                    // The id is set to 9 before reading, matching the value set before writing,
                    // and is set to 10 once the event has been read.
                    evt.setId(9);
                    evt.readExternal(ois);
                    evt.setId(10);
                    events.Add(evt);
                }
                myEvents = events.ToArray();
            }
            else
            {
                myEvent = new nPublished();
                myEvent.setId(9);
                myEvent.readExternal(ois);
                myEvent.setId(10);
            }
            
            // IsStreams has already been restored from the flag byte, so the targets are read in
            // the form the writer chose.
            if (IsStreams)
            {
                int streamCount = ois.readInt();
                List<string> streams = new List<string>();
                for (int i = 0; i < streamCount; i++)
                {
                    streams.Add(ois.readString());
                }
                myStreams = streams.ToArray();
            }
            else
            {
                int groupCount = ois.readInt();
                List<long> groups = new List<long>();
                for (int i = 0; i < groupCount; i++)
                {
                    groups.Add(ois.readLong());
                }
                myDataGroups = groups.ToArray();
            }
        }
    }
}
