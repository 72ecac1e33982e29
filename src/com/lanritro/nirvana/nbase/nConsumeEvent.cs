/*
 * Holds one event's tag, payload, properties, header and delivery state, together with the channel
 * and reader it was received through. The tag may be supplied as bytes or as a string. getEventTag
 * decodes tag bytes with UTF-8 and caches the result. ack and rollback rely on the channel and
 * reader fields being set after construction. In channel mode 101 they go through a transactional
 * reader; otherwise each event sends a named ack or rollback at most once.
 */
namespace com.lanritro.nirvana.nbase
{
	public class nConsumeEvent
	{
		/// <summary>
		/// Property key whose string value replaces the tag when the event was built without tag
		/// bytes.
		/// </summary>
		private const string sMatrixTag = "com.lanritro.matrix.conduits.tag";

		protected static System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

		private readonly byte[] eventData;
		private readonly byte[] eventTagBytes;
		private com.lanritro.nirvana.client.nEventProperties myProperties;
		private long eventID;
		private string eventTag;
		/// <summary>
		/// Set by the first ack or rollback outside mode 101, so later calls on the same event send
		/// nothing.
		/// </summary>
		protected bool hasAcked;
		internal nChannelQueue myChannel;
		internal nHeader myHeader;
		protected byte[] mySignature;
		private long myTTL;
		internal bool transient;
		internal com.lanritro.nirvana.client.nQueueReader reader;
		internal bool isEndOfChan = true;
		/// <summary>
		/// -1 means no name id has been set; ack then marks the event acked but sends nothing.
		/// </summary>
		internal long myId = -1L;
		private bool myPersist = true;

		public nConsumeEvent(byte[] tag, byte[] data)
		{
			eventTagBytes = tag;
			eventData = data;
		}

		public nConsumeEvent(string tag, byte[] data)
		{
			eventTag = tag;
			eventData = data;
		}

		public nConsumeEvent(com.lanritro.nirvana.client.nEventProperties properties, byte[] data)
		{
			eventData = data;
			myProperties = properties;
		}

		public nConsumeEvent(string tag, com.lanritro.nirvana.client.nEventProperties properties, byte[] data)
		{
			eventTag = tag;
			eventData = data;
			myProperties = properties;
		}

		public nConsumeEvent(byte[] tag, com.lanritro.nirvana.client.nEventProperties properties, byte[] data)
		{
			eventTagBytes = tag;
			eventData = data;
			myProperties = properties;
		}

		/// <summary>
		/// This constructor leaves eventData null.
		/// </summary>
		public nConsumeEvent(com.lanritro.nirvana.client.nEventProperties properties, string tag)
		{
			eventTag = tag;
			myProperties = properties;
		}

		protected void setHeader(nHeader header)
		{
			myHeader = header;
		}

		protected internal nHeader getHeader()
		{
			return myHeader;
		}

		public bool isTransient()
		{
			return transient;
		}

		public void setTransient(bool aTransient)
		{
			transient = aTransient;
		}

		public com.lanritro.nirvana.client.nEventProperties getProperties()
		{
			return myProperties;
		}

		public void setProperties(com.lanritro.nirvana.client.nEventProperties newProperties)
		{
			myProperties = newProperties;
		}

		public long getEventID()
		{
			return eventID;
		}

		/// <summary>
		/// Get the event tag, either as given or as carried in the event properties
		/// </summary>
		/// <returns>the event tag</returns>
		public string getEventTag()
		{
			// Tag bytes are decoded only on the first call; later calls reuse the cached string.
			if (eventTag == null && eventTagBytes != null)
			{
				eventTag = encoding.GetString(eventTagBytes, 0, eventTagBytes.Length);
			}
			// The property overrides only when there were no tag bytes; for example a string tag
			// "a" with the property set to "b" returns "b" and keeps it.
			if (getProperties() != null && getProperties().getString(sMatrixTag) != null && eventTagBytes == null)
			{
				eventTag = getProperties().getString(sMatrixTag);
			}
			return eventTag;
		}

		public byte[] getEventData()
		{
			return eventData;
		}

		public long getTTL()
		{
			return myTTL;
		}

		public void setTTL(long ttl)
		{
			myTTL = ttl;
		}

		public bool isPersistant()
		{
			return myPersist;
		}

		public void setPersistant(bool flag)
		{
			myPersist = flag;
		}

		public void ack()
		{
			// In mode 101 a transactional reader commits by event id; if the reader is some other
			// kind, nothing is sent and hasAcked stays false.
			if (myChannel != null && myChannel.nca.getChannelMode() == 101)
			{
				if (reader is com.lanritro.nirvana.client.nQueueTransactionReader)
				{
					((com.lanritro.nirvana.client.nQueueTransactionReader) reader).commit(getEventID());
					return;
				}
			}
			else if (myChannel != null && !hasAcked)
			{
				hasAcked = true;
				if (myId != -1L)
				{
					myChannel.sendNamedAck(getEventID(), myId);
				}
			}
		}

		public void rollback()
		{
			if (myChannel != null && myChannel.nca.getChannelMode() == 101)
			{
				if (reader is com.lanritro.nirvana.client.nQueueTransactionReader)
				{
					((com.lanritro.nirvana.client.nQueueTransactionReader) reader).rollback(getEventID());
					return;
				}
			}
			else if (myChannel != null && !hasAcked)
			{
				hasAcked = true;
				// Unlike ack, this sends the rollback whatever myId holds, including -1.
				myChannel.sendNamedRollback(getEventID(), myId);
			}
		}

		public byte[] getSignature()
		{
			return mySignature;
		}

		internal void setEventID(long newID)
		{
			eventID = newID;
		}

		protected void setSignature(byte[] sign)
		{
			mySignature = sign;
		}

		internal void setEOC(bool eoc)
		{
			isEndOfChan = eoc;
		}
	}
}
