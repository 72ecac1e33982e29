/*
 * Describes one driver's network settings (name, protocol, adapter and port, plus buffer,
 * thread-pool and feature settings), and carries an access control list through its
 * fDefaultSecureObject base. Two configurations are equal, and ordered, by name alone, whether
 * compared with another configuration or with a plain string. writeExternal and readExternal share
 * one layout: the named fields in a fixed order, an optional alias, a byte and a long of packed
 * flags, the selector pool size, then the base object's data. readOldExternal and readOrigExternal
 * accept shorter layouts that end after the alias.
 */
using System;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;

namespace com.lanritro.foundation.drivers.configuration
{
	
	public class fDriverConfig:fDefaultSecureObject, fExternalable
	{
		/// <summary>
		/// INTERFACE_PUBLIC is a mutable static with the same value as INTERFACE_CONNECT;
		/// INTERFACE_ALL is 48, bits 16 and 32 together.
		/// </summary>
		public static long INTERFACE_PUBLIC = 32;
        public const long INTERFACE_ADMIN = 16;
        public const long INTERFACE_CONNECT = 32;
        public const long INTERFACE_ALL = 48;
        /// <summary>
        /// Hides the base value of 8 with 32, the highest permission bit this class names.
        /// </summary>
        public new const long MAX_LEVEL = 32;
		/// <summary>
		/// Both defaults are 1280 × 1024, and readOrigExternal restores them.
		/// </summary>
		public const int DEFAULT_READ_BUFFER_SIZE = 1310720;
        public const int DEFAULT_WRITE_BUFFER_SIZE = 1310720;

		/// <summary>
		/// These initial values are what a fresh object keeps when a shorter read layout leaves a
		/// field out.
		/// </summary>
		protected internal System.String myName;
		protected internal System.String myProtocol;
		protected internal System.String myAdapter;
		protected internal int myPort;
		protected internal bool myAutoStart = true;
		protected internal bool myAdvertise = true;
		protected internal int myPoolSize = 4;
		protected internal System.String myAlias = null;
        protected internal bool hasExtraConfig;
        protected internal bool hasCORSConfig;
        protected internal bool enablePolicyServer;
        protected internal int myBacklog = 100;
		protected internal int myAuthTimeOut = 10000;
        protected internal bool allowInterRealm = true;
        protected internal bool allowClientConnections = true;
        protected internal bool enableWebSockets = true;
		protected internal int myReadBufferSize = DEFAULT_READ_BUFFER_SIZE;
		protected internal int myWriteBufferSize = DEFAULT_WRITE_BUFFER_SIZE;
		protected internal bool allowNIO = true;
		protected internal int selectorPoolSize = 2;
        protected internal bool EnableHttp11 = true;
        protected internal bool nativeCometAllowed = true;
        protected internal bool enableGZIP = true;
		/// <summary>
		/// Index i names permission bit 1 &lt;&lt; i, so entries 4 and 5 give getACLName names for
		/// 16 and 32; the first four entries come from the base lists.
		/// </summary>
		protected internal static readonly new System.String[] ACL_NAMES = new System.String[]{fDefaultSecureObject.ACL_NAMES[0], fDefaultSecureObject.ACL_NAMES[1], fDefaultSecureObject.ACL_NAMES[2], fDefaultSecureObject.ACL_NAMES[3], "Administor", "Connect"};
		protected internal static readonly new System.String[] ACL_DESCRIPTIONS = new System.String[]{fDefaultSecureObject.ACL_DESCRIPTIONS[0], fDefaultSecureObject.ACL_DESCRIPTIONS[1], fDefaultSecureObject.ACL_DESCRIPTIONS[2], fDefaultSecureObject.ACL_DESCRIPTIONS[3], "Reserved for future use", "Allowed to connect and use the intrface"};
		
		public fDriverConfig()
		{
		}
		
		public fDriverConfig(System.String name, System.String protocol, System.String adapter, int port):this(name, protocol, adapter, port, true)
		{
		}
		
		/// <summary>
		/// base(false, false) starts the access list without admin or everyone entries, unlike the
		/// parameterless constructor, whose implicit base() adds the everyone group.
		/// </summary>
		public fDriverConfig(System.String name, System.String protocol, System.String adapter, int port, bool autoStart):base(false, false)
		{
			myName = name;
			myProtocol = protocol;
			myAutoStart = autoStart;
			myPort = port;
			myAdapter = adapter;
		}
		
