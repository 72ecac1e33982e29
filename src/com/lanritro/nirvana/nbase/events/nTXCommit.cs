/*
 * Commit request for a transaction, tied to a channel by its attributes id. It carries the
 * transaction id, a start and end event id, a TTL and a publish time. The two constructors differ
 * only in whether a request id is passed to the synchronous base. The start and end event ids have
 * no constructor argument; they come from their setters or from the stream. Serialisation writes
 * the base fields and then six longs in a fixed order that performRead mirrors.
 */
using com.lanritro.foundation.io;
namespace com.lanritro.nirvana.nbase.events
{
	public class nTXCommit : nSynchronous, nTransactionalEvent
	{
		protected long myChannelAttributeId;
		protected long myEndEID;
		protected long myStartEID;
		protected long myTTL;
		protected long myTXId;
		/// <summary>
		/// -1 remains when no publish time has been given, as on an instance built by the
		/// parameterless constructor before performRead runs.
		/// </summary>
		protected long myPublishTime = -1;
		public nTXCommit()
		{
		}

		public nTXCommit(long channelId, long id, long ttl, long publishTime) : base(nEventFactory.USER_TX_COMMIT)
		{
			myChannelAttributeId = channelId;
			myTXId = id;
			myTTL = ttl;
			this.myPublishTime = publishTime;
		}
		public nTXCommit(long channelId, long id, int requestId, long ttl, long publishTime) : base(nEventFactory.USER_TX_COMMIT, requestId)
		{
			myChannelAttributeId = channelId;
			myTXId = id;
			myTTL = ttl;
			this.myPublishTime = publishTime;
		}

		public long getChannelAttributesId()
		{
			return myChannelAttributeId;
		}

		public override nEvent createInstance()
		{
			return new nTXCommit();
		}

		public long getTXId()
		{
			return myTXId;
		}

		public long getStartEID()
		{
			return myStartEID;
		}

		public void setStartEID(long eid)
		{
			myStartEID = eid;
		}

		public long getEndEID()
		{
			return myEndEID;
		}

		public void setEndEID(long eid)
		{
			myEndEID = eid;
		}

		public long getTTL()
		{
			return myTTL;
		}

		public void setTTL(long ttl)
		{
			myTTL = ttl;
		}

		public long getPublishTime()
		{
			return myPublishTime;
		}

		public void setPublishTime(long newPublishTime)
		{
			this.myPublishTime = newPublishTime;
		}

		public override void performRead(fEventInputStream ois)
		{
			base.performRead(ois);
			myTXId = ois.readLong();
			myStartEID = ois.readLong();
			myEndEID = ois.readLong();
			myChannelAttributeId = ois.readLong();
			myTTL = ois.readLong();
			this.myPublishTime = ois.readLong();
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeLong(myTXId);
			oos.writeLong(myStartEID);
			oos.writeLong(myEndEID);
			oos.writeLong(myChannelAttributeId);
			oos.writeLong(myTTL);
			oos.writeLong(this.myPublishTime);
		}
	}
}
