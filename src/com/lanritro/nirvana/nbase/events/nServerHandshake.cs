/*
 * Holds the session and client details exchanged when a connection is set up, with an accessor for
 * each. The constructor that takes arguments fills in the local platform details and the build
 * strings itself. createInstance uses the parameterless constructor, after which performRead fills
 * the fields from the stream. performWrite and performRead must keep the same order: the base
 * fields, three longs, nine strings, a flags byte, an extended flags long, and then the optional
 * data stream id and master realm name.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	public class nServerHandshake : nSynchronous 
	{
		protected String myMasterRealmName;
		protected bool myGetMasterRealm;
		protected String myBuildDate;
		protected String myBuildName;
		protected String myClientHostname;
		protected String myClientUser;
		protected String myJavaVersion;
		protected long myMaxBufferSize;
		protected String myOSName;
		protected String myOSVersion;
		protected String myRealmName;
		protected bool myRequestClusterClosure;
		protected String myServerRNames;
		protected long mySessionId;
		protected long myTransactionTTL;
		protected bool myEnableDataStream;
		protected String myDataStreamId;
		protected bool _isMemberOfCluster;
		protected bool requestPriorityConnection;
		protected bool myMulticastSupport;
		protected bool _isAdmin;
		protected bool requestUnthrottledConnection;

		public nServerHandshake():base()
		{
		}

		/// <summary>
		/// Captures the platform name and version string from Environment at construction, and sets
		/// the build date to a fixed literal rather than a computed value.
		/// </summary>
		public nServerHandshake(long sessionId, long transTTL, String realmName, String clientHostname, String clientuser) : base(nEventFactory.SERVER_HANDSHAKE)
		{
			this.mySessionId = sessionId;
			this.myTransactionTTL = transTTL;
			this.myRealmName = realmName;
			this.myClientHostname = clientHostname;
			this.myClientUser = clientuser;
			myOSName = Environment.OSVersion.Platform.ToString();
			myOSVersion = Environment.OSVersion.VersionString;
			myJavaVersion = ".Net";
			myBuildName = nRuntime.sReleaseDetails;
			myBuildDate = "12-Feb-1964 10.7.0.x Fix None";
		}

		public override nEvent createInstance()
		{
			return new nServerHandshake();
		}

		public void setAdmin(bool admin)
		{
			_isAdmin = admin;
		}

		public bool isAdmin()
		{
			return _isAdmin;
		}

		public bool getDisconnectIfClusterFails()
		{
			return myRequestClusterClosure;
		}
		public void setDisconnectIfClusterFails(bool flag)
		{
			this.myRequestClusterClosure = flag;
		}

		public void setSyncMode(bool flag)
		{
			this.isSync = flag;
		}

		public String getRealmName()
		{
			return myRealmName;
		}

		public bool sendMasterRealm()
		{
			return myGetMasterRealm;
		}

		public void setSendMasterRealm(bool getMaster)
		{
			myGetMasterRealm = getMaster;
		}

		public String getClientUser()
		{
			return myClientUser;
		}

		public void setClientUser(String clientuser)
		{
			myClientUser = clientuser;
		}
		public String getClientHostName()
		{
			return myClientHostname;
		}

		public void setClientHostName(String clienthostname)
		{
			myClientHostname = clienthostname;
		}
		public void setRealmName(String name)
		{
			myRealmName = name;
		}

		public long getSessionId()
		{
			return mySessionId;
		}

		public void setSessionId(long id)
		{
			mySessionId = id;
		}

		public long getTransactionTTL()
		{
			return myTransactionTTL;
		}

		public void setTransactionTTL(long ttl)
		{
			myTransactionTTL = ttl;
		}

		public String getJavaVersion()
		{
			return myJavaVersion;
		}

		public String getOSVersion()
		{
			return myOSVersion;
		}

		public String getOSName()
		{
			return myOSName;
		}

		public bool isMemberOfCluster()
		{
			return _isMemberOfCluster;
		}

		public void setMemberOfCluster(bool memberOfCluster)
		{
			_isMemberOfCluster = memberOfCluster;
		}

		public void setMasterRealm(String name)
		{
			myMasterRealmName = name;
		}

		public String getMasterRealm()
		{
			return myMasterRealmName;
		}

		public long getMaxBufferSize()
		{
			return myMaxBufferSize;
		}

		public void setMaxBufferSize(long newMaxBufferSize)
		{
			myMaxBufferSize = newMaxBufferSize;
		}

		public String getBuildName()
		{
			return myBuildName;
		}
		public String getBuildDate()
		{
			return myBuildDate;
		}


		public String getServerRNames()
		{
			return myServerRNames;
		}

		public void setServerRNames(String rname)
		{
			myServerRNames = rname;
		}

		public String getDataStreamId()
		{
			return myDataStreamId;
		}

		public void setDataStreamId(String newDataStreamId)
		{
			myDataStreamId = newDataStreamId;
		}

		public bool isMulticastSupport()
		{
			return this.myMulticastSupport;
		}
		public void setMulticastSupport(Boolean support)
		{
			myMulticastSupport = support;
		}

		[Obsolete("The functionality for creating priority connections will be removed in future versions")]
		public bool isRequestPriorityConnection()
		{
			return requestPriorityConnection;
		}

		[Obsolete("The functionality for creating priority connections will be removed in future versions")]
		public void setRequestPriorityConnection(bool requestPriorityConnection)
		{
			this.requestPriorityConnection = requestPriorityConnection;
		}

		public void setRequestUnthrottledConnection(bool requestUnthrottledConnection)
		{
			this.requestUnthrottledConnection = requestUnthrottledConnection;
		}

		public bool isRequestUnthrottledConnection()
		{
			return requestUnthrottledConnection;
		}
		
		public bool isEnableDataStream()
		{
			return myEnableDataStream;
		}

		public void setEnableDataStream(bool enableDataStream)
		{
			myEnableDataStream = enableDataStream;
		}

		public override void performRead(fEventInputStream ois)
		{
			// The base fields come first, so any change to their layout shifts every read that
			// follows here.
			base.performRead(ois);
			mySessionId = ois.readLong();
			myTransactionTTL = ois.readLong();
			myMaxBufferSize = ois.readLong();

			myRealmName = ois.readString();
			myClientHostname = ois.readString();
			myClientUser = ois.readString();
			myJavaVersion = ois.readString();
			myOSName = ois.readString();
			myOSVersion = ois.readString();
			myBuildName = ois.readString();
			myBuildDate = ois.readString();
			myServerRNames = ois.readString();

			// Bit meanings are: 1 send master realm, 2 disconnect if the cluster fails, 8 data
			// stream enabled, 16 data stream id present, 32 cluster member, 64 priority
			// connection, 128 extended flags present. For example, 1 + 32 + 128 = 161 marks a
			// cluster member asking for the master realm, with the extended long following.
			byte boolFlags = ois.readByte();
			myGetMasterRealm = (boolFlags & 1) != 0;
			myRequestClusterClosure = (boolFlags & 2) != 0;
			myEnableDataStream = (boolFlags & 8) != 0;
			_isMemberOfCluster = (boolFlags & 32) != 0;
			requestPriorityConnection = (boolFlags & 64) != 0;

			// The extended long is read only when bit 128 is set. A byte without that bit leaves
			// the multicast, admin and unthrottled flags at their previous values, which are false
			// on a new instance.
			if ((boolFlags & 128) != 0)
			{
				long extendedFlags = ois.readLong();
				myMulticastSupport = (extendedFlags & 1) != 0;
				_isAdmin = (extendedFlags & 2) != 0;
				requestUnthrottledConnection = (extendedFlags & 16) != 0;
			}

			if ((boolFlags & 16) != 0)
			{
				myDataStreamId = ois.readString();
			}
			// The master realm name is on the wire only when both the cluster member bit and the
			// get-master bit are set.
			if (_isMemberOfCluster && myGetMasterRealm)
			{
				myMasterRealmName = ois.readString();
			}  		
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeLong(mySessionId);
			oos.writeLong(myTransactionTTL);
			oos.writeLong(myMaxBufferSize);

			oos.writeString(myRealmName);
			oos.writeString(myClientHostname);
			oos.writeString(myClientUser);
			// The version, platform and OS strings are taken from the running process at write
			// time, not from the stored fields. Values read into myJavaVersion, myOSName or
			// myOSVersion are therefore not sent back out.
			oos.writeString(".Net "+Environment.Version.Major+"."+Environment.Version.Minor+"."+Environment.Version.Build);
			oos.writeString(Environment.OSVersion.Platform.ToString());
			oos.writeString(Environment.OSVersion.VersionString);
			oos.writeString(myBuildName);
			oos.writeString(myBuildDate);
			oos.writeString(myServerRNames);

			// Each flag value is a distinct bit and each condition adds its bit at most once, so
			// the sum equals the bitwise OR of the set flags.
			byte bytBoolFlags = 0;

			if(myGetMasterRealm)
				bytBoolFlags+= 1;
			if(myRequestClusterClosure)
				bytBoolFlags+= 2;
			if(myEnableDataStream)
				bytBoolFlags+= 8;
			if(_isMemberOfCluster)
				bytBoolFlags+= 32;
			if(requestPriorityConnection)
				bytBoolFlags+= 64;
			// Bit 16 follows whether myDataStreamId is non-null, independent of
			// myEnableDataStream, and tells the reader that the id string follows.
			if(myDataStreamId != null)
				bytBoolFlags +=16;
			// Bit 128 is always set, so every handshake written here carries the extended flags
			// long.
			bytBoolFlags+=128;
			oos.writeByte(bytBoolFlags);
			// Extended bits are 1 for multicast, 2 for admin and 16 for unthrottled; admin plus
			// unthrottled gives 2 + 16 = 18.
			long extendedFlags=0;
			if (myMulticastSupport)
				extendedFlags++;
			if (myMulticastSupport)
				extendedFlags |= 1;
			if (_isAdmin)
				extendedFlags |= 2;
			if (requestUnthrottledConnection)
				extendedFlags |= 16;
			oos.writeLong(extendedFlags);

			if(myDataStreamId != null)
			{
				oos.writeString(myDataStreamId);
			}
			// This must match the condition in performRead exactly, or the reader and writer
			// disagree on whether one more string follows.
			if (this._isMemberOfCluster && myGetMasterRealm)
			{
				oos.writeString(myMasterRealmName);
			}  		
		}
	}
}