		/// <summary>
		/// The implicit base() call gives the copy a fresh default access list and no default
		/// caller; cfg's access entries are not copied.
		/// </summary>
		public fDriverConfig(fDriverConfig cfg)
		{
			myName = cfg.myName;
			myProtocol = cfg.myProtocol;
			myAutoStart = cfg.myAutoStart;
			myAdvertise = cfg.myAdvertise;
			myAdapter = cfg.myAdapter;
			myPort = cfg.myPort;
			myPoolSize = cfg.myPoolSize;
			myBacklog = cfg.myBacklog;
			myAuthTimeOut = cfg.myAuthTimeOut;
			myAlias = cfg.myAlias;
			allowInterRealm = cfg.allowInterRealm;
            allowClientConnections = cfg.allowClientConnections;
            enableWebSockets = cfg.enableWebSockets;
            hasExtraConfig = cfg.hasExtraConfig;
            hasCORSConfig = cfg.hasCORSConfig;
			myReadBufferSize = cfg.myReadBufferSize;
			myWriteBufferSize = cfg.myWriteBufferSize;
			allowNIO = cfg.allowNIO;
			selectorPoolSize = cfg.selectorPoolSize;
			enablePolicyServer = cfg.enablePolicyServer;
            EnableHttp11 = cfg.EnableHttp11;
            nativeCometAllowed = cfg.nativeCometAllowed;
            enableGZIP = cfg.enableGZIP;
		}
		
		public override System.String[] getACLNames()
		{
			return ACL_NAMES;
		}
		
		public override System.String[] getACLDescriptions()
		{
			return ACL_DESCRIPTIONS;
		}
		
		public virtual System.String Name
		{
			set
			{
				myName = value;
			}

			get
			{
				return myName;
			}
		}

        public virtual bool getAutoStart()
		{
			return myAutoStart;
		}
		
		public virtual void  setAutoStart(bool autostart)
		{
			myAutoStart = autostart;
		}
		
		public virtual System.String getURL()
		{
			return myProtocol + "://" + myAdapter + ":" + myPort;
		}
		
		public virtual bool canAdvertise()
		{
			return myAdvertise;
		}
		
		public virtual void  setAdvertise(bool flag)
		{
			myAdvertise = flag;
		}
		
		public virtual int getPort()
		{
			return myPort;
		}
		
		public virtual System.String getAdapter()
		{
			return myAdapter;
		}
		
		public virtual void setAdapter(System.String adapter)
		{
			myAdapter = adapter;
		}
		
		public virtual void  setPort(int port)
		{
			myPort = port;
		}

		public virtual System.String getProtocol()
		{
			return myProtocol;
		}

        public virtual bool isAllowInterRealm()
        {
            return allowInterRealm;
        }

        public virtual void setAllowInterRealm(bool isAllowInterRealm)
        {
            allowInterRealm = isAllowInterRealm;
        }

        public virtual bool isAllowClientConnections()
        {
            return allowClientConnections;
        }

        public virtual void setAllowClientConnections(bool isAllowClientConnections)
        {
            allowClientConnections = isAllowClientConnections;
        }


		/// <summary>
		/// Comparisons against a long always answer false.
		/// </summary>
		public virtual bool lessThan(long aLong)
		{
			return false;
		}
		
		public bool Equals(long aLong)
		{
			return false;
		}
		
		/// <summary>
		/// Orders by name: a string is compared with myName directly, a configuration by its
		/// myName, and any other object gives false. Because compare calls myName.CompareTo, a
		/// configuration with a null name throws here.
		/// </summary>
		public virtual bool lessThan(System.Object item)
		{
			if (item is System.String)
			{
				return (compare((System.String) item) < 0);
			}
			else if (item is fDriverConfig)
			{
				return (compare(((fDriverConfig) item).myName) < 0);
			}
			return false;
		}
		
		/// <summary>
		/// Equality follows the same name comparison, so a configuration equals the string that is
		/// its name.
		/// </summary>
		public override bool Equals(System.Object item)
		{
			if (item is System.String)
			{
				return compare((System.String) item) == 0;
			}
			else if (item is fDriverConfig)
			{
				return (compare(((fDriverConfig) item).myName) == 0);
			}
			return false;
		}
		
