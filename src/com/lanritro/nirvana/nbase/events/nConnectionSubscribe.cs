/*
 * Requests a connection to the channel with the given unique ID, with a flag saying whether
 * updates are wanted, and adds that flag as one boolean after the base fields on the wire.
 */
namespace com.lanritro.nirvana.nbase.events
{
    public class nConnectionSubscribe : nCachedChannelAttributes
	{
		private bool myUpdateFlag;

		public nConnectionSubscribe()
		{
		}

        public nConnectionSubscribe(nChannelAttributes attrib, bool updates)
            :  base(nEventFactory.USER_CONNECTION_REQUEST, attrib.getUniqueId())
		{
			myUpdateFlag = updates;
			// Starts as not synchronous; setSynchronous can change isSync afterwards.
			isSync = false;
		}

		public override nEvent createInstance()
		{
			return new com.lanritro.nirvana.nbase.events.nConnectionSubscribe();
		}

		public bool getUpdateFlag()
		{
			return myUpdateFlag;
		}

		public void setSynchronous(bool flag)
		{
			isSync = flag;
		}

		public override void performRead(com.lanritro.foundation.io.fEventInputStream ois)
		{
			base.performRead(ois);
			myUpdateFlag = ois.readBoolean();
		}

		public override void performWrite(com.lanritro.foundation.io.fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeBoolean(myUpdateFlag);
		}
	}
}
