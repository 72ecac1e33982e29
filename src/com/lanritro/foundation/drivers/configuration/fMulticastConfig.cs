using System;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.drivers.configuration
{

	/// <summary>
	/// Class holding the configuration for Multicast driver.
	/// </summary> 
	public class fMulticastConfig:fDriverConfig
	{
		/// <summary>
		/// Several getters reuse base-class fields under other names: packet size is
		/// myWriteBufferSize, the port range is myPort to myPoolSize, QOS is myBacklog, TTL is
		/// myAuthTimeOut, compression is enableWebSockets, encryption is allowNIO and the session
		/// id size is selectorPoolSize.
		/// </summary>
		private System.String myMulticastAddress; //multicast group address
		private int myServerUnAckedWindowSize;   //max length of unacked packets the server has
		private int myRotateEncryptionKeyCount;   //packets to send before changing encryption key
		private int myRotateEncryptionKeyTime;    //time  before changing encryption key
		private int myFlusherInterval;
		private int myKeepAliveInterval;
		private int myPeakTime;
		private int myPeakTimeIntervals;
		private int myPeakTimeDelay;
		private int myPeakTimeThreshold;
		private int myOutstandingPacketsQueueSize;
		private int myActivePort;     //the port that the client itself uses out of its range
		private int maxOutstandingPackets;
		private int myAckWindowSize;
		private long myClientEstablishmentTimeout;
		private byte myCRCType;                   //which security signature is used
		private byte myEncryptionLevel;           //the mode of encryption used
		private byte myMulticastUse;
		private byte myMode; //Ack nack or broadcast mode
		

		public static byte sNoSignature = 0;
		public static byte sCRC32Signature = 1;
		public static byte sMD5Signature = 2;
		public static byte sSHASignature = 3;

		public static byte sNoEncryption = 0;
		public static byte sAES_128 = 1;
		public static byte sAES_192 = 2;
		public static byte sAES_256 = 3;

		/// <summary>ACK MODE: NORMAL (ACK-WINDOW)</summary>
		public static byte sAckMode = 0;
		/// <summary>NACK MODE</summary>
		public static byte sNackMode = 1;
		/// <summary>BROADCAST MODE</summary>
		public static byte sBroadcast = 2;

		/// <summary>User reability string for the sMode enum</summary>
		public static string[] sMode = { "ACK-Window", "NACK-Winodw", "Broadcast" };


		/// <summary>User reability string for the sCRCType enum</summary>
		public static string[] sDigestNames = { "None", "CRC", "MD5", "SHA" };

		/// <summary>User reability for client preferred sEncryptionType enum</summary> 
		public static string[] sEncryptionType = { "", "AES", "AES", "AES" };
		/// <summary>User reability for client preferred sEncryptionLevel enum</summary> 
		public static int[] sEncryptionLevel = { 0, 128, 192, 256 };
		/// <summary>User reability string for the encryption types</summary>
		public static string[] sEncryptionName = { "None", "AES-128", "AES-192", "AES-256" };
		/// <summary> Default encyption padding type</summary>
		public static string sEncryptionAESEncryptionPadding = "AES/CBC/PKCS5Padding";
		/// <summary>Use cluster binding</summary>
		public static byte sClusterUse = 0x1;
		/// <summary>Use data group binding</summary>
		public static byte sDataGroupUse = 0x2;
		/// <summary>Use channel binding</summary>
		public static byte sChannelUse = 0x4;
		/// <summary>Use statusupdate binding</summary>
		public static byte sStatusUpdateUse = 0x8;

		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public fMulticastConfig() : base()
		{
			setup();
		}

		/// <summary>
		/// Constructs a new configuration for this driver with the requested options
		/// </summary>
		/// <param name="name">the config name</param>
		/// <param name="adapter">the adapter to listen on</param>
		/// <param name="port">the port to listen on</param>
		public fMulticastConfig(System.String name, System.String adapter, int port)
			: this(name, adapter, port, true){
			
		}

		public fMulticastConfig(System.String name, System.String adapter, int port, bool autoStart)
			: this(name, "multicast", adapter, port, autoStart){

		}
		/// <summary>
		/// Constructs a multicast config class
		/// </summary>
		/// <param name="name"></param>
		/// <param name="protocol"></param>
		/// <param name="adapter"></param>
		/// <param name="port"></param>
		/// <param name="autoStart"></param>
		public fMulticastConfig(System.String name, System.String protocol, System.String adapter, int port, bool autoStart)
			: base(name, protocol, adapter, port, autoStart)
		{
			setup();
		}

		/// <summary>
		/// Updates this configuration object with the settings from the other multicast config object.  This can be used to maintain
		/// the current address and port the driver is listening on without loosing other configuration changes or visa versa
		/// </summary>
		/// <param name="cfg"></param>
		public void update(fMulticastConfig cfg)
		{
			myOutstandingPacketsQueueSize = cfg.myOutstandingPacketsQueueSize;
			myAckWindowSize = cfg.myAckWindowSize;
			myClientEstablishmentTimeout = cfg.myClientEstablishmentTimeout;
			myServerUnAckedWindowSize = cfg.myServerUnAckedWindowSize;
			myRotateEncryptionKeyCount = cfg.myRotateEncryptionKeyCount;
			myRotateEncryptionKeyTime = cfg.myRotateEncryptionKeyTime;
			myCRCType = cfg.myCRCType;
			myEncryptionLevel = cfg.myEncryptionLevel;
			myFlusherInterval = cfg.myFlusherInterval;
			myKeepAliveInterval = cfg.myKeepAliveInterval;
			maxOutstandingPackets = cfg.maxOutstandingPackets;
			myPeakTime = cfg.myPeakTime;
			myPeakTimeIntervals = cfg.myPeakTimeIntervals;
			myPeakTimeDelay = cfg.myPeakTimeDelay;
			myPeakTimeThreshold = cfg.myPeakTimeThreshold;
			myMulticastUse = cfg.myMulticastUse;
			selectorPoolSize = cfg.selectorPoolSize;
			myMode = cfg.myMode;
		}

		/// <summary>
		/// Gets the multicast group address the driver is listening on
		/// </summary>
		/// <returns>the address</returns>
		public System.String getMulticastAddress()
		{
			return myMulticastAddress;
		}
		/// <summary>
		/// Sets the multicast group address the driver will listen on
		/// </summary>
		/// <param name="address">the multicast address</param>
		public void setMulticastAddress(System.String address)
		{
			myMulticastAddress = address;
		}
		/// <summary>
		/// Gets the address the driver will bind too.  This must be an interface that is configured to use multicast.
		/// </summary>
		/// <returns>the adapter to bind to</returns>
		public System.String getBindingAdapter()
		{
			return myAdapter;
		}
		/// <summary>
		/// Sets the address the driver will bind too.
		/// </summary>
		/// <param name="adapter">the adapter for the driver to bind to</param>
		public void setBindingAdapter(System.String adapter)
		{
			myAdapter = adapter;
		}
		/// <summary>
		/// Gets the size of the MTU for the network interface
		/// </summary>
		/// <returns>the packet size</returns>
		public int getPacketSize()
		{
			return myWriteBufferSize;
		}
		/// <summary>
		/// Sets the size of the MTU for the network interface.  This determines the size of the packet the driver will attempt to send.
		/// </summary>
		/// <param name="size">the packet size</param>
		public void setPacketSize(int size)
		{
			myWriteBufferSize = size;
		}
		/// <summary>
		/// Gets the size of the network buffer
		/// </summary>
		/// <returns>the network buffer size</returns>
		public int getAdapeterBufferSize()
		{
			return myReadBufferSize;
		}
		/// <summary>
		/// Sets the size of the network buffer
		/// </summary>
		/// <param name="size">the network buffer size</param>
		public void setAdapterBufferSize(int size)
		{
			myReadBufferSize = size;
		}

		/// <summary>
		/// Gets the first port of the port range
		/// </summary>
		/// <returns>the first port</returns>
		public int getFirstPort()
		{
			return myPort;
		}
		/// <summary>
		/// Sets the first port of the port range
		/// </summary>
		/// <param name="port">the first port</param>
		public void setFirstPort(int port)
		{
			myPort = port;
		}
		/// <summary>
		/// Gets the last port of the port range
		/// </summary>
		/// <returns>the last port</returns>
		public int getLastPort()
		{
			return myPoolSize;
		}
		/// <summary>
		/// Sets the last port of the port range
		/// </summary>
		/// <param name="port">the last port</param>
		public void setLastPort(int port)
		{
			myPoolSize = port;
		}

		/// <summary>
		/// Gets the Quality of Service that will be used by the driver.  This determines the Datagram ToS value.
		/// </summary>
		/// <returns>the QOS</returns>
		public byte getQOS()
		{
			// Only the low 8 bits of myBacklog are returned, for example 272 becomes 16.
			return (byte) myBacklog;
		}
		/// <summary>
		/// Sets the Quality of Service that will be used by the driver.  This determines the Datagram ToS value.
		/// </summary>
		/// <param name="qos">the new QOS bit</param>
		public void setQOS(byte qos)
		{
			myBacklog = qos;
		}
		/// <summary>
		/// Gets the TTL that will be used by the driver.  This determines the multicast hop count.  Every time a packet passes through a switch
		/// router or gateway the TTL is decreased.  Setting this will ensure that packets will not go past the configured value.  Eg setting a TTL
		/// of 1 guarantees that packets will not pass through a switch so will only reach devices on the local segment.
		/// </summary>
		/// <returns>the new TTL</returns>
		public short getTTL()
		{
			return (short) myAuthTimeOut;
		}
		/// <summary>
		/// Sets the TTL that will be used by the driver.  This determines the multicast hop count
		/// </summary>
		/// <param name="ttl">the new TTL</param>
		public void setTTL(short ttl)
		{
			myAuthTimeOut = ttl;
		}

		/// <summary>
		/// Gets the maximum number of packets that can be unacked at any one time.  If <see cref="setPeakTimeIntervals(int)"/> is not zero this value will
		/// be adjusted every time the peak time thread runs
		/// </summary>
		/// <returns>the size of the max unacked queue</returns>
		public int getUnAckedWindowSize()
		{
			return myServerUnAckedWindowSize;
		}
		/// <summary>
		/// Sets the maximum number of packets that can be unacked at any one time.  If <see cref="setPeakTimeIntervals(int)"/> is not zero this value will
		/// be adjusted every time the peak time thread runs.
		/// </summary>
		/// <param name="size">the new maximum queue size</param>
		public void setUnAckedWindowSize(int size)
		{
			myServerUnAckedWindowSize = size;
		}
		/// <summary>
		/// Gets the number of packets to sent before rotating the encryption key
		/// </summary>
		/// <returns>the count</returns>
		public int getRotateEncryptionKeyCount()
		{
			return myRotateEncryptionKeyCount;
		}
		/// <summary>
		/// Sets the number of packets to sent before rotating the encryption key
		/// </summary>
		/// <param name="count">the new count</param>
		public void setRotateEncryptionKeyCount(int count)
		{
			myRotateEncryptionKeyCount = count;
		}
		/// <summary>
		/// Gets the time between rotations of the encryption key
		/// </summary>
		/// <returns>the time</returns>
		public int getRotateEncryptionKeyTime()
		{
			return myRotateEncryptionKeyTime;
		}
		/// <summary>
		/// Sets the time between rotations of the encryption key
		/// </summary>
		/// <param name="time">the time in milliseconds</param>
		public void setRotateEncryptionKeyTime(int time)
		{
			myRotateEncryptionKeyTime = time;
		}

		/// <summary>
		/// Gets the signature type to use
		/// </summary>
		/// <returns>the signature type</returns>
		public byte getSignatureType()
		{
			return myCRCType;
		}
		/// <summary>
		/// Sets the signature type to use
		/// </summary>
		/// <param name="type">the new signature type</param>
		public void setSignatureType(byte type)
		{
			// Out-of-range values are ignored without error, keeping the previous setting. The
			// valid range is 0 to 3, which indexes sDigestNames.
			if (type < sDigestNames.Length && type >= 0)
			{
				myCRCType = type;
			}
		}

		/// <summary>
		/// Determines whether compression is enabled on this driver
		/// </summary>
		/// <returns>whether compression is enabled on the driver</returns>
		public bool enableCompression()
		{
			return enableWebSockets;
		}
		/// <summary>
		/// Sets whether compression is enabled on this driver
		/// </summary>
		/// <param name="flag">the new setting</param>
		public void setEnableCompression(bool flag)
		{
			enableWebSockets = flag;
		}

		/// <summary>
		/// Gets the encryption level of the connection
		/// </summary>
		/// <returns>the encryption level</returns>
		public byte getEncryptionLevel()
		{
			return myEncryptionLevel;
		}
		/// <summary>
		/// Sets the encryption level of the connection
		/// </summary>
		/// <param name="level">the new encryption level</param>
		public void setsEncryptionLevel(byte level)
		{
			// The valid range is 0 to 3, an index into the sEncryption tables; other values are
			// ignored.
			if (level < sEncryptionType.Length && level >= 0)
			{
				myEncryptionLevel = level;
			}
		}

		/// <summary>
		/// Sets the unique session id size
		/// </summary>
		/// <param name="size">the new size</param>
		public void setUniqueSessionIdSize(int size)
		{
			selectorPoolSize = size;
		}

		/// <summary>
		/// Gets the unique session id size
		/// </summary>
		/// <returns>the size</returns>
		public int getUniqueSessionIdSize()
		{
			return selectorPoolSize;
		}
		/// <summary>
		/// Gets the time between datagram buffer flushes
		/// </summary>
		/// <returns>the buffer flush interval</returns>
		public int getFlushInterval()
		{
			return myFlusherInterval;
		}
		/// <summary>
		/// Sets the time between datagram buffer flushes
		/// </summary>
		/// <param name="interval">the new interval</param>
		public void setFlushInterval(int interval)
		{
			myFlusherInterval = interval;
		}
		/// <summary>
		/// Gets the size of the outstanding packet queue
		/// </summary>
		/// <returns>the size of the packet queue</returns>
		public int getOutstandingPacketsQueueSize()
		{
			return myOutstandingPacketsQueueSize;
		}
		/// <summary>
		/// Sets the size of the outstanding packet queue
		/// </summary>
		/// <param name="size">the new queue size</param>
		public void setOutstandingPacketsQueueSize(int size)
		{
			myOutstandingPacketsQueueSize = size;
		}

		/// <summary>
		/// Gets the flag indicating whether encryption is allowed
		/// </summary>
		/// <returns></returns>
		public bool enableEncryption()
		{
			return allowNIO;
		}
		/// <summary>
		/// Sets the flag indicating whether encrption is allowed
		/// </summary>
		/// <param name="flag"></param>
		public void setEnableEncryption(bool flag)
		{
			allowNIO = flag;
		}

		/// <summary>
		/// Gets the time between sending keepalive packets with session information.  This is used
		/// by a client to check where it is in the packet stream and to get retransmissions on packets
		/// where no other packets have been sent after that packet.
		/// </summary>
		/// <returns></returns>
		public int getKeepAliveTime()
		{
			return myKeepAliveInterval;
		}
		/// <summary>
		/// Sets the time between sending keepalive packets with session information.  This is used
		/// by a client to check where it is in the packet stream and to get retransmissions on packets
		/// where no other packets have been sent after that packet.
		/// </summary>
		/// <param name="time"></param>
		public void setKeepAliveTime(int time)
		{
			myKeepAliveInterval = time;
		}
		/// <summary>
		/// Gets the driver port that connections originate from
		/// </summary>
		/// <returns>the port</returns>
		public int getActivePort()
		{
			return myActivePort;
		}
		/// <summary>
		/// Sets the driver port that connections originate from
		/// </summary>
		/// <param name="port"></param>
		public void setActivePort(int port)
		{
			myActivePort = port;
		}

		/// <summary>
		/// Gets the server side maximum outstanding packets.  This is used when a specific client is taking too long to respond. The driver normally drops
		/// packets from the per session flow control once the window is full.
		/// </summary>
		/// <returns>the max outstanding packets allowed</returns>
		public int getMaxOutstandingPackets()
		{
			return maxOutstandingPackets;
		}
		/// <summary>
		/// Sets the server side maximum outstanding packets.  This is used when a specific client is taking too long to respond. The driver normally drops
		/// packets from the per session flow control once the window is full.
		/// </summary>
		/// <param name="size">the new max oustanding packet buffer size</param>
		public void setMaxOutstandingPackets(int size)
		{
			maxOutstandingPackets = size;
		}

		/// <summary>
		/// Gets the time between running the peak time thread.  If this is not zero the code will increase the window size and decrease the flusher
		/// interval periodically according to the settings specified in <see cref="setPeakTimeIntervals(int)"/> and then back to normal when
		/// <see cref="setPeakTimeDelay(int)"/>.  The initial settings are specified in the normal <see cref="setUnAckedWindowSize(int)"/>
		/// and <see cref="setFlushInterval(int)"/>. 
		/// </summary>
		/// <returns>the peak time interval in msecs</returns>
		public int getPeakTime()
		{
			return myPeakTime;
		}
		/// <summary>
		/// Sets the time between running the peak time thread.  If this is not zero the code will increase the window size and decrease the flusher
		/// interval periodically according to the settings specified in <see cref="setPeakTimeIntervals(int)"/> and then back to normal when
		/// <see cref="setPeakTimeDelay(int)"/> is turned on. The initial settings are specified in the normal <see cref="setUnAckedWindowSize(int)"/>
		/// and <see cref="setFlushInterval(int)"/> settings. 
		/// </summary>
		/// <param name="myPeakTime">the new peak time interval in msecs</param>
		public void setPeakTime(int myPeakTime)
		{
			this.myPeakTime = myPeakTime;
		}
		/// <summary>
		/// Gets the amount of times the window size and flusher interval will be adjusted until <see cref="setPeakTimeDelay(int)"/> is applied.
		/// </summary>
		/// <returns>the count</returns>
		public int getPeakTimeIntervals()
		{
			return myPeakTimeIntervals;
		}
		/// <summary>
		/// Sets the amount of times the window size and flusher interval will be adjusted until <see cref="setPeakTimeDelay(int)"/> is applied.
		/// </summary>
		/// <param name="myPeakTimeIntervals">the new interval count</param>
		public void setPeakTimeIntervals(int myPeakTimeIntervals)
		{
			this.myPeakTimeIntervals = myPeakTimeIntervals;
		}
		/// <summary>
		/// Gets the number of times the window size and flusher interval will be adjusted until <see cref="setPeakTimeDelay(int)"/> is applied.
		/// </summary>
		/// <returns>the count</returns>
		public int getPeakTimeDelay()
		{
			return myPeakTimeDelay;
		}
		/// <summary>
		/// Sets the number of times the window size and flusher interval will be adjusted until <see cref="setPeakTimeDelay(int)"/> is applied.
		/// </summary>
		/// <param name="myPeakTimeDelay">the new count</param>
		public void setPeakTimeDelay(int myPeakTimeDelay)
		{
			this.myPeakTimeDelay = myPeakTimeDelay;
		}
		/// <summary>
		/// Gets the packet threshold that the driver must hit every peak time interval for the peak time functionality to be activated
		/// </summary>
		/// <returns>the new packet count</returns>
		public int getPeakTimeThreshold()
		{
			return myPeakTimeThreshold;
		}
		/// <summary>
		/// Sets the packet threshold that the driver must hit every peak time interval for the peak time functionality to be activated
		/// </summary>
		/// <param name="myPeakTimeThreshold">the new packet count</param>
		public void setPeakTimeThreshold(int myPeakTimeThreshold)
		{
			this.myPeakTimeThreshold = myPeakTimeThreshold;
		}

		/// <summary>
		/// Sets the size of the acked packet buffer that the client uses to store packets that it has received but may not have processed in sequence
		/// </summary>
		/// <param name="size">the packet window size</param>
		public void setAckWindowSize(int size)
		{
			myAckWindowSize = size;
		}

		/// <summary>
		/// Gets the size of the acked packet buffer that the client uses to store packets that it has received but may not have processed in sequence
		/// </summary>
		/// <returns>the size of the packet window</returns>
		public int getAckWindowSize()
		{
			return myAckWindowSize;
		}

		/// <summary>
		/// Sets the use of the driver
		/// </summary>
		/// <param name="multicastUse">the new use setting</param>
		public void setMulticastUse(byte multicastUse)
		{
			myMulticastUse = multicastUse;
		}
		/// <summary>
		/// Gets the use of the driver
		/// </summary>
		/// <returns>the use setting</returns>
		public byte getMulticastUse()
		{
			return myMulticastUse;
		}

		/// <summary>
		/// Gets the amount of time a client will wait after sending the SessionEstablishment request before timing out
		/// </summary>
		/// <returns>the count</returns>
		public long getClientEstablishmentTimeout()
		{
			return myClientEstablishmentTimeout;
		}
		/// <summary>
		/// Sets the amount of time a client will wait after sending the SessionEstablishment request before timing out
		/// </summary>
		/// <param name="clientEstablishmentTimeout">the new count</param>
		public void setClientEstablishmentTimeout(long clientEstablishmentTimeout)
		{
			myClientEstablishmentTimeout = clientEstablishmentTimeout;
		}

		private System.String myLocalBindingAdapter;
		/// <summary>
		/// Gets the local binding address
		/// </summary>
		/// <returns>the local binding address</returns>
		public System.String getLocalBindingAdapter()
		{
			return myLocalBindingAdapter;
		}
		/// <summary>
		/// Sets the local binding address
		/// </summary>
		/// <param name="localBindingAdapter">the new local binding address</param>
		public void setLocalBindingAdapter(System.String localBindingAdapter)
		{
			myLocalBindingAdapter = localBindingAdapter;
		}
		/// <summary>
		/// Gets the driver mode
		/// </summary>
		/// <returns>the driver mode</returns>
		public byte getMode()
		{
			return myMode;
		}
		/// <summary>
		/// Sets the driver mode setting
		/// </summary>
		/// <param name="mode">the new driver mode</param>
		public void setMode(byte mode)
		{
			this.myMode = mode;
		}


		/// <summary>
		/// Method setup.
		/// </summary>
		private void setup()
		{
			myWriteBufferSize = 1450;
			// The adapter buffer defaults to 1450 * 100000 = 145,000,000 bytes.
			myReadBufferSize = myWriteBufferSize * 100000;
			myMode = sAckMode;
			// The default port range runs from 1 to 65000, stored in myPort and myPoolSize.
			myPort = 1;
			myPoolSize = 65000;
			myBacklog = 16; 
			myAuthTimeOut = 255;
			enableWebSockets = false;
			selectorPoolSize = 32;
			myClientEstablishmentTimeout = 60000;
			myServerUnAckedWindowSize = 9000;
			myRotateEncryptionKeyCount = 5000;
			myRotateEncryptionKeyTime = 600000; 
			myCRCType = sNoSignature;
			myFlusherInterval = 10;
			myKeepAliveInterval = 10000;
			myPeakTime = 100;
			myPeakTimeIntervals = 10;
			myPeakTimeDelay = 1000;
			myPeakTimeThreshold = 100;
			myActivePort = -1;
			myOutstandingPacketsQueueSize = 10000;
			maxOutstandingPackets = 20000;
			myAckWindowSize = 500;
			myMulticastUse = 0x00;
			myLocalBindingAdapter = "";
		}
		public override void  readExternal(fEventInputStream eis)
		{
			base.readExternal(eis);
			myMulticastAddress = eis.readString();
			myServerUnAckedWindowSize = eis.readInt();
			myRotateEncryptionKeyCount = eis.readInt();
			myRotateEncryptionKeyTime = eis.readInt();
			myCRCType = eis.readByte();
			// The mode and the signature type share one byte: the high nibble is the mode and the
			// low nibble the signature. For example, 0x12 gives NACK mode with MD5.
			myMode = (byte) (myCRCType >> 4);
			myCRCType = (byte) (myCRCType & 0x000F);
		
			// The encryption level is read without a range check, unlike setsEncryptionLevel.
			myEncryptionLevel = eis.readByte();

			myFlusherInterval = eis.readInt();
			myKeepAliveInterval = eis.readInt();
			myPeakTime = eis.readInt();
			myPeakTimeIntervals = eis.readInt();
			myPeakTimeDelay = eis.readInt();
			myPeakTimeThreshold = eis.readInt();
			myOutstandingPacketsQueueSize = eis.readInt();
			myActivePort = eis.readInt();
			maxOutstandingPackets = eis.readInt();
			myAckWindowSize = eis.readInt();
			myMulticastUse = eis.readByte();
			myClientEstablishmentTimeout = eis.readLong();
			// Skips a trailing block that is not used: a true flag is followed by 4 bytes and a
			// false flag by 16. writeExternal always writes true and then 4 zero bytes.
			int l = 16;
			if (eis.readBoolean()) {
				l = 4;
			}
			for (int i=0;i<l;i++) {
				eis.readByte();
			}			
		} 

		public override void  writeExternal(fEventOutputStream eos)
		{
			base.writeExternal(eos);
			eos.writeString(myMulticastAddress);
			eos.writeInt(myServerUnAckedWindowSize);
			eos.writeInt(myRotateEncryptionKeyCount);
			eos.writeInt(myRotateEncryptionKeyTime);
			// The mode is shifted into the high nibble, so it must stay at 15 or below to survive
			// a read back. The signature is masked to the low nibble.
			byte type = (byte) ((myCRCType & 0x000f) | (myMode << 4));
			eos.writeByte(type);
			eos.writeByte(myEncryptionLevel);

			eos.writeInt(myFlusherInterval);
			eos.writeInt(myKeepAliveInterval);
			eos.writeInt(myPeakTime);
			eos.writeInt(myPeakTimeIntervals);
			eos.writeInt(myPeakTimeDelay);
			eos.writeInt(myPeakTimeThreshold);
			eos.writeInt(myOutstandingPacketsQueueSize);
			eos.writeInt(myActivePort);
			eos.writeInt(maxOutstandingPackets);
			eos.writeInt(myAckWindowSize);
			eos.writeByte(myMulticastUse);
			eos.writeLong(myClientEstablishmentTimeout);

			eos.writeBoolean(true);//used to be mtu (always use 1450) so we need for backwards comparability
			eos.writeByte(0);
			eos.writeByte(0);
			eos.writeByte(0);
			eos.writeByte(0);
			
		}
		/// <summary>
		/// Used by the driver to clone a configuration class and update it with new settings
		/// </summary>
		/// <returns></returns>
		public fMulticastConfig getClone()
		{
			// Starting from the default constructor, fields not copied here keep setup defaults.
			fMulticastConfig config = new fMulticastConfig();

			//Driver
			config.myMulticastAddress = myMulticastAddress;
			config.myServerUnAckedWindowSize = myServerUnAckedWindowSize;
			config.myRotateEncryptionKeyCount = myRotateEncryptionKeyCount;
			config.myRotateEncryptionKeyTime = myRotateEncryptionKeyTime;
			config.myCRCType = myCRCType;
			config.myEncryptionLevel = myEncryptionLevel;
			config.myFlusherInterval = myFlusherInterval;
			config.myKeepAliveInterval = myKeepAliveInterval;
			config.myPeakTime = myPeakTime;
			config.myPeakTimeIntervals = myPeakTimeIntervals;
			config.myPeakTimeDelay = myPeakTimeDelay;
			config.myPeakTimeThreshold = myPeakTimeThreshold;
			config.myOutstandingPacketsQueueSize = myOutstandingPacketsQueueSize;
			config.myActivePort = myActivePort;
			config.maxOutstandingPackets = maxOutstandingPackets;
			config.myAckWindowSize = myAckWindowSize;
			config.myMulticastUse = myMulticastUse;
			config.myClientEstablishmentTimeout = myClientEstablishmentTimeout;
			config.myMode = myMode;
			config.myLocalBindingAdapter = myLocalBindingAdapter;

			//DriverConfig
			config.myAdapter = myAdapter;
			config.myWriteBufferSize = myWriteBufferSize;
			config.myReadBufferSize  = myReadBufferSize;
			config.myPort = myPort;
			config.myPoolSize = myPoolSize;
			config.myBacklog = myBacklog;
			config.myAuthTimeOut = myAuthTimeOut;
			config.enableWebSockets = enableWebSockets;
			config.selectorPoolSize = selectorPoolSize;
			config.allowNIO = allowNIO;

			//Base
			config.myName = myName;
			config.myAutoStart = myAutoStart;
			config.myProtocol = myProtocol;
			config.myAdvertise = myAdvertise;
			config.myPort = myPort;
			config.myPoolSize = myPoolSize;
			config.myAlias = myAlias;
			config.allowClientConnections = allowClientConnections;
			config.allowInterRealm = allowInterRealm;
			config.hasExtraConfig = hasExtraConfig;
			config.selectorPoolSize = selectorPoolSize;
			config.enablePolicyServer = enablePolicyServer;
			config.EnableHttp11 = EnableHttp11;
			config.nativeCometAllowed = nativeCometAllowed;

			return config;
		}
}
}
