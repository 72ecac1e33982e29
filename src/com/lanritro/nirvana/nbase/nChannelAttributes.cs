using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using com.lanritro.nirvana.client;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase
{
	/// <summary> Stores a channel configuration
	/// </summary>
	[Serializable()]
	public class nChannelAttributes : fBaseTransportObject
	{
		private void  InitBlock()
		{
			encoding = new System.Text.UTF8Encoding();
		}

	    internal static string sMergeClassname = "MergeClassName";
        internal static string sSyncOnWrite = "SyncOnWrite";
        internal static string sSyncBatchSize = "SyncBatchSize";
        internal static string sSyncTime = "SyncTime";
        internal static string sHonorCapacity = "HonourCapacity";
        internal static string sPerformMaint = "PerformMaint";
        internal static string sStampDictionary = "StampDictionary";
        internal static string sEnableCaching = "EnableCaching";
        internal static string sEnableStoreBuffering = "EnableStoreBuffering";
        internal static string sStoreBufferSize = "StoreBufferSize";
        internal static string sCacheOnReload = "CacheOnReload";
        internal static string sFanoutArchiveTarget = "FanoutArchiveTarget";
        internal static string sPriority = "Priority";
        internal static string sProtobufDescriptors = "protobufDescriptors";
        internal static string sMultiFileEventsPerSpindle = "multiFileEventsPerSpindle";

		protected System.Text.UTF8Encoding encoding;
		/// <summary>The Max events on this channel </summary>
		protected int MAXEVENTS;
		/// <summary>Whether the channel is Cluster Wide </summary>
		protected bool MYisClusterWide;
		/// <summary>The Publish keys for events offered to this channel </summary>
		protected nChannelPublishKeys[] myKeys;
		protected fEventDictionary myMetaDictionary;
		protected System.String name;
		protected byte[] nameBytes;
		protected nRealm realm;
		protected List<object> realmPath;
		/// <summary>The TTL for events offered to this channel </summary>
		protected long TTL;
		protected bool useJMSEngine;
		protected bool eventUpdateEngine;
		protected bool honorCapacity;
		/// <summary>
		/// New attributes default to channel mode, not queue mode.
		/// </summary>
		protected int myChannelMode = client.nChannelAttributes.CHANNEL_MODE;
		protected long myDeadEventStoreId = - 1;
		/// <summary>The Channel Type - RELIABLE, PERSISTENT or MIXED</summary>
		protected int type = 1;
		/// <summary>A unique channel ID </summary>
		protected long uniqueId = - 1;


		public nChannelAttributes()
		{
			InitBlock();
		}
		
		public nChannelAttributes(nChannelAttributes attr)
		{
			InitBlock();
            this.MAXEVENTS = attr.MAXEVENTS;
            this.TTL = attr.TTL;
            this.type = attr.type;
            this.name = attr.name;
            this.nameBytes = attr.nameBytes;
            this.realm = attr.realm;
            this.realmPath = attr.realmPath;
            // Publish keys, realm path and metadata dictionary are shared with the source, not
            // copied.
            this.uniqueId = attr.getUniqueId();
            this.myChannelMode = attr.myChannelMode;
            this.myKeys = attr.myKeys;
            this.MYisClusterWide = attr.isClusterWide();
            this.myDeadEventStoreId = attr.myDeadEventStoreId;
            this.useJMSEngine = attr.useJMSEngine;
            this.eventUpdateEngine = attr.eventUpdateEngine;
            this.myMetaDictionary = attr.myMetaDictionary;
		}
		
		/// <summary> Create  a channel configuration
		/// 
		/// </summary>
		/// <param name="_name">            The name of the channel
		/// </param>
		/// <param name="_maxEvents">       The max events attribute
		/// </param>
		/// <param name="_ttl">             The Total Time To Live of events on this channel
		/// </param>
		/// <param name="_type">            The channel Type
		/// </param>
		public nChannelAttributes(System.String _name, int _maxEvents, long _ttl, int _type)
		{
			InitBlock();
			setName(_name);
			setTTL(_ttl);
			setMaxEvents(_maxEvents);
			setType(_type);
		}
		/// <summary> Creates a channel configuration for an external service connection
		/// 
		/// </summary>
		/// <param name="_name">           The name of the channel
		/// </param>
		/// <param name="_maxEvents">   The max events attribute
		/// </param>
		/// <param name="_ttl">         The Total Time To Live of events on this channel
		/// </param>
		/// <param name="_type">            The channel Type e.g. PERSISTENT
		/// </param>
		/// <param name="_realm">       The realm on which the events will be available
		/// </param>
		public nChannelAttributes(System.String _name, int _maxEvents, long _ttl, int _type, nRealm _realm):this(_name, _maxEvents, _ttl, _type)
		{
			setRealm(_realm);
		}
		
		/// <summary> Sets the unique id of the store that receives dead events of this channel
		/// </summary>
		/// <param name="chan">
		/// </param>
		public virtual void  setDeadEventHandler(long chan)
		{
			myDeadEventStoreId = chan;
		}
		
		/// <summary> Returns the unique id of the store that receives dead events of this channel
		/// </summary>
		public virtual long getDeadEventHandler()
		{
			return myDeadEventStoreId;
		}
		
		/// <summary> Configures the channel for Cluster Wide support, this only effects events on Persistent
		/// channels.  true = a Publish is successful only when at least one other member of the
		/// cluster acknowledges the event
		/// 
		/// </summary>
		/// <param name="flag">
		/// </param>
		public virtual void  setClusterWide(bool flag)
		{
			MYisClusterWide = flag;
		}
		
		/// <returns> whether the channel supports Cluster Wide.
		/// </returns>
		public virtual bool isClusterWide()
		{
			return MYisClusterWide;
		}
		
		public virtual void  setPublishKeys(nChannelPublishKeys[] keys)
		{
			myKeys = keys;
		}
		
		public virtual nChannelPublishKeys[] getPublishKeys()
		{
			return myKeys;
		}
		
		public virtual void  setMaxEvents(int value)
		{
			if (value < 0)
			{
				throw new nIllegalArgumentException("nChannelAttributes: Illegal MaxEvents Value" + value);
			}
			this.MAXEVENTS = value;
		}
		
		public virtual int getMaxEvents()
		{
			return MAXEVENTS;
		}
		
		public virtual bool isExternal()
		{
			return !(realm == null);
		}
		
		public virtual void  setTTL(long value)
		{
			if (value < 0)
			{
				throw new nIllegalArgumentException("nChannelAttributes: Illegal TTL Value");
			}
			this.TTL = value;
		}
		
		public virtual long getTTL()
		{
			return TTL;
		}
		
		public virtual void  setUniqueId(long id)
		{
			this.uniqueId = id;
		}
		
		public virtual long getUniqueId()
		{
			return uniqueId;
		}
		
		/// <summary> Realms provide a method for namespacing a channel, from an external perspective</summary>
		/// <param name="_realm">The realm, which externally to the cluster can be looked up for event retrieval
		/// 
		/// </param> 
		public virtual void  setRealm(nRealm _realm)
		{
			realm = _realm;
		}
		
		public virtual nRealm getRealm()
		{
			return realm;
		}
		
		/// <summary> A unique name for the channel, with realm rooted namespacing applied (i.e. /realm/.../channelName)
		/// 
		/// </summary>
		/// <param name="channelName">
		/// </param>
		public virtual void  setName(System.String channelName)
		{
			try
			{
				// Any failure in validation or encoding is reported as one invalid name error.
				name = nConstants.validate(channelName);
				nameBytes = encoding.GetBytes(name);
			}
			catch (System.Exception e)
			{
				throw new nIllegalArgumentException("nChannelAttributes: Invalid name specified");
			}
		}
		
		/// <summary> The full name of the channel, including any realm path e.g. /path/to/realm/channelName
		/// 
		/// </summary>
		/// <returns>The full channel name
		/// </returns>
		public virtual System.String getFullName()
		{
			if (this.name == null)
			{
				throw new nBaseClientException("nChannelAttributes: name not set");
			}
			return name;
		}
		
		/// <summary> The name of the channel
		/// </summary>
		/// <returns> The name of the channel </returns>
		public virtual System.String getName()
		{
			return name;
		}
		
		/// <summary> The channel type which controls server persistence policy
		/// 
		/// </summary>
		/// <param name="aType">The type of channel, permissible values are RELIABLE/PERSISTENT/MIXED
		/// </param>
		public virtual void  setType(int aType)
		{
			if ((aType != client.nChannelAttributes.RELIABLE_TYPE) && (aType != client.nChannelAttributes.PERSISTENT_TYPE) && (aType != client.nChannelAttributes.MIXED_TYPE))
			{
				throw new nIllegalArgumentException("nChannelAttributes: Illegal Channel Type !" + aType);
			}
			
			this.type = aType;
		}
		
		public virtual void  setChannelMode(int mode)
		{
			if ((mode != client.nChannelAttributes.CHANNEL_MODE) && (mode != client.nChannelAttributes.QUEUE_MODE))
			{
				throw new nIllegalArgumentException("nChannelAttributes: Illegal Channel Mode!" + mode);
			}
			
			this.myChannelMode = mode;
		}
		
		public virtual int getChannelMode()
		{
			return myChannelMode;
		}
		
		public virtual int getType()
		{
			return type;
		}
		
		/// <summary> If a channel is configured as an event update engine then events are assumed to be represented
		/// by patch documents that get merged into the full document before being reflected into the channel
		/// 
		/// </summary>
		/// <returns> whether the channel is an event update engine
		/// </returns>
		public virtual bool isEventUpdateEngine()
		{
			return eventUpdateEngine;
		}
		
		/// <summary> If a channel is configured as an event update engine then events are assumed to be represented
		/// by patch documents that get merged into the full document before being reflected into the channel
		/// 
		/// </summary>
		/// <param name="isEventUpdateEngine">
		/// </param>
		public virtual void  setEventUpdateEngine(bool isEventUpdateEngine)
		{
			this.eventUpdateEngine = isEventUpdateEngine;
		}
		
		/// <summary> Specifies whether the channel contains JMS formatted events that should be indexed for selector
		/// <para>Only PERSISTENT or MIXED channels can be configured as a JMS engine and selectors will only apply to 
		/// events that have been written to the store.</para>
		/// 
		/// </summary>
		/// <returns>	whether a channel will be built into a JMS selector enabled store
		/// </returns>
		public virtual bool isUseJMSEngine()
		{
			return useJMSEngine;
		}
		
		/// <summary> Specifies whether the channel contains JMS
		/// <para>Only PERSISTENT or MIXED channels can be configured as a JMS engine and selectors will only apply to 
		/// events that have been written to the store, reliable events will not be indexed as they do not go through the browser
		/// index engine</para>
		/// </summary>
		/// <param name="isUseJMSEngine">
		/// </param>
		public virtual void  setUseJMSEngine(bool isUseJMSEngine)
		{
			this.useJMSEngine = isUseJMSEngine;
		}
		
		/// <summary> Meta Data is available as a attribute on a channel</summary>
		/// <returns> fEventDictionary
		/// 
		/// </returns>
		public virtual fEventDictionary getMetaData()
		{
			if (myMetaDictionary == null)
			{
				myMetaDictionary = new fEventDictionary();
			}
			return myMetaDictionary;
		}

		/// <summary> Meta Data can be associated with a channel</summary>
		public virtual void  setMetaData(fEventDictionary data)
		{
			myMetaDictionary = data;
		}
		
		protected internal virtual byte[] pack()
		{
			// Packing failures are swallowed and give null, so the channel is written without
			// metadata.
			if ((myMetaDictionary != null) && (myMetaDictionary.getSize() != 0))
			{
				var bos = new MemoryStream(1000);
			    try
				{
					var eos = new fEventOutputStream(bos, true);
					myMetaDictionary.writeExternal(eos);
					eos.flush();
					return bos.ToArray();
				}
				catch (System.Exception)
				{
				}
			}
			return null;
		}
		/// <summary> Unpacks a meta dictionary if one exists</summary>
		protected internal virtual void unpack(byte[] meta)
		{
			myMetaDictionary = new fEventDictionary();
			var bis = new MemoryStream(meta);
			try
			{
				// Reads are capped at 100000000 bytes; a failed read leaves an empty dictionary
				// rather than throwing.
				var eis = new fEventInputStream(bis, 100000000, true);
				myMetaDictionary.readExternal(eis);
				eis.close();
			}
			catch (System.Exception)
			{
			}
			bis.Close();
		}
		
		/// <summary> Initialise this object directly from stream</summary>
		public override void  readExternal(fEventInputStream ois)
		{
			myChannelMode = ois.readInt();
			MAXEVENTS = ois.readInt();
			type = ois.readInt();
			uniqueId = ois.readLong();
			TTL = ois.readLong();
			
			// Name bytes are decoded as UTF-8 and then passed through setName so a stream name
			// gets the same validation as a set one.
			nameBytes = ois.readByteArray();
			name = encoding.GetString(nameBytes, 0, nameBytes.Length);
			try
			{
				setName(name);
			}
			catch (System.Exception e)
			{
				throw new System.Exception("Read null channel name from event stream");
			}
			
			bool external = System.Convert.ToBoolean(ois.readBoolean());
			if (external)
			{
				realm = new nRealm();
				realm.readExternal(ois);
			}
			
			// Now the publish keys
			int length = ois.readInt();
			// A negative count is rejected before allocating, while zero leaves myKeys unchanged.
			if (length < 0)
			{
				throw new System.Exception("Read invalid publish key count from event stream");
			}
			if (length != 0)
			{
				var keys = new List<nChannelPublishKeys>();
				for (int loop = 0; loop < length; loop++)
				{
					System.String keyName = ois.readString();
					int keyDepth = ois.readInt();
					nChannelPublishKeys key = null;
					try
					{
						// A key that fails to build is still added as null so the array length
						// matches the count read.
						key = new nChannelPublishKeys(keyName, keyDepth);
					}
					catch (System.Exception e)
					{
					}
					keys.Add(key);
				}
				myKeys = keys.ToArray();
			}
			
			// Now the flags, in the order they are written
			var mbflags = ois.readByte();
			// Flag bits match writeExternal: 1 cluster wide, 2 JMS engine, 4 metadata follows, 8
			// event update engine.
			MYisClusterWide = (mbflags & 1) != 0; // Bit [0]
			this.useJMSEngine = (mbflags & 2) != 0;
			this.eventUpdateEngine = (mbflags & 8) != 0;
			myDeadEventStoreId = ois.readLong();
			// The metadata array follows the dead event store id only when bit 4 is set, so this
			// read must stay after readLong.
			if ((mbflags & 4) != 0)
			{
				// Metadata here
				var meta = ois.readByteArray();
				unpack(meta);
			}
		}
		
		/// <summary> Write this object directly to stream</summary>
		public override void  writeExternal(fEventOutputStream oos)
		{
			oos.writeInt(myChannelMode);
			oos.writeInt(MAXEVENTS);
			oos.writeInt(type);
			oos.writeLong(uniqueId);
			oos.writeLong(TTL);
			oos.writeByteArray(nameBytes);
			
			bool external = !(realm == null);
			
			oos.writeBoolean(external);
			
			if (external)
			{
				realm.writeExternal(oos);
			}
			
			// Write the publish keys
			if (myKeys != null)
			{
				oos.writeInt(myKeys.Length);
				for (int loop = 0; loop < myKeys.Length; loop++)
				{
					oos.writeString(myKeys[loop].getName());
					oos.writeInt(myKeys[loop].getDepth());
				}
			}
			else
			{
				oos.writeInt(0);
			}
			
			// Now the flags value
			var meta = this.pack();
			
			byte flags = 0;
			
			if (MYisClusterWide)
				flags += 1;
			
			if (useJMSEngine)
				flags += 2;
			// pack returns null for an empty or missing dictionary, so no metadata is written and
			// bit 4 stays clear.
			if ((meta != null))
			{
				flags += 4;
			}
			
			if (eventUpdateEngine)
				flags += 8;
			
			// Field order here must stay in step with readExternal; any change breaks reading
			// older streams.
			oos.writeByte(flags);
			oos.writeLong(myDeadEventStoreId);
			// Now write meta
			if ((meta != null))
			{
				oos.writeByteArray(meta);
			}
		}

		/// <summary> Get the amount of space this takes up in a serial state</summary>
		public virtual int getSize()
		{
			// Fixed part only: 4+4+4+8+8+1+1 = 30 bytes plus 4 and the name length, e.g. a 10 byte
			// name gives 44; realm, keys, dead event id and metadata are not counted.
			int length = 4; //sizeof(myChannelMode)
			length += 4; //sizeof(MAXEVENTS)
			length += 4; // sizeof(type)
			length += 8; //sizeof(uniqueId)
			length += 8; // sizeof(TTL)
			length += 1; // sizeof(isExternal())
			length += 4 + nameBytes.Length; // sizeof(nameBytes)
			length += 1; // flags
			return length;
		}
		
		/// <summary> Dump this instance as a String</summary>
		public override System.String ToString()
		{
			if (this.name == null)
			{
				return "";
			}
			
			var ret = "Channel Name = " + name + "\n";
		    ret = ret + " realm = " + realm + "\n";
		    ret = ret + " ttl = " + TTL + "\n";
		    ret = ret + " max events " + MAXEVENTS + "\n";
			ret += " type = ";
			if (type == client.nChannelAttributes.RELIABLE_TYPE)
			{
				ret += "NORMAL\n";
			}
			else if (type == client.nChannelAttributes.PERSISTENT_TYPE)
			{
				ret += "PERSISTENT\n";
			}
			else if (type == client.nChannelAttributes.MIXED_TYPE)
			{
				ret += "MIXED\n";
			}
			else
			{
				ret += "UNKNOWN\n";
			}
			
			if (getChannelMode() == client.nChannelAttributes.QUEUE_MODE)
			{
				ret += "is a Queue \n";
			}
			else
			{
				ret += "is a Channel \n";
			}
			if (isExternal())
			{
				ret += "Is External";
			}
			else
			{
				ret += "Is Not External";
			}
			
			ret = ret + "Unique Id = " + getUniqueId();
			return ret;
		}
		
		/// <summary> Compare this object to the specified Object i.e. if the unique Id's match then true</summary>
		public virtual bool equals(object obj)
		{
			return compare(obj) == 0;
		}
		
		public virtual bool lessThan(object obj)
		{
			return compare(obj) < 0;
		}
		
		/// <summary> Compare this object to the specified Object </summary>
		private long compare(object obj)
		{
			// A long argument is compared with uniqueId; any other type counts
			// as greater.
			if (obj is long)
			{
				var l = (long) obj;
				return this.uniqueId - l;
			}
			else if (obj is nChannelAttributes)
			{
				var attribs = (nChannelAttributes) obj;
				// Difference of unique ids; its sign orders the two, zero means equal.
				return this.uniqueId - attribs.uniqueId;
			}
			else if (obj is nClientChannelList)
			{
				var chList = (nClientChannelList) obj;
				return (this.uniqueId - chList.getAttributes().getUniqueId());
			}
			return 1;
		}
		
		public virtual bool equals(long aLong)
		{
			return this.uniqueId == aLong;
		}
		
		public virtual bool lessThan(long aLong)
		{
			return this.uniqueId < aLong;
		}
		
		/// <summary> Sets an array of file descriptors which is used for Protobuf deserialisation
		/// 
		/// </summary>
		/// <param name="descriptors">descriptors array
		/// </param>
		public virtual void  setProtobufDescriptors(byte[][] descriptors)
		{
			if (descriptors == null)
				descriptors = new byte[0][];

			var baos = new MemoryStream();
			var stream = new fEventOutputStream(baos);
			// Layout is a count then one length prefixed array per descriptor, with a zero length
			// standing in for null entries.
			stream.writeInt(descriptors.Length);

			for (int i = 0; i < descriptors.Length; i++)
			{
				byte[] desc = descriptors[i];
				if (desc == null)
				{
					stream.writeInt(0);
				}
				else
				{
					stream.writeByteArray(desc);
				}
			}

			byte[] bytes = new byte[stream.getByteCount()];
			stream.flush();
			// GetBuffer returns the whole internal buffer, which can be longer than the bytes
			// written.
			bytes = baos.GetBuffer();
			getMetaData().put(sProtobufDescriptors, bytes);
		}
		
		/// <summary> Gets an array of file descriptors which is used for Protobuf deserialisation
		/// </summary>
		/// <returns>file descriptors array
		/// </returns>
		public virtual byte[][] getProtobufDescriptors()
		{
			// Throws if descriptors were never set, since the stored value is then null.
			var buffer = (byte[]) getMetaData().get(sProtobufDescriptors);
			var fps = new fPipedStream(buffer.Length);
			fps.Write(buffer, 0, buffer.Length);
			var stream = new fEventInputStream(fps, buffer.Length);

			int len = stream.readInt();
			if (len < 0)
			{
				throw new nIllegalArgumentException("nChannelAttributes: Illegal descriptor count " + len);
			}
			var protoFiles = new List<byte[]>();
			for (int i = 0; i < len; i++)
			{
				byte[] desc = stream.readByteArray();
				protoFiles.Add(desc);
			}

			return protoFiles.ToArray();
		}
	}
}
