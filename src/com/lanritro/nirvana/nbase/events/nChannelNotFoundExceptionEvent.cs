/*
 * Extends the exception event's wire form with one long, the channel attributes ID, written and
 * read after the base fields so the two methods stay symmetrical.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nChannelNotFoundExceptionEvent : nExceptionEvent
	{
		private long myChannelAttributesId;

		public nChannelNotFoundExceptionEvent()
		{
		}

		public override nEvent createInstance()
		{
			return new com.lanritro.nirvana.nbase.events.nChannelNotFoundExceptionEvent();
		}

		public override void performRead(fEventInputStream ois)
		{
			base.performRead(ois);
			myChannelAttributesId = ois.readLong();
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeLong(myChannelAttributesId);
		}
	}
}
