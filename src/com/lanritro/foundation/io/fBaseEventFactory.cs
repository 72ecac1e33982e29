using com.lanritro.foundation.fbase;
using com.lanritro.foundation.security;


namespace com.lanritro.foundation.io {
	public abstract class fBaseEventFactory {
		public const int OOB_MULTIPLEX_REQUEST = 120;
		public const int OOB_MULTICAST_REQUEST = 121;
		
		public const int OOB_MULTICAST_MARKER = 8;
		
		/// <summary>
		/// Must map the event to the id that read expects, since write puts this id ahead of the
		/// event body.
		/// </summary>
		public abstract int getEventId(fBaseEvent evt);
		public abstract fBaseEvent getEvent(int id);
		public abstract fBaseEvent read(fConnection con, fOutOfBandEventHandler [] myOOBHandlers);
		public abstract bool isMulticastEnabled();
		
		/// <summary>
		/// Return the KeepAlive event from the driver. Typically equates to a fHeartBeatEvent but the call
		/// is not available from the fDriver interface so we add it here. The method is implemented differently
		/// in the streamlined protocol event factory.
		/// </summary>
		/// <returns></returns>
		public virtual fBaseEvent getKeepAlive() {
			// The base has no keep-alive event; null is returned unless a subclass overrides this.
			return null;
		}

		/// <summary>
		/// Subclasses that need the connection override this; the default ignores it.
		/// </summary>
		public virtual fBaseEvent getKeepAlive(fConnection con) {
			return getKeepAlive();
		}
		
		
		// Protected constructor to ensure base class cannot be insantiated
		protected fBaseEventFactory () {}
		
		/// <summary>
		/// Write the event to the stream and return the event type written.
		/// </summary>
		/// <param name="evt"></param>
		/// <param name="stream"></param>
		/// <returns></returns>
		public int write(fBaseEvent evt, fEventOutputStream stream) {
			// Format on the stream: the int type id first, then the event's own externalised
			// fields.
			int type = getEventId(evt);
			stream.writeInt(type);
			evt.writeExternal(stream);
			return type;
		}
	
	}
	
}
