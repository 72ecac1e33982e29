/*
 * User find request bound to a set of channel attributes. It adds no fields, so reading and
 * writing only delegate to the base user event.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	public class nUserFind : nBaseUser
	{
		public nUserFind():base()
		{
		}

		public nUserFind(nChannelAttributes attrib) : base(nEventFactory.USER_FIND, attrib)
		{
		}

		public override nEvent createInstance()
		{
			return new nUserFind();
		}

		public override void performRead(fEventInputStream ois)
		{
			base.performRead(ois);
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
		}
	}
}
