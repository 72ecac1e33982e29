/*
 * Turns a server-side named object into the matching client durable, bound to the given channel.
 */
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
	internal class nDurableConverter
	{

		public nDurableConverter()
		{
		}

		internal static nDurable getDurable(nChannelImpl channel, nNamedObject namedObject)
		{
			// Shared is tested before serial, so an object flagged as both becomes a shared
			// durable; only these two kinds take length and selector, and everything else becomes
			// exclusive.
			if (namedObject.isShared())
				return new nSharedDurable(channel, namedObject.getName(), namedObject.getId(), namedObject.getEID(), namedObject.isPersistent(), namedObject.isClusterWide(), namedObject.getLength(), namedObject.getSelector());
			else if (namedObject.isSerial())
				return new nSerialDurable(channel, namedObject.getName(), namedObject.getId(), namedObject.getEID(), namedObject.isPersistent(), namedObject.isClusterWide(), namedObject.getLength(), namedObject.getSelector());
				 
			return new nExclusiveDurable(channel, namedObject.getName(), namedObject.getId(), namedObject.getEID(), namedObject.isPersistent(), namedObject.isClusterWide());
		}
	}
}
