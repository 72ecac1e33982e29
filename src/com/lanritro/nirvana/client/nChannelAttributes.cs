using System;
using System.Collections;

using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase;

using nChannelAttributesBase = com.lanritro.nirvana.nbase.nChannelAttributes;

namespace com.lanritro.nirvana.client
{
	/// <summary> Stores a channel configuration</summary>
	[Serializable()]
	public sealed class nChannelAttributes
	{
        /// <summary> Channel Type, that of an acknowledged event store, on which events are 'nacked'
        /// by the cluster</summary>
        /// <see cref="nAbstractChannel" />
        public const int RELIABLE_TYPE = 1;
		/// <summary> Channel Type, persistence is performed by the cluster, events are 
		/// never deleted unless a TTL is associated with them.</summary>
		/// <see cref="nAbstractChannel" />
		public const int PERSISTENT_TYPE = 2;
		/// <summary>  Channel Type, persistence is performed and after TTL is 
		/// reached events are removed from disk.</summary>
		/// <see cref="nAbstractChannel" />
		public const int MIXED_TYPE = 3;
        /// <summary>  Channel Mode, see PubSub only</summary>
        /// <see cref="nAbstractChannel" />
        public const int CHANNEL_MODE = 100;
        /// <summary>  Channel Mode, see fifo queue only</summary>
        /// <see cref="nAbstractChannel" />
        public const int QUEUE_MODE = 101;

		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_NAMED_ACCESS is set true allowing 
		/// external users (i.e. not the store owner) to access Named subscriptions</summary>
		public const long sAllowNamedAccess = 1 << 11;
		
		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_QUEUE_POP_ACCESS is set true allowing 
		/// external users (i.e. not the store owner but with write access) to access Queue's</summary>
		public const long sAllowQueuePopAccess = 1 << 10;
		
		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_LAST_EVENT_ID_ACCESS is set true allowing 
		/// external users (i.e. not the store owner) to access retrieve the last event id on a channel</summary>
		public const long sAllowLastEIDAccess = 1 << 9;

		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_PURGE_ACCESS is set true 
		/// external users (i.e. not the store owner) to access purge events</summary>
		public const long sAllowPurgeAccess = 1 << 7;

		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_SUBSCRIBE_ACCESS is set true 
		/// external users (i.e. not the store owner) to subscribe to the channel</summary>
		public const long sAllowSubscribeAccess = 1 << 6;
		
		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_PUBLISH_ACCESS is set true 
		/// external users (i.e. not the store owner) to publish to the channel for</summary>
		public const long sAllowPublishAccess = 1 << 5;
		
		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_FULL_ACCESS is set true 
		/// external users (i.e. not the store owner) to publish to the channel for</summary>
		public const long sAllowFullAccess = 1 << 3;
		
		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_READ_ACL_ACCESS is set true 
		/// external users (i.e. not the store owner) to view a channels ACL without being able to change it</summary>
		public const long sAllowReadACLAccess = 1 << 2;
		
		/// <summary> An ACL is set on a channel and the AA_ParamterType.ALLOW_MANAGE_ACL_ACCESS is set true 
		/// external users (i.e. not the store owner) to manage the channels ACL</summary>
		public const long sAllowManageACLAccess = 1 + (1 << 1);
		
		
		/// <summary> Allow dictionary stamping</summary>
		public const int DICTIONARY_STAMPING_ENABLED = 1;
		
		/// <summary> Will not stamp dictionary - speed is greater than backward 
		/// compatibility</summary>
		public const int DICTIONARY_STAMPING_DISABLED = - 1;
		
		/// <summary> Use server value</summary>
		public const int DICTIONARY_STAMPING_DEFAULT = 0;


		/// <summary>
		/// Wrapped base attributes; every setter here forwards to it, so both views see the same
		/// values.
		/// </summary>
		internal nChannelAttributesBase myAttributes;
		internal nStoreProperties myProperties;


		public nChannelAttributes()
		{
			myAttributes = new nChannelAttributesBase();
			initDefaultValues();
		}

        public nChannelAttributes(String name)
            : this()
        {
            myAttributes.setName(name);
        }

		/// <summary>
		/// Wraps an existing object without applying the default store properties.
		/// </summary>
		protected internal nChannelAttributes(nChannelAttributesBase attr)
		{
			myAttributes = attr;
		}
		
