/*
 * Turns numeric event ids read from a connection into event objects and gives each id a display
 * name. The constructor fills a prototype table with one object per id below MAX_EVENT_ID by
 * calling getObject. getEvent removes a trace bit from the id, asks the matching prototype for a
 * new instance and stamps the id on it. A static array holds one factory per supported protocol
 * version, and read uses getEvent to fetch an id, deal with out-of-band and special ids, and then
 * let the event read its own payload.
 */
using System;
using System.Collections;
using com.lanritro.foundation;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	[System.Serializable]
	public class nEventFactory:fBaseEventFactory
	{
		/// <summary>
		/// LowestSupportedVersion equals MainVersion, so the factory array has one slot and only
		/// version 18 maps to it.
		/// </summary>
		public static readonly int MainVersion = 18;
		public static readonly int LowestSupportedVersion = MainVersion;
		
		/// <summary>
		/// Only ids below MAX_EVENT_ID get a slot in the prototype table; OOB_PLACEHOLDER (150)
		/// lies outside it.
		/// </summary>
		public const int ADD_CHANNEL = 1;
		public const int DEL_CHANNEL = 2;
		public const int GET_LAST_EID = 3;
		public const int PURGE = 4;
		public const int USER_FIND = 5;
		public const int MOD_CHANNEL = 6;
		public const int GET_LAST_STORED_EID = 7;
		public const int PUBLISH_REQUEST = 9; // Publish request
		public const int PUBLISHED = 10; // Publish event
		public const int PUBLISHED_JOIN = 11;
		public const int USER_SUBSCRIBE = 12;
		public const int USER_TX_PUBLISH_REQUEST = 13;
		public const int USER_TX_COMMIT = 14;
		public const int USER_TX_ABORT = 15;
		public const int USER_TX_ACK = 16;
		public const int USER_UNSUBSCRIBE = 17;
		public const int USER_DISCONNECT = 18;
		public const int USER_TX_ISCOMMITTED = 19;
		public const int USER_TX_PUBLISH_COMMIT = 20;
		public const int USER_CONNECTION_REQUEST = 21;
		public const int USER_FLOW_CONTROL = 22;
		public const int USER_GET_CHANNEL_LIST = 23;
		
		public const int ADD_JOIN = 25;
		public const int DEL_JOIN = 26;
		public const int JOIN_FIND = 27;
		public const int GET_JOIN = 28;
		public const int USER_GET_JOIN = 29;
		
		public const int ADD_REALM = 30;
		public const int DEL_REALM = 31;
		public const int GET_REALM = 32;
		
		public const int QUEUE_POP = 33;
		public const int QUEUE_DETAILS = 34;
		public const int QUEUE_PEEK = 35;
		
		
		public const int CLIENT_CANCEL_REQUESTS = 36;
		public const int ADD_CHANNELS = 37;
		public const int DEL_CHANNELS = 38;
		
		public const int SECURITY_EXCEPTION = 40;
		public const int SERVER_DISCONNECT = 41;
		public const int REDIRECTION = 42;
		public const int DISCONNECT_USER = 43;
		public const int MAINTAIN_CHANNEL = 44;
		
		
		public const int SERVER_REDIRECT = 47;
		
		public const int SECURITY_REQUEST = 49;
		public const int SECURITY_CHANNEL_ACL = 50;
		public const int SECURITY_REALM_ACL = 51;
		public const int REQUEST_CONFIG = 52;
		public const int SET_CONFIG = 53;
		public const int UPDATE_CONFIG = 54;
		public const int SERVER_MAP = 55;
		public const int REALM_MAP = 56;
		public const int CHANNEL_MAP = 57;
		public const int TIMEOUT_VALUES = 58;
		public const int STATUS_UPDATE = 59;
		public const int SERVER_JOIN = 60;
		public const int JOIN_RESTART = 61;
		public const int SECURITY_INTERFACE_ACL = 62;
		public const int SECURITY_CONTAINER_ACL = 63;
		public const int SECURITY_GROUP = 64;
		
		public const int HEARTBEAT = 65;
		public const int SERVER_HANDSHAKE = 66;
		public const int CLIENTHEARTBEAT = 67;
		
		public const int PARENT_REALM = 70;
		public const int FIND_SUBSCRIBE = 72;
		
		public const int EXCEPTION = 75;
		public const int CHANNEL_CONNECTION_UPDATE = 76;
		public const int LOG_MESSAGE = 77;
		public const int AUDIT_EVENT = 78;
		public const int SHARED_DURABLE_PURGE = 79;
		
		public const int MANAGE_ADAPTER = 80;
		public const int CONTROL_ADAPTER = 81;
		public const int GET_ADAPTER = 82;
		public const int GET_PLUGIN = 83;
		
		public const int MGR_NAMEDSUB = 85;
		public const int ACK_NAMEDSUB = 86;
		
		public const int SHARED_DURABLE_ITERATE = 87;
		
		public const int SERVER_EXTENSION = 88;
		
		public const int CHANNEL_ITERATE = 89;
		public const int QUEUE_TRANSACTION = 90;
		
		public const int DATA_STREAM_PUBLISH = 91;
		public const int DATA_GROUP_ADMIN = 92;
		public const int DATA_GROUP_UPDATE = 93;
		
		public const int MULTICAST_CONNECTION_DETAILS = 98;
		public const int BATCH_PUBLISH = 99;
		
		public const int ADMIN_CONTAINER = 100;
		public const int CLUSTER_EVENT = 101;
		public const int CLUSTER_REQUEST = 102;
		public const int SCHEDULER_REQUEST = 103;
		
		public const int DIAG_COMMAND = 105;
		public const int DELAY_TRIGGER = 106;
		public const int SERVER_EVENT = 107;
		public const int CLUSTER_QUEUE = 108;
		public const int CLUSTER_STORE_STATE = 109;
		public const int CL_STORE_RECOVERY = 110;
		public const int MANAGE_REMOTE_INTEREST = 111;
		public const int ZONE_EVENT = 112;
		
		public const int CHANNEL_NOT_FOUND_EXCEPTION = 114;
		public const int USER_PAUSE = 116;
		
		/// <summary>
		/// Length of the prototype table, so ids 0 to 116 are in range; USER_PAUSE (116) is the
		/// highest id that fits.
		/// </summary>
		public const int MAX_EVENT_ID = 117;
		
		public const int OOB_PLACEHOLDER = 150;

		/// <summary>
		/// Taken only by setInstance; getInstance reads the array without locking. Static
		/// initializers run in text order, so this exists before setupFactory runs.
		/// </summary>
		protected static readonly System.Object mutex = new System.Object();
		/// <summary>
		/// Instance field initializers run before the constructor body, so this array already has
		/// MAX_EVENT_ID slots when the loop fills it.
		/// </summary>
		protected nEvent[] myEventGenerator = new nEvent[MAX_EVENT_ID];
		/// <summary>
		/// Built in the static initializer, so the default factory is constructed the first time
		/// the class is used.
		/// </summary>
		private static readonly nEventFactory[] myFactories = setupFactory();
		
		/// <summary>
		/// getKeepAlive builds its event from this id, which can be changed because the field is
		/// public.
		/// </summary>
		public int sHeartBeatId = HEARTBEAT;
		/// <summary>
		/// getEvent treats this bit as a trace marker: an id of 138 (0x80 + 10) decodes to 10 and
		/// is marked, and any id from 128 up has this bit subtracted.
		/// </summary>
		public int sTracerMask = 0x80;
		
		/// <summary>
		/// getObject is virtual and is called here, so a subclass's override runs before that
		/// subclass's own constructor body. In this class every slot gets a non-null object,
		/// because ids 120 and 121, which give null, lie outside the loop's range.
		/// </summary>
		public nEventFactory():base()
		{
			for (int i = 0; i < myEventGenerator.Length; i++)
			{
				myEventGenerator[i] = getObject(i);
			}
		}
		
		private static nEventFactory[] setupFactory()
		{
			// 18 - 18 + 1 = 1 slot, and the default factory goes in slot 0.
			nEventFactory[] newFactory = new nEventFactory[MainVersion - LowestSupportedVersion + 1];
			newFactory[MainVersion - LowestSupportedVersion] = new nEventFactory();
			return newFactory;
		}
		
		public static fBaseEventFactory getInstance(int version)
		{
			// Version 18 maps to index 0; any other version throws IndexOutOfRangeException.
			return myFactories[version - LowestSupportedVersion];
		}
		
		public static fBaseEventFactory getDefault()
		{
			return getInstance(MainVersion);
		}
		
		public static void  setInstance(nEventFactory factory, int version)
		{
			lock(mutex)
			{
				// Replaces the factory that later getInstance and getDefault calls return for this
				// version.
				myFactories[version - LowestSupportedVersion] = factory;
			}
		}
		
		public int getVersion()
		{
			return MainVersion;
		}
		
		public override bool isMulticastEnabled()
		{
			return false;
		}

        /// <summary>
        /// Declared with new, not override, so a call made through an fBaseEventFactory reference
        /// does not reach this method.
        /// </summary>
        public new bool enableCompression()
		{
			return true;
		}
		
		public override int getEventId(fBaseEvent evt)
		{
			return evt.getId();
		}
		
		public override fBaseEvent getEvent(int id)
		{
			fBaseEvent ret = null;
			bool isTraced = false;
			
			// Example: 0x80 | 10 = 138 has the bit set, so id becomes 10 and isTraced is true.
			int TraceMask = id & sTracerMask;
			if (TraceMask != 0)
			{
				id -= sTracerMask;
				isTraced = true;
			}
			
			// Negative ids fail here even after stripping: -1 has the 0x80 bit set, becomes -129
			// and returns null.
			if ((id >= myEventGenerator.Length) || id < 0)
			{
				return null;
			}

			// createInstance makes a new object per call, so the shared prototypes are never
			// handed out. setId stores the stripped id, so PUBLISH_REQUEST (9) and PUBLISHED (10)
			// both give nPublished but keep their own ids.
			ret = myEventGenerator[id].createInstance();
			if (ret != null)
				((nEvent) ret).setId(id);

			
			if (isTraced && ret != null)
			{
				ret.setMarked();
			}
			
			return ret;
		}
		
		/// <summary>
		/// Returns null for ids without a name; PUBLISHED and PUBLISHED_JOIN both map to "Update".
		/// </summary>
		public virtual string getName(int id)
		{
			switch (id)
			{
				
				case SERVER_HANDSHAKE: 
					return "Server Handshake";
				
				case USER_FIND:  // 5
					return "Find";
				
				case MOD_CHANNEL: 
					return "Modify Channel";
				
				case ADD_CHANNEL: 
					return "Make";
				
				case DEL_CHANNEL: 
					return "Delete";
				
				case ADD_CHANNELS: 
					return "Make Channels";
				
				case DEL_CHANNELS: 
					return "Delete Channels";
				
				case GET_LAST_EID: 
					return "Last EID";
				
				case GET_LAST_STORED_EID: 
					return "Last Stored EID";
				
				case PURGE: 
					return "Purge";
				
				case PUBLISH_REQUEST: 
					return "Publish Request";
				
				case PUBLISHED: 
					return "Update";
				
				case PUBLISHED_JOIN: 
					return "Update";
				
				case USER_SUBSCRIBE: 
					return "Subscribe";
				
				case USER_TX_PUBLISH_REQUEST: 
					return "TX Publish Request";
				
				case USER_TX_COMMIT: 
					return "Commit";
				
				case USER_TX_ABORT: 
					return "Abort";
				case DATA_STREAM_PUBLISH: 
					return "Data Stream Publish";
				case DATA_GROUP_ADMIN: 
					return "Data Group Admin";
				case DATA_GROUP_UPDATE: 
					return "Data Group Update";
				case BATCH_PUBLISH: 
					return "Batch Publish";

				case QUEUE_PEEK: 
					return "Peek";
				
				case QUEUE_POP: 
					return "Pop";
				
				case QUEUE_DETAILS: 
					return "Queue Details";
				
				case USER_TX_ISCOMMITTED: 
					return "Is Committed";
				
				case USER_UNSUBSCRIBE: 
					return "Unsubscribe";
				
				case USER_CONNECTION_REQUEST: 
					return "Connection Listener";
				
				case ADD_JOIN: 
					return "Add Join";
				
				case DEL_JOIN: 
					return "Del Join";
				
				case USER_GET_JOIN: 
					return "Get Join";
				
				case ADD_REALM: 
					return "Add Realm";
				
				case DEL_REALM: 
					return "Del Realm";
				
				case GET_REALM: 
					return "Get Realm";
				
				case SECURITY_EXCEPTION: 
					return "Security Exception";
				
				case SERVER_DISCONNECT: 
					return "Server Disconnect";
				
				case REDIRECTION: 
					return "Redirection";
				
				case SERVER_JOIN: 
					return "Server Join";
				
				case TIMEOUT_VALUES: 
					return "Client Timeout values";
				
				case HEARTBEAT: 
					return "HeartBeat";
				
				case USER_TX_PUBLISH_COMMIT: 
					return "TX Commit";
				
				case EXCEPTION: 
					return "Exception";
				
				case CHANNEL_CONNECTION_UPDATE: 
					return "Connection Update";
				
				case USER_FLOW_CONTROL: 
					return "Flow Control";
				
				case USER_GET_CHANNEL_LIST: 
					return "Channel List";

				case MGR_NAMEDSUB:
					return "Named Sub Mgr";

				case ACK_NAMEDSUB:
					return "Ack Event";
				
				case CHANNEL_ITERATE:
					return "Channel Iterate";
					
				case CLIENTHEARTBEAT: 
					return "Client Heartbeat";
				
				case CLUSTER_QUEUE:
					return "Cluster Queue Transaction";

				case QUEUE_TRANSACTION:
					return "Queue Transaction";

				case MULTICAST_CONNECTION_DETAILS:
					return "Client Multicast details event";
				
				case FIND_SUBSCRIBE: 
					return "Find and Subscribe";
				
				case SERVER_EXTENSION: 
					return "Server Extension";
				
				case CHANNEL_NOT_FOUND_EXCEPTION: 
					return "Channel Not Found Exception";
				
				case USER_PAUSE: 
					return "User pause";
				
				case SHARED_DURABLE_ITERATE: 
					return "Shared Durable Iterator";
				
				case SHARED_DURABLE_PURGE: 
					return "Shared Durable Purge";
				
				default: 
					return null;
				
			}
		}
		
		/// <summary>
		/// Prototype source for the table and for getKeepAlive. An id with no case, such as 8 or
		/// CLUSTER_EVENT (101), gets an nEmptyEvent.
		/// </summary>
		protected virtual nEvent getObject(int id)
		{
			switch (id)
			{
				
				case SERVER_EXTENSION: 
					return new nServerExtensionEvent();

				case SERVER_HANDSHAKE: 
					return new nServerHandshake();
				
				case USER_FIND: 
					return new nUserFind();
				
				case MOD_CHANNEL: 
					return new nChangeAttributes();
				
				case ADD_CHANNEL: 
					return new nMakeChannel();
				
				case DEL_CHANNEL: 
					return new nDeleteChannel();
				
				case ADD_CHANNELS: 
					return new nMakeChannels();
				
				case DEL_CHANNELS: 
					return new nDeleteChannels();
				
				case GET_LAST_EID: 
					return new nGetLastEID();
				
				case GET_LAST_STORED_EID: 
					return new nGetLastStoredEID();
				
				case PURGE: 
					return new nPurge();
				
				case PUBLISH_REQUEST: 
					return new nPublished();
				
				case PUBLISHED: 
					return new nPublished();
				
				case PUBLISHED_JOIN: 
					return new nPublishedJoin();
				
				case USER_SUBSCRIBE: 
					return new nUserSubscribe();
				
				case USER_TX_PUBLISH_REQUEST: 
					return new nTXPublishRequest();
				
				case USER_TX_COMMIT: 
					return new nTXCommit();
				
				case USER_TX_ABORT: 
					return new nTXAbort();

				case QUEUE_PEEK: 
					return new nPeekQueue();
				
				case QUEUE_POP: 
					return new nPopQueue();
				
				case QUEUE_DETAILS: 
					return new nGetDetails();
				case DATA_STREAM_PUBLISH:
					return new nDataStreamPublish();
				case DATA_GROUP_ADMIN:
					return new nDataGroupAdmin();
				case DATA_GROUP_UPDATE: 
					return new nStreamStatusUpdate();
				case BATCH_PUBLISH: 
					return new nBatchPublish();
				
				case USER_TX_ISCOMMITTED: 
					return new nTXIsCommitted();
				
				case USER_UNSUBSCRIBE: 
					return new nRemoveSub();
				
				case USER_CONNECTION_REQUEST: 
					return new nConnectionSubscribe();
				
				case ADD_JOIN: 
					return new nAddJoin();
				
				case DEL_JOIN: 
					return new nDelJoin();
				
				case USER_GET_JOIN: 
					return new nGetJoin();
				
				case ADD_REALM: 
					return new nAddRealm();
				
				case DEL_REALM: 
					return new nDelRealm();
				
				case GET_REALM: 
					return new nGetRealm();
				
				case SECURITY_EXCEPTION: 
					return new nSecurity();
				
				case SERVER_DISCONNECT: 
					return new nServerDisconnect();
				
				case REDIRECTION: 
					return new nRedirection();
				case SERVER_REDIRECT: 
					return new nServerRedirect();
				
				case TIMEOUT_VALUES: 
					return new nTimeOutUpdate();
				
				case HEARTBEAT: 
					return new nHeartBeat();
				
				case CLIENTHEARTBEAT: 
					return new nClientHeartBeat();
				
				case USER_TX_PUBLISH_COMMIT: 
					return new nTXPublishCommit();
				case EXCEPTION: 
					return new nExceptionEvent();
				
				case CHANNEL_CONNECTION_UPDATE: 
					return new nConnectionUpdate();
				
				case USER_FLOW_CONTROL: 
					return new nFlowControl();
				
				case USER_GET_CHANNEL_LIST: 
					return new nGetChannelList();

				case MGR_NAMEDSUB:
					return new nManageNamedSub();

				case ACK_NAMEDSUB:
					return new nAckEvent();
				case CHANNEL_ITERATE:
					return new nChannelIterate();
				case QUEUE_TRANSACTION:
					return new nQueueTransactionStatus();
				case CLIENT_CANCEL_REQUESTS: 
					return new nCancelRequests();
				case MULTICAST_CONNECTION_DETAILS: 
					return new nMulticastDetails();
				// These ids yield no object; the constructor loop never reaches them because they
				// are at or above MAX_EVENT_ID.
				case 120: 
				case 121: 
					return null;
				case FIND_SUBSCRIBE: 
					return new nFindAndSubscribe();
				
				case CHANNEL_NOT_FOUND_EXCEPTION: 
					return new nChannelNotFoundExceptionEvent();
				
				case USER_PAUSE: 
					return new nPauseSub();
				
				case SHARED_DURABLE_ITERATE: 
					return new nIndexedDurableViewerEvent();
				case SHARED_DURABLE_PURGE: 
					return new nIndexedDurablePurgeEvent();
				
				default: 
					return new nEmptyEvent();
				
			}
		}
		
		/// <summary>
		/// Returns the object from getObject directly, not a createInstance copy from the table.
		/// </summary>
		public override fBaseEvent getKeepAlive()
		{
			return getObject(sHeartBeatId);
		}
		
		public override fBaseEvent getKeepAlive(fConnection con)
		{
			// The heartbeat carries the connection's current, minimum and maximum response times.
			return new nHeartBeat(con.getCurrentResponseTime(), con.getMinResponseTime(), con.getMaxResponseTime());
		}
		
		public override fBaseEvent read(fConnection con, fOutOfBandEventHandler[] myOOBHandlers)
		{
			// One leading zero is skipped. If two zeros arrive, id 0 reaches getEvent and yields
			// the default nEmptyEvent.
			int proto = con.eventIn.readInt();
			if (proto == 0)
			    proto = con.eventIn.readInt();
			
			fBaseEvent evt = getEvent(proto);
			
			if (evt == null)
			{
				//handle out of band requests
				if (myOOBHandlers != null)
				{
					// Out-of-band handlers are indexed by the raw id and are only consulted when
					// getEvent returned null. The handler reads from the connection itself, so a
					// placeholder is returned and readExternal is not called.
					if (proto >= 0 && proto < myOOBHandlers.Length && myOOBHandlers[proto] != null)
					{
						myOOBHandlers[proto].handleRequest(con);
						return new nOOBPlaceHolder();
					}
				}
				// For id 120, the lock on eventOut is held. With writes paused, the code wakes one
				// waiter and waits up to 1000 ms, and Monitor.Wait releases the lock meanwhile.
				// Otherwise it initialises the driver. Either way the next event is then read with
				// con.read().
				if (proto == 120)
				{
                    var eventOut = con.eventOut;
                    lock (eventOut)
					{
						if (con.pauseWrites)
						{
							System.Threading.Monitor.Pulse(con.eventOut);
							System.Threading.Monitor.Wait(con.eventOut, 1000);
						}
						else
						{
							con.initialiseMultipexedDriver(null);
						}
					}

					return con.read();
				}
					
				if (proto == 8)
				{
					byte[] b = new byte[4];
					con.eventIn.read(b);
				}
			}
			
			if (evt == null)
			{
				// The message carries the id after any second read, but before the trace bit is
				// stripped.
				throw new System.IO.IOException("Unknown event id " + proto);
			}
			
			// The stream is now positioned just after the id, so the event fills itself from its
			// payload.
			evt.readExternal(con.eventIn);
			return evt;
		}
	} // end nEventFactory
}
