using System;

namespace com.lanritro.foundation.drivers.configuration
{
	/// <summary>
	/// This is a configuration object for specifying NSP socket type.
	/// </summary>
	/// <seealso cref="fSocketDriver"/>
	public class fSocketConfig : fBaseDriverConfig
	{
		/// <summary>
		/// Construct a new configuration object. The configuration does not
		/// specify an adapter so will be unable to create connections.
		/// </summary>
		public fSocketConfig() : base()
		{

		}

		/// <summary>
		/// Construct a configuration object with data. The configuration
		/// object will be auto-started when added to an fDriverConfiguration
		/// object.
		/// </summary>
		/// <param name="name">The name of the driver.</param>
		/// <param name="adapter">The adapter string.</param>
		/// <param name="port">The port number.</param>
		public fSocketConfig(String name, String adapter, int port) : this(name,adapter,port,true)
		{
		}

		/// <summary>
		/// Construct a configuration object with data.
		/// </summary>
		/// <param name="name">The name of the driver.</param>
		/// <param name="adapter">The adapter string.</param>
		/// <param name="port">The port number.</param>
		/// <param name="autostart">Whether the driver should be auto-started.</param>
		public fSocketConfig(String name, String adapter, int port, Boolean autostart) : base(name,"nsp",adapter,port,autostart)
		{
		}

		/// <summary>
		/// Construct a configuration object with data.
		/// </summary>
		/// <param name="name">The name of the driver.</param>
		/// <param name="protocol">The protocol type.</param>
		/// <param name="adapter">The adapter string.</param>
		/// <param name="port">The port number.</param>
		/// <param name="autostart">Whether the driver should be auto-started.</param>
		public fSocketConfig(String name, String protocol, String adapter, int port, Boolean autostart) : base(name, protocol, adapter, port, autostart)
		{
		}

		#region fConfiguration Members

		/// <summary>
		/// Write out the configuration.
		/// </summary>
		/// <param name="eos">The EventOutputStream object.</param>
		public override void writeExternal(com.lanritro.foundation.io.fEventOutputStream eos) 
		{
			base.writeExternal(eos);
		}

		/// <summary>
		/// Read the configuration.
		/// </summary>
		/// <param name="eis">The EventInputStream object.</param>
		public override void readExternal(com.lanritro.foundation.io.fEventInputStream eis)
		{
			base.readExternal(eis);
		}

		/// <summary>
		/// Read the configuration decoding an original EventData format.
		/// </summary>
		/// <param name="eis">The EventInputStream object.</param>
		public override void readOrigExternal(com.lanritro.foundation.io.fEventInputStream eis)
		{
			base.readOrigExternal(eis);
		}

		/// <summary>
		/// Read the configuration decoding an old internal tag format.
		/// </summary>
		/// <param name="eis">The EventInputStream object.</param>
		public override void readOldExternal(com.lanritro.foundation.io.fEventInputStream eis)
		{
			base.readOldExternal(eis);
		}

		#endregion
	}
}
