namespace com.lanritro.foundation.drivers.configuration
{

	using fEventInputStream  = com.lanritro.foundation.io.fEventInputStream;
	using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;

	/// <summary>
	/// Configuration for a shared-memory driver, whose URL is the protocol followed by the adapter
	/// directory.
	/// </summary>
	public class fSharedMemoryConfig : fDriverConfig
	{
		/// <summary>
		/// 
		/// General constructor
		/// 
		/// </summary>
		public fSharedMemoryConfig()
		{
		}

		/// <summary>
		/// Create a shared mem driver with the specified config
		/// 
		/// Host will be the current host and the url will be in the form "shm://[path of directory]'
		/// </summary>
		/// <param name="name">
		///            The name of the driver </param>
		/// <param name="adapter">
		///            The url file name without the server section </param>
		/// <param name="readBufferSize">
		///            The buffer size in bytes </param>
		/// <param name="timeout">
		/// Handshake Timeout in milliseconds      </param>
		public fSharedMemoryConfig(string name, string adapter, int readBufferSize, int timeout) : this(name, adapter, readBufferSize, timeout, true)
		{
			// These assignments repeat what the chained constructor already did; the last
			// constructor in the chain is where the values really get set.
			myReadBufferSize = readBufferSize;
			myAuthTimeOut = timeout;
		}

		/// <summary>
		/// Fully featured constructor
		/// </summary>
		/// <param name="name">
		///            The name of the driver </param>
		/// <param name="adapter">
		///            The url file name without the server section </param>
		/// <param name="readBufferSize">
		///            The buffer size in bytes </param>
		/// <param name="timeout">
		/// Handshake Timeout in milliseconds      </param>
		/// <param name="autoStart">
		///           Will automatically start the driver on startup </param>
		public fSharedMemoryConfig(string name, string adapter, int readBufferSize, int timeout, bool autoStart) : this(name, "shm", adapter, readBufferSize, timeout, autoStart)
		{
			// This is the same repetition: the protocol is fixed to shm here, and the six-argument
			// constructor already stores these values.
			myReadBufferSize = readBufferSize;
			myAuthTimeOut = timeout;
		}

		/// <summary>
		/// Fully featured constructor
		/// </summary>
		/// <param name="name">
		///            The name of the driver </param>
		/// <param name="protocol">
		///           The protocol to be used </param>
		/// <param name="adapter">
		///            The url file name without the server section </param>
		/// <param name="readBufferSize">
		///            The buffer size in bytes </param>
		/// <param name="timeout">
		/// Handshake Timeout in milliseconds      </param>
		/// <param name="autoStart">
		///           Will automatically start the driver on startup </param>
		public fSharedMemoryConfig(string name, string protocol, string adapter, int readBufferSize, int timeout, bool autoStart) : base(name, protocol, adapter, readBufferSize, autoStart)
		{
			myReadBufferSize = readBufferSize;
			myAuthTimeOut = timeout;
			// Inter-realm use is always turned off for shared-memory drivers.
			allowInterRealm = false;
		}

		public string getURL()
		{
			return myProtocol + "://" + myAdapter;
		}

		public string getBaseDirectory()
		{
			return myAdapter;
		}

		public void setBaseDirectory(string directory)
		{
			// The base directory is the adapter, so changing it also changes the URL.
			this.myAdapter = directory;
		}

		public int getBufferSize()
		{
			return myReadBufferSize;
		}

		public void setBufferSize(int bufSize)
		{
			this.myReadBufferSize = bufSize;
		}

		public void setTimeout(int timeout)
		{
			this.myAuthTimeOut = timeout;
		}

		public int getTimeout()
		{
			return myAuthTimeOut;
		}

		/// <summary>
		/// Method that reads a serializeable version of itself from the provided
		/// interface.
		/// </summary>
		/// <param name="eis">
		///            The interface to read from
		/// </param>
		/// <exception cref="IOException">
		///                If a problem performing the read. </exception>
		public void readExternal(fEventInputStream eis)
		{
			// No fields of its own are serialised; the timeout is not among the values written by
			// this class.
			base.readExternal(eis);
		}

		/// <summary>
		/// Method that writes a serialized version of itself to the provided
		/// interface.
		/// </summary>
		/// <param name="eos">
		///            The interface to write to
		/// </param>
		/// <exception cref="IOException">
		///                If a problem performing the write. </exception>
		public void writeExternal(fEventOutputStream eos)
		{
			base.writeExternal(eos);
		}
	}

}