		/// <summary> Create  a channel configuration</summary>
		/// <param name="_name">        The name of the channel</param>
		/// <param name="_maxEvents">   The max events attribute</param>
		/// <param name="_ttl">         The Total Time To Live of events on this channel</param>
		/// <param name="_type">        The channel Type</param>
		public nChannelAttributes(String _name, int _maxEvents, long _ttl, int _type)
		{
			myAttributes = new nChannelAttributesBase(_name, _maxEvents, _ttl, _type);
			initDefaultValues();
		}
		/// <summary> Creates a channel configuration for an external service connection</summary>
		/// <param name="_name">        The name of the channel</param>
		/// <param name="_maxEvents">   The max events attribute</param>
		/// <param name="_ttl">         The Total Time To Live of events on this channel</param>
		/// <param name="_type">        The channel Type e.g. PERSISTENT</param>
		/// <param name="_realm">       The realm on which the events will be available</param>
		/// <seealso cref="nRealm" />
		public nChannelAttributes(String _name, int _maxEvents, long _ttl, int _type, nRealm _realm): this(_name, _maxEvents, _ttl, _type)
		{
			setRealm(_realm);
		}
		
		/// <summary> Configures the channel for Cluster Wide, this only affects 
        /// events on Persistent
		/// channels.  true = a Publish is successful only when at least 
        /// one other member
		/// of the cluster acknowledges the event
		/// </summary>
		/// <param name="flag"></param>
		public void  setClusterWide(bool flag)
		{
			myAttributes.setClusterWide(flag);
		}
		
		/// <summary> Determines if the channel supports Cluster Wide publishing or not</summary>
		/// <returns> whether the channel supports Cluster Wide. </returns>
		public bool isClusterWide()
		{
			return myAttributes.isClusterWide();
		}
		
		public void  setDeadEventHandler(nAbstractChannel store)
		{
			// Set the unique Id.
			myAttributes.setDeadEventHandler(store.myChannel.getChannelAttributes().getUniqueId());
		}
		
		public void  setDeadEventHandler(nChannelAttributes store)
		{
			// Set the unique Id.
			myAttributes.setDeadEventHandler(store.getUniqueId());
		}
		public void  setPublishKeys(nChannelPublishKeys[] keys)
		{
			myAttributes.setPublishKeys(keys);
		}
		
		public nChannelPublishKeys[] getPublishKeys()
		{
			return myAttributes.getPublishKeys();
		}
		
		public void  setMaxEvents(int value)
		{
			myAttributes.setMaxEvents(value);
		}
		
		public int getMaxEvents()
		{
			return myAttributes.getMaxEvents();
		}
		
		public bool isExternal()
		{
			return myAttributes.isExternal();
		}
		
		public void  setTTL(long value)
		{
			myAttributes.setTTL(value);
		}
		
		public long getTTL()
		{
			return myAttributes.getTTL();
		}
		
		public void  setUniqueId(long id)
		{
			myAttributes.setUniqueId(id);
		}
		
		public long getUniqueId()
		{
			return myAttributes.getUniqueId();
		}
		
		/// <summary> Set the realm for external publishing and channel lookup.  Realms provide
		/// a method for namespacing a channel, from an external perspective</summary>
		/// <param name="_realm">       The realm, which externally to the cluster can be looked up
		/// for event retrieval</param>
		public void  setRealm(nRealm _realm)
		{
			// Only the inner realm of the wrapper is stored, and null clears it so the channel is
			// no longer external.
			if (_realm == null)
				myAttributes.setRealm(null);
			else
				myAttributes.setRealm(_realm.getRealm());
		}
		
		public nRealm getRealm()
		{
			// A new wrapper is built on each call even when no realm is set.
			return new nRealm(myAttributes.getRealm());
		}
		
		/// <summary> A unique name for the channel, with realm rooted namespacing 
		/// applied (i.e. /realm/.../channelName)</summary>
		public void  setName(String channelName)
		{
			myAttributes.setName(channelName);
		}
		
		/// <summary> The full name of the channel, including any realm path 
		/// e.g. /path/to/realm/channelName</summary>
		/// <returns> The full channel name </returns>
		public String getFullName()
		{
			return myAttributes.getFullName();
		}
		
		/// <summary> The name of the channel without realm path applied e.g. name of 
		/// SubscribeExample would be returned given ns01/regression/pubsub/PublishCluster01/SubscribeExample </summary>
		/// <returns> The name of the channel </returns>
		public String getName()
		{
			return myAttributes.getName();
		}
		
