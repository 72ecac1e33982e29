/*
 * Subscribe request for a channel. It carries the starting event id, a selector, a name id, the
 * session id and four option flags. Both stream methods handle the cached channel fields first,
 * then EID, selector, name id and session id. A final byte packs the purge, reconnect,
 * maintain-priority and paused options. The copy constructor builds a new request from an existing
 * one, including its synchronous setting and request id.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	public class nUserSubscribe : nCachedChannelAttributes
	{
		/// <summary>
		/// These are the flag bits for the option byte. performWrite adds the literal values 0x01,
		/// 0x02, 0x04 and 0x20, so a change here must also be made there.
		/// </summary>
		private const byte sendPurgeRequestFlag = 0x01;
    private const byte isReconnectFlag = 0x02;
    private const byte maintainPriorityFlag = 0x04;
    private const byte isPausedFlag = 0x20;
    protected long myEID;
    protected long myNameId;
    protected String mySelector;
    protected long mySessionId;
    protected Boolean recon = false;
    protected Boolean sendPurgeRequests = false;
    protected Boolean maintainPriority = false;
    protected bool isSubPaused = false;
    /// <summary>
    /// This flag feeds isSynchronous; the copy constructor sets it together with the base isSync
    /// field.
    /// </summary>
    protected bool sync = true;

    public nUserSubscribe():base()
		{
		}

		/// <summary>
		/// The channel is recorded through attrib.getUniqueId(), so attrib must be non-null.
		/// </summary>
		public nUserSubscribe(nChannelAttributes attrib, long startEID, String selector, long nameId, long sessionId, bool purge) : base(nEventFactory.USER_SUBSCRIBE, (attrib.getUniqueId()))
		{
			mySelector = selector;
			myEID = startEID;
			myNameId = nameId;
			mySessionId = sessionId;
			sendPurgeRequests = purge;
		}

		public nUserSubscribe(nUserSubscribe copy) : base(nEventFactory.USER_SUBSCRIBE, copy.myChannelAttributeId)
		{
			mySelector = copy.mySelector;
			myEID = copy.myEID;
			myNameId = copy.myNameId;
			mySessionId = copy.mySessionId;
			sendPurgeRequests = copy.sendPurgeRequests;
			isSync = copy.isSynchronous();
			sync = copy.isSynchronous();
			myUniqueRequestId = copy.myUniqueRequestId;
      isSubPaused = copy.isSubPaused;
    }

    public override nEvent createInstance()
		{
			return new nUserSubscribe();
		}

		public long getEID()
		{
			return myEID;
		}

		public void setEID(long eid)
		{
			myEID = eid;
		}

		public long getNameId()
		{
			return myNameId;
		}

		public void setNameId(long id)
		{
			myNameId = id;
		}

		public long getSessionId()
		{
			return mySessionId;
		}

		public void setSessionId(long id)
		{
			mySessionId = id;
		}

		/// <summary>
		/// Replaces a null selector with an empty string and stores it. Later calls, and any write
		/// after this call, see "" rather than null.
		/// </summary>
		public String getSelector()
		{
			if (mySelector == null)
			{
				mySelector = "";
			}
			return mySelector;
		}
		public void setSynchronous(bool flag)
		{
			sync = flag;
		}

		public override bool isSynchronous()
		{
			return sync;
		}

		public bool sendPurge()
		{
			return sendPurgeRequests;
		}

    public bool isReconnect()
    {
      return recon;
    }

    public void setReconnect(bool reconnect)
    {
      recon = reconnect;
    }

    public bool isMaintainPriority()
    {
      return maintainPriority;
    }

    public void setMaintainPriority(bool isMaintainPriority)
    {
      this.maintainPriority = isMaintainPriority;
    }

    public bool isPaused()
    {
      return isSubPaused;
    }

    public void setPaused(bool paused)
    {
      this.isSubPaused = paused;
    }

    public override void performRead(fEventInputStream ois)
		{
			base.performRead(ois);
			myEID = ois.readLong();
			mySelector = ois.readString();
			myNameId = ois.readLong();
			mySessionId = ois.readLong();
      // Each option is true when its bit is set. A byte of 0x21 means purge requests on and paused
      // on, with reconnect and maintain priority off.
      byte bool_flags = ois.readByte();
      sendPurgeRequests = (bool_flags & sendPurgeRequestFlag) != 0;
      recon = (bool_flags & isReconnectFlag) != 0;
      maintainPriority = (bool_flags & maintainPriorityFlag) != 0;
      isSubPaused = (bool_flags & isPausedFlag) != 0;
    }
		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeLong(myEID);
			oos.writeString(mySelector);
			oos.writeLong(myNameId);
			oos.writeLong(mySessionId);
      // Each flag adds a distinct bit, so the sum equals the OR of the set bits; for example,
      // paused plus reconnect gives 0x20 + 0x02 = 0x22.
      byte bool_flags = 0x00;
      if (sendPurgeRequests)
        bool_flags+=0x01;
      if (recon)
        bool_flags += 0x02;
      if (maintainPriority)
        bool_flags += 0x04;
      if (isSubPaused)
        bool_flags += 0x20;
      oos.writeByte(bool_flags);
    }
	}
}
