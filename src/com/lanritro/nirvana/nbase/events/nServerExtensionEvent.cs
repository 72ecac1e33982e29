/*
 * Carries an opaque byte payload and an optional event dictionary, tagged with a long id, through
 * the event stream. performWrite starts with a flags long that records which optional parts
 * follow. performRead uses the same bits to decide what to read. Both methods must keep the order
 * flags, id, payload, dictionary.
 */
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	public class nServerExtensionEvent : nEvent
	{
		private long uniqueId;
		private byte[] payload;
		
		public nServerExtensionEvent() : base(nEventFactory.SERVER_EXTENSION)
		{
		}
		
		public nServerExtensionEvent(long id, byte[] data, fEventDictionary dic) : base(nEventFactory.SERVER_EXTENSION)
		{
			uniqueId = id;
			payload = data;
			myDictionary = dic;
		}
		
		public long getUniqueId()
		{
			return uniqueId;
		}
		
		public void setUniqueId(long id)
		{
			uniqueId = id;
		}
		
		public override byte[] getData()
		{
			return payload;
		}
		
		public void setData(byte[] data)
		{
			payload = data;
		}
		
		public override void performRead(fEventInputStream ois)
		{
			// Bit 1 means a payload follows and bit 2 means a dictionary follows, so with both
			// present the flags value is 1 + 2 = 3. A part whose bit is clear is not read, and its
			// field keeps whatever value it already had.
			long flags = ois.readLong();
			uniqueId = ois.readLong();
			
			if((flags & 1) != 0)
			{
				payload = ois.readByteArray();
			}
			if((flags & 2) != 0)
			{
				myDictionary = new fEventDictionary();
				myDictionary.readExternal(ois);
			}
		}
		
		public override void performWrite(fEventOutputStream oos)
		{
			long flags = 0;
			if(payload != null)
			{
				flags = flags + 1;
			}
			if(myDictionary != null)
			{
				flags = flags + 2;	
			}
			oos.writeLong(flags);
			oos.writeLong(uniqueId);
			
			if(payload != null)
			{
				oos.writeByteArray(payload);
			}
			if(myDictionary != null)
			{
				myDictionary.writeExternal(oos);
			}
		}

		public override nEvent createInstance()
		{
			return new nServerExtensionEvent();
		}
  }
}
