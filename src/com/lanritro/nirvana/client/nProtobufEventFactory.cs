namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Builds protobuf events with the TTL and persistence set in one call.
	/// </summary>
	public class nProtobufEventFactory
	{
		/// <summary>
		/// create a message event to be published/replied that contains a protobuf serialized object
		/// </summary>
		/// <param name="type">protobuf message filename *.proto</param>
		/// <param name="data">protobuf serialized data</param>
		/// <param name="TTL">the events life span</param>
		/// <param name="isPersistent">if the event is persistent, true for enabling guaranteed delivery <br></param>
		/// <returns>pre-made message event</returns>
		public static nProtobufEvent create(string type, byte[] data, long TTL, bool isPersistent)
		{
			return create(null, data, type, TTL, isPersistent);
		}


		/// <summary>
		/// create a message event to be published/replied that contains a compressed standard event
		/// </summary>
		/// <param name="tag">the events tag for filtering/selecting</param>
		/// <param name="data">protobuf serialized data</param>
		/// <param name="type">protobuf message filename *.proto</param>
		/// <param name="TTL">the events life span</param>
		/// <param name="isPersistent">if the event is persistent, true for enabling guaranteed delivery <br></param>
		/// <returns>pre-made message event</returns>
		public static nProtobufEvent create(string tag, byte[] data, string type, long TTL, bool isPersistent)
		{
			// A null tag selects the constructor without a tag, which avoids encoding null.
			nProtobufEvent e = tag == null ? new nProtobufEvent(data, type) : new nProtobufEvent(tag, data, type);
			e.setTTL(TTL);
			e.setPersistant(isPersistent);
			return e;
		}

		/// <summary>
		/// create a message event to be published/replied that contains a compressed standard event
		/// </summary>
		/// <param name="tag">the events tag for filtering/selecting</param>
		/// <param name="data">protobuf serialized data</param>
		/// <param name="type">protobuf message filename {proto_name}_{descriptor}.desc</param>
		/// <param name="TTL">the events life span</param>
		/// <param name="isPersistent">if the event is persistent, true for enabling guaranteed delivery <br></param>
		/// <returns>pre-made message event</returns>
		internal static nProtobufEvent create(byte[] tag, byte[] data, byte[] type, long TTL, bool isPersistent)
		{
			nProtobufEvent e = new nProtobufEvent(tag, data, type);
			e.setTTL(TTL);
			e.setPersistant(isPersistent);
			return e;
		}
	}
}
