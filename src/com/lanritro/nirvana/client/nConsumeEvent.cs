using System.Linq;
using System.Text;
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Client-facing event. It adds attributes, the data group name and channel lookups on top of
	/// the base event.
	/// </summary>
	public class nConsumeEvent : com.lanritro.nirvana.nbase.nConsumeEvent
	{

		private nEventAttributes myAttributes;
		private string myDataGroupName = null;



		public nConsumeEvent(byte[] tag, byte[] data) : base(tag, data) {}

		public nConsumeEvent(string tag, byte[] data) : base(tag, data){}

		public nConsumeEvent(nEventProperties properties, byte[] data) : base(properties, data) { }

		public nConsumeEvent(string tag, nEventProperties properties, byte[] data) : base(tag, properties, data) { }

		public nConsumeEvent(nEventProperties properties, string tag):base(properties, tag){}

		public nConsumeEvent(byte[] tag ,nEventProperties properties, byte[] data) : base(tag, properties, data) { }

		public new nEventProperties getProperties()
		{
			return base.getProperties();
		}

		public new void setProperties(nEventProperties newProperties)
		{
			base.setProperties(newProperties);
		}

		/// <summary>
		/// Get the name of the channel the event has been obtained from
		/// </summary>
		/// <returns>the channel name</returns>
		public string getChannelName()
		{
			if (myChannel != null)
			{
				// Assumes the channel set on the event is an nChannelImpl, which setChannel
				// guarantees for events it attached.
				return ((nChannelImpl) myChannel).getName();
			}
			return null;
		}

		/// <summary>
		/// Get the fully qualified name of the channel the event has been obtained from		
		/// </summary>
		/// <returns> the channel name</returns>
		public string getFullChannelName()
		{
			if (myChannel != null)
			{
				return ((nChannelImpl) myChannel).getChannelAttributes().getFullName();
			}
			return null;
		}

		/// <summary>
		///* This function returns the DataGroup that the event was received from <br>
		/// Every data group on the server that this event has passed through will be logged in the order in which the event has been published to <br>
		/// <p> <br>
		/// In the context of the callback interface this function can be used to find the DataGroup the event came from, this is useful when your client subscribes to all data groups or regex names
		/// </summary>
		/// <returns>the data group the event was published to</returns>
		/// <since>7.0</since>
		public string getDataGroupName()
		{
			return myDataGroupName;
		}

		/// <summary>
		/// Set this event's data group name
		/// </summary>
		/// <param name="name"> the data group name </param>
		/// <since>7.0</since>
		internal void setDataGroupName(string name)
		{
			myDataGroupName = name;
		}

		/// <summary>
		/// This flag is set to true if the event is the last one from the server this is mainly used with queue durables when historical events are being read allowing you to end the queue reader with this event
		/// </summary>
		/// <returns>flag set to true if the event is the last event on the channel</returns>
		public bool isEndOfChannel()
		{
			return isEndOfChan;
		}

		/// <summary>
		/// This is a 64-bit long gives the exact time the event was published as set by the publishing client <br>
		/// <br>
		/// NOTE: <br>
		/// If the publishing client is on a different machine to the client receiving the event, you should ensure that 
		/// both machines have their time synchronized for this to be accurate, please seek the help of a professional system administrator if you are unsure of how to do this
		/// </summary>
		/// <returns> A long showing the time in ms since Epoch</returns>
		public long getTimestamp()
		{
			if (getHeader() != null)
			{
				return getHeader().getTimestamp();
			}
			// 0 means there is no header, not a publish time of the epoch.
			return 0;
		}

		/// <summary>
		/// Gets the publishing clients user name
		/// </summary>
		/// <returns> the publishers user name</returns>
		public string getPublishUser()
		{
			if (getHeader() != null)
			{
				byte[] name = getHeader().getPubName();
				if (name != null)
				{
					// Header names are UTF-8 bytes. Both a missing header and a missing name give
					// null.
					return encoding.GetString(name, 0, name.Length);
				}
				return null;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the publishing clients host name
		/// </summary>
		/// <returns>the publishing clients host name</returns>
		public string getPublishHost()
		{
			if (getHeader() != null)
			{
				byte[] host = getHeader().getPubHost();
				if (host != null)
				{
					return encoding.GetString(host, 0, host.Length);
				}
				return null;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// *** INTERNAL ONLY *** <br>
		/// For internal use only do not call this method
		/// </summary>
		/// <param name="p_id"> new event id</param>
		public void setEventID(long p_id)
		{
			base.setEventID(p_id);
		}

		/// <summary>
		/// Checks for the presence of a header if there is no header in the event this method will return false
		/// This is generally used to determine whether calling <seealso cref="getAttributes()"/> will create a header or return an existing one
		/// </summary>
		/// <returns> whether there is an existing header or not</returns>
		public bool hasAttributes()
		{
			// True once getAttributes has been called, because that call creates a header when
			// none exists.
			return !(myHeader == null); 
		}

		/// <summary>
		/// * This method gets an empty set of attributes for a newly received event.<br>
		/// In this situation the attributes will not contain publish information, for direct channels  and DataGroups this information can be obtained and modified<br>
		/// <p>
		/// For shared queues this information is unavailable and should not be changed since the publish information must be in tact for acking <br>
		/// You should only set subscriber information clientside with shared queues
		/// </summary>
		/// <returns>the current event attributes</returns>
		/// <since>7.0</since>
		public nEventAttributes getAttributes()
		{
			// Attributes are created lazily. With no header a fresh one is created and adopted,
			// otherwise the existing header is wrapped, so attributes and header stay the same
			// object.
			if (myAttributes == null)
			{
				if (myHeader == null)
				{
					myAttributes = new nEventAttributes();
					myHeader = myAttributes.getHeader();
				}
				else
				{
					myAttributes = new nEventAttributes(myHeader);
				}
			}
			return myAttributes;

		}

		/// <summary>
		/// Set this event's attributes
		/// </summary>
		/// <param name="attributes"/>
		public void setAttributes(nEventAttributes attributes)
		{
			myAttributes = attributes;
			// Passing null clears the attributes but keeps the old header, so hasAttributes stays
			// true.
			if (myAttributes != null)
			{
				myHeader = myAttributes.getHeader();
			}
		}

        /// <summary>
        /// Set the event header subscriber name for store and forward delegate events
        /// </summary>
        /// <param name="subName"> the subscriber name</param>
        public void setSubscriberName(byte[] subName)
		{
			// Calling this creates a header if the event had none.
			getAttributes().setSubscriberName(subName);
		}

        /// <summary>
        /// Set the event header subscriber names for store and forward delegate events
        /// </summary>
        /// <param name="subName"> the subscriber names</param>
        public void setSubscriberNames(string[] subName)
		{
			getAttributes().setSubscriberNames(subName);
			
		}

        /// <summary>
        /// Set the event header subscriber host for store and forward delegate events
        /// </summary>
        /// <param name="host">the subscriber host name</param>
        public void setSubscriberHost(byte[] host)
		{
			getAttributes().setSubscriberHost(host);
		}
		
		internal void setChannel(nChannelImpl chan)
		{
			myChannel = chan;
		}

		
		internal void setQueueReader(nQueueReader reader)
		{
			this.reader = reader;
		}

		
		internal void setNameId(long id)
		{
			myId = id;
		}
		

		internal void setSignature(byte[] sign)
		{
			base.setSignature(sign);
		}

		internal void setEndOfChannel(bool flag)
		{
			isEndOfChan = flag;
		}

		public new bool isTransient()
		{
			return transient;
		}

		public new void setTransient(bool flag)
		{
			base.setTransient(flag);
		}

		public new long getEventID()
		{
			return base.getEventID();
		}

		/// <summary>
		/// Get a token identifying this event
		/// </summary>
		/// <returns> the event identifier</returns>
		public nConsumeEventToken getEventIdentifier()
		{
			// The token carries only the event id.
			return new nConsumeEventToken.Builder().setEventId(base.getEventID()).build();
		}

		public new string getEventTag()
		{
			return base.getEventTag();
		}

		public new byte[] getEventData()
		{
			return base.getEventData();
		}

		/// <summary>
		/// *** INTERNAL ONLY ***
		/// </summary>
		/// <exception cref="nNoSpaceAvailableException"> no disk space available</exception>
		public new void ack()
		{
			base.ack();
		}

		/// <summary>
		/// Causes this event to be returned to the delivery queue at its current position in the event order,
		/// final/total processing failure
		/// </summary>
		/// <exception cref="nNoSpaceAvailableException"> no disk space available</exception>
		public new void rollback()
		{
			base.rollback();
		}

		/// <summary>
		/// Get the event's unique signature.
		/// This signature is assigned to all new events when they are received by a server.
		/// </summary>
		/// <returns> the event signature.</returns>
		public new byte[] getSignature()
		{
			return base.getSignature();
		}
		
		internal new void setHeader(com.lanritro.nirvana.nbase.nHeader header)
		{
			myHeader = header;
		}
		
		internal new com.lanritro.nirvana.nbase.nHeader getHeader()
		{
			return myHeader;
		}

		/// <summary>
		/// Gets the Expiration time for this event. <br></summary>
		/// <returns> expiration time in ms since 1 Jan 1970. </returns>
		public new long getTTL()
		{
			return base.getTTL();
		}

		/// <summary>
		/// Sets the Expiration time for this event. <br>
		/// This is used by the nSession and the nChannel when publishing events and can be used to modify this events time to live. <br>
		/// TTL will be accurate down to 1ms. But since the entire system can consume time the TTL is a approximation of the time to live. <br>
		/// <p>
		/// The minimum resolution of the life span is 1ms and the max is 68719 days. <br>
		/// </summary>
		/// <param name="ttl"> the time after which an event will expire. The minimum life can be 1ms
		/// </param>
		public new void setTTL(long ttl)
		{
			base.setTTL(ttl);
		}

		/// <summary>
		/// Checks if this event is persistant on Nirvana server. </summary>
		/// <returns> persistant if true. </returns>
		public new bool isPersistant()
		{
			return base.isPersistant();
		}

		/// <summary>
		/// Sets this event as either persistant or non-persistant on a Nirvana Server. </summary>
		/// <param name="flag"> new persistancy state. </param>
		public new void setPersistant(bool flag)
		{
			base.setPersistant(flag);
		}
	}
}