		public override void  writeExternal(fEventOutputStream eos)
		{
			eos.writeString(myName);
			eos.writeString(myProtocol);
			eos.writeString(myAdapter);
			eos.writeBoolean(myAutoStart);
			eos.writeBoolean(myAdvertise);
			eos.writeInt(myPort);
			eos.writeInt(myPoolSize);
			eos.writeInt(myBacklog);
			eos.writeInt(myAuthTimeOut);
			eos.writeBoolean(allowInterRealm);
			eos.writeInt(myReadBufferSize);
			eos.writeInt(myWriteBufferSize);
			// A presence flag comes before the alias so the reader knows whether a string follows.
			eos.writeBoolean(myAlias != null);
			if (myAlias != null)
			{
				eos.writeString(myAlias);
			}
            // Flags 8, 16 and 32 are stored inverted, set only when the feature is off, so a clear
            // bit reads back as true. With the initial values (NIO on, policy server off, comet
            // on) the byte is 1 + 64 + 128 = 193.
            byte booleanBits = 0;
            if(allowNIO) booleanBits += 1;
            if (enablePolicyServer) booleanBits += 4;  // allowFlashPolicyServer
            if (!allowClientConnections) booleanBits += 8;
            if (!EnableHttp11) booleanBits += 16;
            if (!enableWebSockets) booleanBits += 32;
            if (nativeCometAllowed) booleanBits += 64;
            // Bit 128 tells readExternal that the long of extra flags follows.
            booleanBits += 128; // always set this bit - when set means extra bits are present
            eos.writeByte(booleanBits);

            // With the initial values only enableGZIP is on, so 4 is written.
            long largeBits = 0;
            if (this.hasExtraConfig) ++largeBits;
            if (this.hasCORSConfig) largeBits+=2;
            if (this.enableGZIP) largeBits+=4;
            eos.writeLong(largeBits);

            eos.writeInt(this.selectorPoolSize);
			// The base writes the default caller and access list last, so it must stay the final
			// step in readExternal too.
			base.writeExternal(eos);
		}
		
		/// <summary>
		/// Reads fields in exactly the order writeExternal wrote them; changing one side alone
		/// misaligns every later value.
		/// </summary>
		public override void  readExternal(fEventInputStream eis)
		{
			myName = eis.readString();
			myProtocol = eis.readString();
			myAdapter = eis.readString();
			myAutoStart = eis.readBoolean();
			myAdvertise = eis.readBoolean();
			myPort = eis.readInt();
			myPoolSize = eis.readInt();
			myBacklog = eis.readInt();
			myAuthTimeOut = eis.readInt();
			allowInterRealm = eis.readBoolean();
			myReadBufferSize = eis.readInt();
			myWriteBufferSize = eis.readInt();
			// When the flag is false, myAlias keeps whatever value it had.
			if (eis.readBoolean())
			{
				myAlias = eis.readString();
			}
            byte booleanBits = eis.readByte();
            allowNIO = ((booleanBits & 1) != 0);
            enablePolicyServer = ((booleanBits & 4) != 0);
            allowClientConnections = ((booleanBits & 8) == 0);
            EnableHttp11           = ((booleanBits & 16) == 0);
            enableWebSockets       = ((booleanBits & 32) == 0);
            nativeCometAllowed     = ((booleanBits & 64) != 0);
            // Without bit 128 no long is read and the three extra flags keep their current values;
            // the selector pool size is read either way.
            if ((booleanBits & 128) != 0)
            {
                long largeBits = eis.readLong();
                hasExtraConfig = ((largeBits & 1) != 0);
                hasCORSConfig = ((largeBits & 2) != 0);
                enableGZIP = ((largeBits & 4) != 0);
            }
            this.selectorPoolSize = eis.readInt();
			base.readExternal(eis);
		}

        /// <summary>
        /// Reads a layout that stops after the alias: the flag byte, extra flags and selector pool
        /// size are absent, so those fields keep their current values.
        /// </summary>
        public virtual void readOldExternal(fEventInputStream eis)
        {
            myName = eis.readString();
            myProtocol = eis.readString();
            myAdapter = eis.readString();
            myAutoStart = eis.readBoolean();
            myAdvertise = eis.readBoolean();
            myPort = eis.readInt();
            myPoolSize = eis.readInt();
            myBacklog = eis.readInt();
            myAuthTimeOut = eis.readInt();
            allowInterRealm = eis.readBoolean();
            myReadBufferSize = eis.readInt();
            myWriteBufferSize = eis.readInt();
            if (eis.readBoolean())
            {
                myAlias = eis.readString();
            }
            base.readExternal(eis);
        }

        /// <summary>
        /// Reads a layout that also lacks allowInterRealm and the buffer sizes, which are reset to
        /// true and the defaults instead of being left as they were.
        /// </summary>
        public virtual void readOrigExternal(fEventInputStream eis)
        {
            myName = eis.readString();
            myProtocol = eis.readString();
            myAdapter = eis.readString();
            myAutoStart = eis.readBoolean();
            myAdvertise = eis.readBoolean();
            myPort = eis.readInt();
            myPoolSize = eis.readInt();
            myBacklog = eis.readInt();
            myAuthTimeOut = eis.readInt();
			allowInterRealm = true;
            myReadBufferSize = DEFAULT_READ_BUFFER_SIZE;
            myWriteBufferSize = DEFAULT_WRITE_BUFFER_SIZE;
            if (eis.readBoolean())
            {
                myAlias = eis.readString();
            }
            base.readExternal(eis);
        }
		
		/// <summary>
		/// String.CompareTo gives a culture-sensitive, case-sensitive comparison.
		/// </summary>
		private int compare(System.String test)
		{
			return myName.CompareTo(test);
		}
	}
}
