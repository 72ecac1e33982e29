/*
 * A queue pop request or reply: the reader asks the channel for the next event or closes, and a
 * reply can bring back one event in evt, several in evts, and a delivery id. performWrite and
 * performRead both use this order: command, reader id, timeout, optional single event, selector,
 * delivery id, event array, auto-ack flag and prefetch size. The connection, filter object,
 * absolute time, window size and maintain-priority flag are never serialized here, so they hold
 * only what is set locally.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.client;

namespace com.lanritro.nirvana.nbase.events
{
    public class nPopQueue : nCachedChannelAttributes
    {
        /// <summary>
        /// Byte-backed so performWrite can cast it straight to a byte; the aliases add no new
        /// values, so only 0 and 1 are valid on the wire.
        /// </summary>
        public enum Command : byte
        {
            Pop = 0,
            Close = 1,
            // The names the readers use: a pop that returns what is there (NEXT) and one that
            // waits out the timeout for an event (WAIT) are both a Pop.
            NEXT = Pop,
            WAIT = Pop,
            CLOSE = Close
        }

        protected nPublished evt;
        protected nPublished[] evts;
        protected bool maintainPriority;

        protected long myAbsoluteTime;
        protected fBaseConnection myCon;
        protected long myDeliveryId;
        protected object myFilter;
        protected String mySelector;
        protected long myTimeout;
        protected Command myCommand;
        protected long myReaderUniqueId;
        protected bool isAutoAck = false;
        /// <summary>
        /// Defaults are no window limit (Int32.MaxValue), a prefetch of one event and auto-ack off;
        /// of these only the prefetch and auto-ack are serialized.
        /// </summary>
        protected int myWindowSize = Int32.MaxValue;
        protected int prefetchSize = 1;

        public nPopQueue()
        {
        }

        /// <summary>
        /// Always a Pop with no reader id, so the reader id stays 0.
        /// </summary>
        public nPopQueue(nChannelAttributes attrib, String selector):
            base(nEventFactory.QUEUE_POP, attrib.getUniqueId())
        {
            mySelector = selector;
            evt = null;
            myCommand = Command.Pop;

        }

        public nPopQueue(nChannelAttributes attrib, Command command, long readerUniqueId, String selector, bool isAutoAck = false)
            : base(nEventFactory.QUEUE_POP, attrib.getUniqueId())
        {
            mySelector = selector;
            evt = null;

            myReaderUniqueId = readerUniqueId;
            myCommand = command;
            this.isAutoAck = isAutoAck;

        }

        /// <summary>
        /// Leaves the selector null and auto-ack off.
        /// </summary>
        public nPopQueue(nChannelAttributes attrib, Command command, long readerUniqueId)
            : base(nEventFactory.QUEUE_POP, attrib.getUniqueId())
        {
            evt = null;

            myReaderUniqueId = readerUniqueId;
            myCommand = command;

        }

        public override nEvent createInstance()
        {
            return new nPopQueue();
        }

        public fBaseConnection getConnection()
        {
            return myCon;
        }

        public void setConnection(fBaseConnection con)
        {
            myCon = con;
        }

        public long getTimeout()
        {
            return myTimeout;
        }

        public String getSelector()
        {
            return mySelector;
        }

        public void setFilter(object filter)
        {
            myFilter = filter;
        }

        public object getFilter()
        {
            return myFilter;
        }

        public void setTimeout(long timeout)
        {
            myTimeout = timeout;
        }

        public void setAbsoluteTime(long time)
        {
            myAbsoluteTime = time;
        }

        public long getAbsoluteTime()
        {
            return myAbsoluteTime;
        }

        public long getDeliveryId()
        {
            return myDeliveryId;
        }

        public void setDeliveryId(long myID)
        {
            myDeliveryId = myID;
        }

        public void setEvent(nPublished nevent)
        {
            evt = nevent;
        }

        public nPublished getEvent()
        {
            return evt;
        }

        public nPublished[] getEvents()
        {
            return evts;
        }
        public void setEvents(nPublished[] events)
        {
            evts = events;
        }
        public int getWindowSize()
        {
            return myWindowSize;
        }
        public void setWindowSize(int myWindowSize)
        {
            this.myWindowSize = myWindowSize;
        }

        public bool isMaintainPriority()
        {
            return maintainPriority;
        }

        public void setMaintainPriority(bool maintainPriority)
        {
            this.maintainPriority = maintainPriority;
        }
        public Command getCommand()
        {
            return myCommand;
        }
        public long getReaderUniqueId()
        {
            return myReaderUniqueId;
        }
        public int getPrefetchSize()
        {
            return prefetchSize;
        }
        public void setPrefetchSize(int prefetch)
        {
            prefetchSize = prefetch;
        }

        public bool getAutoAck()
        {
            return isAutoAck;
        }
        public void setisAutoAck(bool isAutoAck)
        {
            this.isAutoAck = isAutoAck;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            byte sw = ois.readByte();
            // IsDefined works on the raw byte because the enum's underlying type is byte. For
            // example, 1 becomes Close, while 2 throws nIllegalArgumentException before any later
            // field is read.
            if (!Enum.IsDefined(typeof(Command), sw))
            {
                throw new nIllegalArgumentException("Invalid nPopQueue command value: " + sw);
            }
            else
            {
                myCommand = (Command)sw;
            }
            myReaderUniqueId = ois.readLong();
            myTimeout = ois.readLong();
            // The boolean says whether a single event follows; when it is false, evt keeps its
            // earlier value.
            if (ois.readBoolean())
            {
                evt = (nPublished)ois.readEvent();
            }
            mySelector = ois.readString();
            myDeliveryId = ois.readLong();
            int len = ois.readInt();
            // A negative count is rejected; a count of 0 leaves evts unchanged, which is null on
            // an instance from createInstance.
            if (len < 0)
            {
                throw new nIllegalArgumentException("Invalid nPopQueue event count: " + len);
            }
            if (len != 0)
            {
                List<nPublished> events = new List<nPublished>();
                for (int i = 0; i < len; i++)
                {
                    events.Add((nPublished)ois.readEvent());
                }
                evts = events.ToArray();
            }
            
            isAutoAck = ois.readBoolean();
            prefetchSize = ois.readInt();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeByte((byte)myCommand);
            oos.writeLong(myReaderUniqueId);
            oos.writeLong(myTimeout);

            // A null event is sent as a false flag with no event, so the reader keeps evt null.
            if (evt == null)
            {
                oos.writeBoolean(false);
            }
            else
            {
                oos.writeBoolean(true);
                oos.writeEvent(evt);
            }
            oos.writeString(mySelector);
            oos.writeLong(myDeliveryId);
            // A null array is sent as count 0, the same as an empty one, so both arrive as a null
            // evts.
            if (evts != null)
            {
                oos.writeInt(evts.Length);
                for (int i = 0; i < evts.Length; i++)
                {
                    oos.writeEvent(evts[i]);
                }
            }
            else
            {
                oos.writeInt(0);
            }
            oos.writeBoolean(isAutoAck);
            oos.writeInt(prefetchSize);
        }
    }
}