		/// <summary> The channel type which controls server 
        /// persistence policy and event lifetime</summary>
		/// <param name="aType">
        /// The type of channel, permissible values are RELIABLE/PERSISTENT/MIXED</param>
		/// <seealso cref="nAbstractChannel" />
		public void  setType(int aType)
		{
			myAttributes.setType(aType);
		}

        public void setChannelMode(int mode)
        {
            myAttributes.setChannelMode(mode);
        }

        public int getChannelMode()
        {
            return myAttributes.getChannelMode();
        }
		
		/// <returns> The channel type
		/// </returns>
		/// <seealso cref="nAbstractChannel" />
		public int getType()
		{
			return myAttributes.getType();
		}
		
		public bool Equals(Object obj)
		{
			// Uses the unique id based equals of the base class.
			if (obj is nChannelAttributes)
				obj = ((nChannelAttributes) obj).myAttributes;
			return myAttributes.equals(obj);
		}
		
		public bool lessThan(Object obj)
		{
			return myAttributes.lessThan(obj);
		}

		public bool Equals(long aLong)
		{
			return myAttributes.equals(aLong);
		}

		public bool lessThan(long aLong)
		{
			return myAttributes.lessThan(aLong);
		}

		/// <summary> This flag indicates whether a JMS engine will be started to handle selectors
        /// on this channel passed by subscribing users.  If false the default event engine will
        /// be used.
		/// 
		/// </summary>
		/// <returns>    whether the channel contains JMS formatted events
		/// </returns>
		/// <seealso cref="useJMSEngine">
		/// </seealso>
		public bool isJMSEngine()
		{
			return myAttributes.isUseJMSEngine();
		}
		
		/// <summary>  Indicate whether the channel contains JMS formatted events that you need to search through 
        /// to take advantage of selectors - this is not relevant to Reliable Channels as selectors are not (yet) 
		/// supported on Reliable channels.</summary>
		/// <param name="useJMSEngine">   a boolean - if true the client will search through JMS formatted fields</param>
		public void  useJMSEngine(bool useJMSEngine)
		{
			myAttributes.setUseJMSEngine(useJMSEngine);
		}

        /// <summary>
        /// Determines whether an engine will be run to merge events (intended for merge channels)
        /// </summary>
        /// <returns>    whether the channel contains Patch based events to be merged</returns>
        /// <seealso cref="nChannelAttributes.useMergeEngine">
        /// </seealso>
        public bool isMergeEngine()
        {
            return myAttributes.isEventUpdateEngine();
        }

        /// <summary>
        /// Specifies whether a separate engine will be run to merge events, used for JSON channels
        /// </summary>
        /// <param name="useMergeEngine">whether to use merge engine.</param>
        public void useMergeEngine(bool useMergeEngine)
        {
            myAttributes.setEventUpdateEngine(useMergeEngine);
        }
		
		/// <summary> Sets an array of file descriptors which is used for Protobuf deserialisation</summary>
		/// <param name="descriptors">descriptors array</param>
		public void  setProtobufDescriptors(byte[][] descriptors)
		{
			myAttributes.setProtobufDescriptors(descriptors);
		}
		
		/// <summary> Returns an array of file descriptors which is used for Protobuf deserialisation</summary>
		/// <returns>file descriptors array 
		/// </returns>
		public byte[][] getProtobufDescriptors()
		{
			return myAttributes.getProtobufDescriptors();
		}

		/// <summary> Returns a container for managing storage engine properties</summary>
		/// <returns>nStoreProperties object - channel metadata for store</returns>
		public nStoreProperties getProperties()
		{
			// Properties are created once over the metadata dictionary; if it has none a new one
			// is attached so later writes reach serialization.
			if (myProperties == null)
			{
				myProperties = new nStoreProperties(myAttributes.getMetaData());
				if (myProperties.myParameters == null)
				{
					myProperties.myParameters = new fEventDictionary();
					myAttributes.setMetaData(myProperties.myParameters);
				}
			}
			return myProperties;
		}

		/// <summary>
		/// Name errors are logged and not thrown, leaving the previous name in place.
		/// </summary>
		internal void  setInternalName(String nameEx)
		{
			try
			{
				myAttributes.setName(nameEx);
			}
			catch (Exception e)
			{
				fLogger.println(fLogger.sWarning, e);
			}
		}
		
		private void  initDefaultValues()
		{
			// Defaults are stored as metadata, so they travel with the attributes when written.
			getProperties().setHonorCapacityWhenFull(true);
			getProperties().setPerformAutomaticMaintenance(true);
			getProperties().setMultiFileEventsPerSpindle(50000);
		}
	}
}
