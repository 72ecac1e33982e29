/*
 * Carries a transaction's published events together with its commit details as a synchronous
 * event. After the base fields, the stream holds: channel attributes id, transaction id, an int
 * count, each event's own encoding, TTL and publish time. performRead rebuilds the list in that
 * same order.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;
namespace com.lanritro.nirvana.nbase.events
{
	public class nTXPublishCommit : nSynchronous, nTransactionalEvent
	{
		protected long myChannelAttributeId;
		protected List<nPublished> myEvents;
		protected long myTTL;
		protected long myTXId;
		protected long myPublishTime = -1;
		public nTXPublishCommit() : base()
		{
		}

		public nTXPublishCommit(long channelId, List<nPublished> events, long txid, long TTL, long publishTime) : base(nEventFactory.USER_TX_PUBLISH_COMMIT)
		{
			myTXId = txid;
			myEvents = events;
			myChannelAttributeId = channelId;
			myTTL = TTL;
			myPublishTime = publishTime;
		}

		public long getChannelAttributesId()
		{
			return myChannelAttributeId;
		}

    public override nEvent createInstance()
    {
		return new nTXPublishCommit();
    }

    public long getTXId()
		{
			return myTXId;
		}

		public long getTTL()
		{
			return myTTL;
		}

		public List<nPublished> getEvents()
		{
			return myEvents;
		}

		public long getPublishTime()
		{
			return myPublishTime;
		}

		public override void performRead(fEventInputStream ois)
		{
			base.performRead(ois);
			myChannelAttributeId = ois.readLong();
			myTXId = ois.readLong();
			// A count of zero or less leaves an empty list, since the loop never runs.
			int eventCount = ois.readInt();
			myEvents = new List<nPublished>();
			for (int i = 0; i < eventCount; i++)
			{
				nPublished ev = new nPublished();
				ev.setId(9);
				ev.readExternal(ois);
				myEvents.Add(ev);
			}
			myTTL = ois.readLong();
			myPublishTime = ois.readLong();
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeLong(myChannelAttributeId);
			oos.writeLong(myTXId);
			// myEvents must be set before writing. The count written here tells the reader how
			// many event encodings follow.
			oos.writeInt(myEvents.Count);
			for (int i = 0; i < myEvents.Count; i++)
			{
				nPublished ev = myEvents[i];
				ev.writeExternal(oos);
			}
			oos.writeLong(myTTL);
			oos.writeLong(myPublishTime);
		}
	}
}
