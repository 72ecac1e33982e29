/*
 * Heartbeat event of type CLIENTHEARTBEAT that carries a server timestamp and a server queue size.
 * performWrite appends the time as a long and the queue size as an int after the base fields, and
 * performRead reads them back in that same order.
 */
namespace com.lanritro.nirvana.nbase.events
{
    public class nClientHeartBeat : nSynchronous
	{
		private int myServerQueueSize;
		private long myServerTime;

		public nClientHeartBeat() : base(nEventFactory.CLIENTHEARTBEAT)
		{
		}

		public override nEvent createInstance()
		{
			return new com.lanritro.nirvana.nbase.events.nClientHeartBeat();
		}

		public int getServerQueueSize()
		{
			return myServerQueueSize;
		}

		public void setServerQueueSize(int serverQueueSize)
		{
			myServerQueueSize = serverQueueSize;
		}

		public long getServerTime()
		{
			return myServerTime;
		}

		public void setServerTime(long serverTime)
		{
			myServerTime = serverTime;
		}

		public override void performRead(com.lanritro.foundation.io.fEventInputStream ois)
		{
			base.performRead(ois);
			myServerTime = ois.readLong();
			myServerQueueSize = ois.readInt();
		}

		public override void performWrite(com.lanritro.foundation.io.fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeLong(myServerTime);
			oos.writeInt(myServerQueueSize);
		}
	}
}
