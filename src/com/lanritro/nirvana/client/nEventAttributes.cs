using System;
using System.Linq;
using com.lanritro.nirvana.nbase;



namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// nEventAttributes represents the header for any events sent to or received from
	/// Nirvana EDA ES channels.
	/// <para>
	/// The base header has the below getters and setters, the ReplyTo information are 
	/// the following setters: 
	/// </para>
	/// <para>
	/// setDeliveryMode:
	/// As a publishers you can request the server that servers this session be this event
	/// to all possible subscribers or just one. This will allow for request reply messaging
	/// to occur seemlessly. BROADCAST = 4. TARGETED = 0.
	/// </para>
	/// </summary>
	public class nEventAttributes
	{
        /// <summary>
        /// Used for message type to signify this is a MapMessage
        /// </summary>
        public const sbyte MapMessageType = 1;
        /// <summary>
        /// Used for message type to signify the payload is a google protocol buffer
        /// </summary>
        public const sbyte GoogleProtocolBufferType = 6;

        /// <summary>
        /// Internal, do not use.
        /// </summary>
         internal com.lanritro.nirvana.nbase.nHeader myHeader;
		
		/// <summary>
		/// Asks for a default header to be created
		/// </summary>
        public nEventAttributes()
        {
            // The default constructor always owns a fresh header, so the setters never write into
            // a header shared with another event.
            myHeader = new com.lanritro.nirvana.nbase.nHeader();
        }

        /// <summary>
        /// Wraps the new header around a new attributes object
        /// </summary>
        /// <param name="header">What to create a nEventatt</param>
        internal nEventAttributes(com.lanritro.nirvana.nbase.nHeader header)
		{
			// The header is wrapped, not copied, so changes made through this object are visible
			// to every holder of the same header.
			myHeader = header;
		}
		
		/// <summary>
		/// Returns an indicator of the mechanism under which the event was transported.
		/// </summary>
        /// <returns>one of 6 values defined under the interface com.lanritro.nirvana.nbase.nRDeliveryMode (0 - default, 1 - DIRECT, 2 - QUEUED, 3 - ACK, 4 - BROADCAST and 5 - aSYNC)</returns>
		public byte getReplyType()
		{
			return myHeader.getReplyType();
		}
		
		/// <summary>
		/// Sets the mechanism under which the event was transported.
		/// </summary>
		/// <param name="myReplyType">one of 6 values defined under the interface com.lanritro.nirvana.nbase.nRDeliveryMode (0 - default, 1 - DIRECT, 2 - QUEUED, 3 - ACK, 4 - BROADCAST and 5 - aSYNC)</param>
		public void setReplyType(byte myReplyType)
		{
			myHeader.setReplyType(myReplyType);
		}

        /// <summary>
        /// Returns an indicator of the mechanism under which the event was transported.
        /// </summary>
        /// <returns>one of 6 values defined under the interface com.lanritro.nirvana.nbase.nRDeliveryMode (0 - default, 1 - DIRECT, 2 - QUEUED, 3 - ACK, 4 - BROADCAST and 5 - aSYNC)</returns>
        public byte getDeliveryMode()
        {
            return myHeader.getDeliveryMode();
        }

        /// <summary>
        /// Returns an indicator of the mechanism under which the event was transported.
        /// </summary>
        /// <param name="myDeliveryMode">one of 6 values defined under the interface com.lanritro.nirvana.nbase.nRDeliveryMode (0 - default, 1 - DIRECT, 2 - QUEUED, 3 - ACK, 4 - BROADCAST and 5 - aSYNC)</param>
        public void setDeliveryMode(byte myDeliveryMode)
        {
            myHeader.setDeliveryMode(myDeliveryMode);
        }

        /// <summary>
        /// Return the priority of the message. Only applicable to priority queues, will be ACCESS_NONE on normal channels
        /// </summary>
        /// <returns>The priority of the message.</returns>
        public byte getPriority()
        {
            return myHeader.getPriority();
        }

        /// <summary>
        /// Set the priority of the message. Only applicable to priority queues on normal channels
        /// </summary>
        /// <param name="myPriority">The priority of the message.</param>
        public void setPriority(byte myPriority)
        {
            myHeader.setPriority(myPriority);
        }


		/// <summary>
		///  Returns the type of the outgoing message.
		/// </summary>
        /// <returns>one of two types that can be defined for a message MSG_NIO_EVENT (0) and MSG_MAP_MESSAGE (1) enum com.lanritro.nirvana.nbase.nMsgType</returns>
		public sbyte getMessageType()
		{
			return myHeader.getMessageType();
		}
		
		/// <summary>
		///  Sets the type of the outgoing message.
		/// </summary>
		/// <param name="myMessageType">one of two types that can be defined for a message MSG_NIO_EVENT (0) and MSG_MAP_MESSAGE (1), MSG_GPB_EVENT (6) enum com.lanritro.nirvana.nbase.nMsgType</param>
		public void setMessageType(sbyte myMessageType)
		{
			myHeader.setMessageType(myMessageType);
		}
		
		/// <summary>
		/// Returns the time stamp for an outgoing event.
		/// </summary>
		/// <returns>time in milliseconds</returns>
		public long getTimestamp()
		{
			// There is no setter for the timestamp; only the header layer assigns it.
			return myHeader.myTimestamp;
		}

        /// <summary>
        /// Returns the time stamp specified for an outgoing event.
        /// </summary>
        /// <returns>time in milliseconds</returns>
        public long getExpiration()
        {
            return myHeader.myExpiration;
        }

		/// <summary>
		///  Sets the expiration time for the event.
		/// </summary>
		/// <param name="myExpiration">expiration time in milliseconds.</param>
		public void setExpiration(long myExpiration)
		{
			// The expiration is written straight into the header with no range check.
			myHeader.myExpiration = myExpiration;
		}
		
		/// <summary>
		/// Returns the "correlation id" that helps identify the reply to this event sent
		/// to the queue.
		/// </summary>
		/// <returns>byte array</returns>
		public byte[] getCorrelationId()
		{
			// The byte arrays below are returned and stored by reference, so changing the array
			// afterwards changes the header.
			return myHeader.myCorrelationId;
		}
		
		/// <summary>
		/// Sets the "correlation id" that helps identify the reply to this event sent
		/// to the queue.
		/// Note any setting of a reply type will overwrite this value
		/// </summary>
		/// <param name="myCorrelationId">correlation id as a byte array</param>
		public void setCorrelationId(byte[] myCorrelationId)
		{
			// A later reply-type setting can overwrite this value, so set the correlation id after
			// the reply type.
			myHeader.myCorrelationId = myCorrelationId;
		}
		
		/// <summary>
		/// Returns the system-supplied message id that uniquely identifies this event.
		/// </summary>
		/// <returns>message id as a byte array</returns>
		public byte[] getMessageId()
		{
			return myHeader.myMessageId;
		}
		
		/// <summary>
		/// Sets the user-supplied message id that uniquely identifies this event.
		/// </summary>
		/// <param name="myMessageId">message id as a byte array</param>
		public void setMessageId(byte[] myMessageId)
		{
		    myHeader.myMessageId = myMessageId;
		}
		
		/// <summary>
		/// Returns a "type" for this event,
		/// but is totally user defined.
		/// For example, the user may have defined different types for the many different
		/// types of messages that enter the
		/// system, e.g. "Incoming Order Checker", "Incoming Fill Checker", "Incoming InOutlist Checker",
		/// "Incoming Out Retry Checker".
		/// </summary>
		/// <returns>byte array</returns>
		public byte[] getType()
		{
			return myHeader.myType;
		}
		
		/// <summary>
		/// Sets a "type" for this event,
		/// but is totally user defined.
		/// <p> For example, the user may have defined different types for the many different
		/// types of messages that enter the
		/// system, e.g. "Incoming Order Checker", "Incoming Fill Checker", "Incoming InOutlist Checker",
		/// "Incoming Out Retry Checker".  This allows some load balancing among these checkers: for example,
		/// in the situation where there are lots of orders entering the system, a user may want to direct
		/// more checking capacity to the verification of incoming orders, or vice-versa (in the
		/// case where there are many outlist messages entering the system), and will hint the system
		/// by using this field.
		/// </summary>
		/// <param name="myType">type as a byte array</param>
		public void setType(byte[] myType)
		{
			myHeader.myType = myType;
		}
		
		/// <summary>
		/// Returns the destination previously set by calling the setDestination method.
		/// </summary>
		/// <returns>destination as a byte array</returns>
		public byte[] getDestination()
		{
			return myHeader.myDestination;
		}
		
		/// <summary>
		/// Sets the account to which this event is being sent.
		/// The event will be sent to the destination queue rather than to the
		/// JMSReplyTo queue.
		/// </summary>
		/// <param name="myDestination">where to send the event as a byte array</param>
		public void setDestination(byte[] myDestination)
		{
			myHeader.myDestination = myDestination;
		}
		
		/// <summary>
		/// Returns an application specific id for the producer.
		/// </summary>
		/// <returns>an application specific identifier as a byte array</returns>
		public byte[] getApplicationId()
		{
			return myHeader.myApplicationId;
		}
		
		/// <summary>
		/// Sets an application specific id for the producer.
		/// </summary>
		/// <param name="myApplicationId">an application specific identifier as a byte array</param>
		public void setApplicationId(byte[] myApplicationId)
		{
			myHeader.myApplicationId = myApplicationId;
		}
		
		/// <summary>
		/// Returns an id of the user that is sending the current message.
		/// </summary>
		/// <returns>user id as a byte array</returns>
		public byte[] getUserId()
		{
			return myHeader.myUserId;
		}

		/// <summary>
		/// Sets an id of the user that is sending the current message.
		/// </summary>
		/// <param name="myUserId">id of a user as a byte array</param>
		public void setUserId(byte[] myUserId)
		{
			myHeader.myUserId = myUserId;
		}
		
		/// <summary>
		/// Returns a com.lanritro.nirvana.client.nReplyQueue (obtained through a call to
		/// the nRealm's objectLookup method) or any object of 
		/// com.lanritro.nirvana.client.nConnectionDetail,
		/// which can be used to specify the address to which events that reply to the
		/// current event should be sent.
		/// </summary>
		/// <returns>byte array</returns>
		public byte[] getReplyToName()
		{
			return myHeader.myReplyToName;
		}
		
		/// <summary>
		/// Sets a com.lanritro.nirvana.client.nReplyQueue (obtained through a call to
		/// the nRealm's objectLookup method) or any object of 
		/// com.lanritro.nirvana.client.nConnectionDetail,
		/// which can be used to specify the address to which events that reply to the
		/// current event should be sent.
		/// </summary>
		/// <param name="myReplyToName">byte array</param>
		public void setReplyToName(byte[] myReplyToName)
		{
			myHeader.myReplyToName = myReplyToName;
		}
		
		/// <summary>
		/// Returns the publishing client name for the current event, which is only
		/// applicable to outgoing events.
		/// This value will be the name the publishing session has given itself when
		/// connecting to the Nirvana server. Note that every connection tends to be
		/// given its own unique name, the session name is suppled by the user..
		/// </summary>
		/// <returns>byte array</returns>
		public byte[] getPublisherName()
		{
			return myHeader.myPubName;
		}
		
		/// <summary>
		/// Sets the publishing client name for the current event.
		/// </summary>
		/// <param name="myPubName">byte array</param>
		public void setPublisherName(byte[] myPubName)
		{
			myHeader.myPubName = myPubName;
		}
		
		/// <summary>
		/// Returns the publishing client host.
		/// </summary>
		/// <returns>byte array</returns>
		public byte[] getPublisherHost()
		{
			return myHeader.myPubHost;
		}
		
		/// <summary>
		/// Sets the publishing client host.
		/// </summary>
		/// <param name="myPubHost">publishing client host</param>
		public void setPublisherHost(byte[] myPubHost)
		{
			myHeader.myPubHost = myPubHost;
		}
		
		/// <summary>
		/// Returns the name of the subscribing client for the event.
		/// This value will be the name the subscribing session has given itself when
		/// connecting to the Nirvana server. Note that every connection tends to be
		/// given its own unique name, the session name is suppled by the user.
		/// </summary>
		/// <returns>byte array</returns>
		public byte[] getSubscriberName()
		{
			return myHeader.mySubName;
		}

		/// <summary>
		/// Sets the subscribing client name for the current event.
		/// This is primarily for assisting with routing and describing a direct event
		/// </summary>
		/// <param name="mySubName">byte array with subscribing name</param>
		public void setSubscriberName(byte[] mySubName)
		{
			myHeader.mySubName = mySubName;
		}
		
		/// <summary>
		/// Sets the subscribing client names for the current event.
		/// This is primarily for assisting with routing and describing a direct event
		/// </summary>
		/// <param name="mySubName">array of subscribing names</param>
		public void setSubscriberNames(String[] mySubName)
		{
            // The limit is short.MaxValue (32,767) names; passing a null array throws a
            // NullReferenceException before this check.
            if (mySubName.Length > short.MaxValue) 
            {
                throw new nIllegalArgumentException("The maximum amount of subscriber names allowed in the array are " + short.MaxValue);
            }
			// The names are handed to the header, which keeps them in its own form, returned by
			// getSubscriberNames as byte arrays.
			myHeader.setSubNames(mySubName);
		}
        /// <summary>
        /// Returns the client names for all currently published event. This will
        /// return null if routing of this message has not taken place or this is an Incoming message
        /// </summary>
        /// <returns>byte array</returns>
        internal byte[][] getSubscriberNames()
        {
            // Returns null when no routing has taken place or when the message is incoming.
            return myHeader.getSubNames();
        }
		
		/// <summary>
		/// Returns the host of the subscribing client for the current event.
		/// </summary>
		/// <returns>byte array</returns>
		public byte[] getSubscriberHost()
		{
			return myHeader.mySubHost;
		}
		
		/// <summary>
		/// Sets the subscribing client host for the current event.
		/// This is primarily for assisting with routing and describing a direct event
		/// </summary>
		/// <param name="mySubHost">byte array with subscribing host</param>
		public void setSubscriberHost(byte[] mySubHost)
		{
			myHeader.mySubHost = mySubHost;
		}
		
		/// <summary>
		/// Returns the subscriber id of the subscribing client for the event.
		/// This value will be the session id given to the subscribing session when
		/// connecting to the Nirvana server.
		/// </summary>
		/// <returns>subscriber id like 2</returns>
		public int getSubscriberId()
		{
			return myHeader.mySubId;
		}
		
		/// <summary>
		/// Sets the subscribing client id for the current event.
		/// This is primarily for assisting with routing and describing a direct event
		/// </summary>
		/// <param name="mySubId">subscribing id as an int</param>
		public void setSubscriberId(int mySubId)
		{
			myHeader.mySubId = mySubId;
		}
		
		/// <summary>
		/// Returns the getJoinChannel value as a byte array. If this value has
		/// been set before receiving the message is a clear indication that this was a channel join message
		/// </summary>
		/// <returns>byte array containing the channel name that this Message originated from.</returns>
		public byte[] getJoinChannel()
		{
			return myHeader.myJoinChannel;
		}

        /// <summary>
        /// Returns the getJoinRealm value as a byte array. If this value has
        /// been set before receiving the message is a clear indication that this was a channel join message
        /// </summary>
        /// <returns>byte array containing the original channel's realm.</returns>
		public byte[] getJoinRealm()
		{
			return myHeader.myJoinRealm;
		}

        /// <summary>
        /// Returns the getJoinPath value as a byte array. If this value has
        /// been set before receiving the message is a clear indication that this was a channel join message
        /// </summary>
        /// <returns>byte array containing the original channel's path.</returns>
        public byte[] getJoinPath()
		{
			return myHeader.myJoinPath;
		}
		
		/// <summary>
		/// Returns the event id of the event that was unable to be joined through a channel join.
		/// If this value is greater than zero then this message is the result of a failed Join operation.
		/// The Nirvana Event that was received by the subscriber basically had NO connection to the
		/// channel, TTL or other information from here. The data that was sent is an nBaseClientException
		/// indicating any error that occurred during the joining process.
		///  </summary>
		public long getJoinEID()
		{
			// A value greater than zero marks an event produced by a failed join; its payload then
			// carries the join error.
			return myHeader.myJoinEID;
		}

        /// <summary>
        /// Returns the original channel name for an event.
        /// This will only return a non null value for Dead events.
        /// For channel joins use GetJoinChannel().
        /// </summary>
        public byte[] getDeadEventChannel()
        {
            // This is non-null only for dead events; joined events use the join fields instead.
            return myHeader.myDeadEventChannel;
        }

        /// <summary>
        /// Returns the event id recorded in the header for a dead event.
        /// </summary>
        public long getDeadEID()
        {
            return myHeader.myDeadEID;
        }

		/// <summary>
		///  Returns the value of the redelivery flag satisfying the Spring 2.*1.1 API.
		/// </summary>
		/// <returns>whether the event has been redelivered</returns>
		public Boolean isRedelivered()
		{
			return myHeader.redelivered;
		}

        /// <summary>
        /// Returns how many times the header records that the event has been redelivered.
        /// </summary>
        public int getRedeliveredCount()
        {
            return myHeader.redeliveredCount;
        }

        /// <summary>
        /// Return whether this event allows merging to take place on the queue if the server configured the queue
        /// to be in merge mode
        ///</summary>
        /// <return> whether we allow merging to take place</return>
        public Boolean allowMerging()
        {
            return myHeader.isAllowedMerge();
        }

        /// <summary>
        /// Set whether this event should allow merging capabilities if  the server configured channel or queue
        /// to be in merge mode. Set to true by default.
        ///</summary>
        /// <param name="flag">whether to allow merging or not</param>
        public void setAllowMerge(Boolean flag)
        {
            // Merging is allowed by default; it applies only when the server has configured the
            // channel or queue for merge mode.
            myHeader.setAllowMerge(flag);
        }

        /// <summary>
        /// Indicates whether or not the event is a registered data event.
        /// </summary>
        /// <return> whether this is a registered data event</return>
        public Boolean isRegistered()
        {
            return myHeader.isRegistered();
        }

        /// <summary>
        /// Indicates whether or not the event is a delta published event.
        /// </summary>
        /// <return> whether this is a delta published event</return>
        public Boolean isDelta()
        {
            return myHeader.isDelta();
        }

        /// <summary>
        /// Internal method - not to be called by external code
        /// returns the header associated with this event - this method is for internal use
        /// and should not be called by external code.
        /// </summary>
        ///<returns>internal Kuantan headers</returns>

        internal nHeader getHeader() {
            // Exposes the live header without a copy, for use inside the library only.
            return myHeader;
        }
	}
}
