/*
 * Ships a transaction's published events without committing them, as an asynchronous event. Unlike
 * the commit variant, its stream methods do not call the base versions, and the TTL comes before
 * the event count. The order is channel attributes id, transaction id, TTL, count, then each
 * event's encoding.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;
namespace com.lanritro.nirvana.nbase.events
{
	public class nTXPublishRequest : nEvent, nTransactionalEvent
	{
    protected long myChannelAttributeId;
		protected List<nPublished> myEvents;
		public long myTTL = 0;
		protected long myTXId;
    
    public nTXPublishRequest():base()
    {
    }

    public nTXPublishRequest(long channelId, long txId, List<nPublished> nEvents, long ttl) : base(nEventFactory.USER_TX_PUBLISH_REQUEST)
    {
      myTXId = txId;
      myEvents = nEvents;
      myChannelAttributeId = channelId;
      myTTL = ttl;
    }

    public long getChannelAttributesId()
    {
      return myChannelAttributeId;
    }

    public override nEvent createInstance()
    {
		return new nTXPublishRequest();
    }

    public long getTXId()
    {
      return myTXId;
    }
    
    public List<nPublished> getEvents()
    {
      return myEvents;
    }

    /// <summary>
    /// Returns false no matter how the instance was built.
    /// </summary>
    public override bool isSynchronous()
    {
      return false; 
    }

    public long getTTL()
    {
      return myTTL;
    }

    public override void performRead(fEventInputStream ois)
    {
      myChannelAttributeId = ois.readLong();
      myTXId = ois.readLong();
      myTTL = ois.readLong();
      // A count of zero or less produces an empty list rather than an error.
      int eventCount = ois.readInt();
      myEvents = new List<nPublished>();
      for (int i = 0; i < eventCount; i++)
      {
        nPublished ev = new nPublished();
        ev.setId(9);
        ev.readExternal(ois);
        myEvents.Add(ev);
      }
    }

   public override void performWrite(fEventOutputStream oos)
    {
      oos.writeLong(myChannelAttributeId);
      oos.writeLong(myTXId);
      oos.writeLong(myTTL);
      // The list must be non-null at write time. Its Count becomes the length prefix that
      // performRead loops over.
      oos.writeInt(myEvents.Count);
      for (int i = 0; i < myEvents.Count; i++)
      {
        nPublished ev = myEvents[i];
        ev.writeExternal(oos);
      }
    }
	}
}
