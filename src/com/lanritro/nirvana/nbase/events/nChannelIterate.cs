/*
 * Carries a channel iteration request (a command code, event ID, timeout, selector, name ID and
 * session ID) together with an optional single published event, an optional window of events and a
 * prefetch size, and serializes them in a fixed field order. The two argument constructors tag the
 * event with the CHANNEL_ITERATE type and the channel's unique ID. createInstance yields a blank
 * instance whose fields performRead then fills. The connection, filter and absolute time are set
 * through accessors, and performWrite does not write them to the stream, so they exist only on the
 * local object.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	public class nChannelIterate :	nCachedChannelAttributes
	{
		/// <summary>
		/// Command codes compared against getCommand; the values run 0 to 3 and then 5 and 6, so
		/// they are distinct but not contiguous.
		/// </summary>
		public const int sClose = 6;
		public const int sFirst = 0;
		public const int sLast = 1;
		public const int sNext = 2;
		public const int sOpen = 5;
		public const int sPrev = 3;

		/// <summary>
		/// The command values under the names the client compares getCommand with.
		/// </summary>
		public static class Command
		{
			public const int Close = sClose;
		}
		protected long myAbsoluteTime;
		protected int myCommand;
		protected com.lanritro.foundation.io.fBaseConnection myCon;
		protected long myEID;
		protected com.lanritro.nirvana.nbase.events.nPublished myEvent;
		/// <summary>
		/// Event window. It stays null when a received message carried a count of zero, and
		/// performWrite sends both null and an empty list as count 0.
		/// </summary>
		protected List<nPublished> myEvents;
		protected System.Object myFilter;
		protected long myNameId;
		protected string mySelector;
		protected long mySessionId;
        protected long myTimeout;
        protected int prefetchSize;

		public nChannelIterate()
		{
		}
        /// <summary>
        /// Leaves prefetchSize at 0, which is the value performWrite then sends.
        /// </summary>
        public nChannelIterate(nChannelAttributes attrib, long eid, long timeout, int command, string selector, long nameId, long sessionId)
            : base(nEventFactory.CHANNEL_ITERATE, attrib.getUniqueId())
		{
			myTimeout = timeout;
			myEID = eid;
			myCommand = command;
			mySelector = selector;
			myNameId = nameId;
			mySessionId = sessionId;
		}

		public nChannelIterate(nChannelAttributes attrib, long eid, long timeout, int command, string selector, long nameId, long sessionId, int prefetchSize)
            : base(nEventFactory.CHANNEL_ITERATE, attrib.getUniqueId())
		{
			myTimeout = timeout;
			myEID = eid;
			myCommand = command;
			mySelector = selector;
			myNameId = nameId;
			mySessionId = sessionId;
            this.prefetchSize = prefetchSize;
		}

		public override nEvent createInstance()
		{
			return new com.lanritro.nirvana.nbase.events.nChannelIterate();
		}

		public int getCommand()
		{
			return myCommand;
		}

		public nPublished getEvent()
		{
			return myEvent;
		}

		public long getSessionId()
		{
			return mySessionId;
		}

		public long getTimeout()
		{
			return myTimeout;
		}

		public long getEID()
		{
			return myEID;
		}

		public void setEvent(nPublished evt)
		{
			myEvent = evt;
		}

		public void setAbsoluteTime(long time)
		{
			myAbsoluteTime = time;
		}

		public long getAbsoluteTime()
		{
			return myAbsoluteTime;
		}

		public com.lanritro.foundation.io.fBaseConnection getConnection()
		{
			return myCon;
		}

		public void setConnection(com.lanritro.foundation.io.fBaseConnection con)
		{
			myCon = con;
		}

		public System.Object getFilter()
		{
			return myFilter;
		}

		public void setFilter(System.Object obj)
		{
			myFilter = obj;
		}

		public string getSelector()
		{
			return mySelector;
		}

		public long getNameId()
		{
			return myNameId;
		}

        public List<nPublished> getEventWindow()
		{
			return myEvents;
		}

        public void setEventWindow(List<nPublished> vec)
		{
			myEvents = vec;
		}

		/// <summary>
		/// Reads fields in exactly the order performWrite writes them: base fields, command, EID,
		/// timeout, selector, name ID, session ID, a presence flag and event, an event count and
		/// events, then prefetch size. Any change must be made in both methods or every later field
		/// is misread.
		/// </summary>
		public override void performRead(com.lanritro.foundation.io.fEventInputStream ois)
		{
			base.performRead(ois);
			myCommand = ois.readInt();
			myEID = ois.readLong();
			myTimeout = ois.readLong();
			mySelector = ois.readString();
			myNameId = ois.readLong();
			mySessionId = ois.readLong();
			bool b = ois.readBoolean();
			if (b)
			{
				myEvent =	(nPublished)(System.Object)ois.readEvent();
			}
			else
			{
				myEvent = null;
			}
			int size = ois.readInt();
			// A count of zero skips the assignment, so myEvents keeps whatever it held, which is
			// null on an instance from createInstance.
			if (size != 0)
			{
                myEvents = new List<nPublished>();
				for (int i = 0; i < size; i++)
				{
					System.Object obj = ois.readEvent();
					nPublished evt = (nPublished)obj;
					myEvents.Add(evt);
				}
			}
            prefetchSize = ois.readInt();
		}

		public override void performWrite(com.lanritro.foundation.io.fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeInt(myCommand);
			oos.writeLong(myEID);
			oos.writeLong(myTimeout);
			oos.writeString(mySelector);
			oos.writeLong(myNameId);
			oos.writeLong(mySessionId);
			// The boolean lets performRead tell a null event apart from an encoded one.
			if (myEvent != null)
			{
				oos.writeBoolean(true);
				oos.writeEvent(myEvent);
			}
			else
			{
				oos.writeBoolean(false);
			}
			if (myEvents != null)
			{
				oos.writeInt(myEvents.Count);
				for (int i = 0; i < myEvents.Count; i++)
				{
					nPublished obj = myEvents[i];
					oos.writeEvent(obj);
				}
			}
			else
			{
				oos.writeInt(0);
			}
            oos.writeInt(prefetchSize);
		}

		/// <summary>
		/// Starts from the base Clone, copies the listed scalar fields and deep-clones the single
		/// event through its own getClone; any exception raised while cloning turns into a null
		/// return.
		/// </summary>
		public com.lanritro.foundation.io.fBaseEvent getClone()
		{
			try
			{
				com.lanritro.nirvana.nbase.events.nChannelIterate clone =	(com.lanritro.nirvana.nbase.events.nChannelIterate)Clone();
				clone.myCommand = myCommand;
				clone.myEID = myEID;
				clone.myTimeout = myTimeout;
				clone.mySelector = mySelector;
				clone.myNameId = myNameId;
				if (myEvent != null)
				{
					clone.myEvent =	(nPublished)(System.Object)myEvent.getClone();
				}
				return clone;
			}
			catch (System.Exception)
			{
				return null;
			}
		}
	}
}
