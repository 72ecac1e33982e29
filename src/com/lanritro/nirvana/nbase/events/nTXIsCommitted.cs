/*
 * Asks for, and carries back, the outcome of a transaction identified by its id. The state starts
 * as UNKNOWN and is replaced by setState or performRead. isCommitted and isAborted compare the
 * state against the COMMITTED and ABORTED constants. After the base fields, the wire form is id,
 * TTL, state.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	public class nTXIsCommitted : nSynchronous
	{
		public static int ABORTED = 3;
		public static int COMMITTED = 2;
		public static int UNKNOWN = 1;
		private int myState;
		private long myTTL;
		private long myTXId;

		public nTXIsCommitted():base()
		{
		  myState = UNKNOWN;
		}

		public nTXIsCommitted(long id) : base(nEventFactory.USER_TX_ISCOMMITTED)
		{
			myTXId = id;
			myState = UNKNOWN;
		}

		public nTXIsCommitted(nChannelAttributes attrib, long id) : base(nEventFactory.USER_TX_ISCOMMITTED)
		{
			myTXId = id;
			myState = UNKNOWN;
		}

		public override nEvent createInstance()
		{
			return new nTXIsCommitted();
		}

		public bool isCommitted()
		{
			return myState == COMMITTED;
		}

		public bool isAborted()
		{
			return myState == ABORTED;
		}

		public void setState(int p_state)
		{
			myState = p_state;
		}

		/// <summary>
		/// The key and the transaction id are the same field, so setKey also changes what getTXId
		/// returns.
		/// </summary>
		public void setKey(long key)
		{
			myTXId = key;
		}

		public long getKey()
		{
			return myTXId;
		}

		public long getTXId()
		{
			return myTXId;
		}

		public long getTTL()
		{
			return myTTL;
		}

		public int getState()
		{
			return myState;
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
			myState = ois.readInt();
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeLong(myTXId);
			oos.writeLong(myTTL);
			oos.writeInt(myState);
		}
	}
}
