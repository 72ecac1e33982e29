/*
 * Describes an abort for a transaction on a cached channel, carrying the transaction id and a TTL.
 * Both stream methods handle the inherited channel fields first and then the id and TTL as two
 * longs, so read and write must keep that order. createInstance uses the parameterless
 * constructor.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	public class nTXAbort : nCachedChannelAttributes
	{
		protected long myTTL;
		protected long myTXId;
		
		public nTXAbort():base()
		{

		}

		public nTXAbort(long channelAttributeId, long id, long ttl) : base(nEventFactory.USER_TX_ABORT, channelAttributeId)
		{
			myTXId = id;
			myTTL = ttl;
		}

		public override nEvent createInstance()
		{
			return new nTXAbort();
		}

		public long getTXId()
		{
			return myTXId;
		}

		public long getTTL()
		{
			return myTTL;
		}

		public void setTTL(long ttl)
		{
			myTTL = ttl;
		}

		public override void performRead(fEventInputStream ois)
		{
			base.performRead(ois);
			myTXId = ois.readLong();
			myTTL = ois.readLong();
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeLong(myTXId);
			oos.writeLong(myTTL);
		}
	}
}
