using System;
using com.lanritro.nirvana.nbase;
namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Factory for construcing consume events useful when publishing events as well
	/// </summary>
    public class nConsumeEventFactory
	{
		/// <summary>
		/// Creates an nConsumeEvent
		/// <para>
		/// Remember to keep your tag array to a minimum due to it being used
		/// when matching.
		/// </para>
		/// </summary>
		/// <param name="tag">The tag for the event, this will be used by filters to match events.</param>
		/// <param name="data">The event payload</param>
		/// <param name="TTL">Time To Live in milliseconds, 0 implies forever</param>
		/// <param name="isPersistent">Whether the event should be persisted to disk for recovery if the server restarts</param>
		/// <returns>The generated event</returns>
        public static nConsumeEvent create(byte[] tag, byte[] data, long TTL, Boolean isPersistent){
            // Each overload builds the event and then applies TTL and persistence, so these two
            // settings always override anything the constructor set.
            nConsumeEvent res = new nConsumeEvent(tag, data);
            // A TTL of 0 means the event never expires; the value is in milliseconds.
            res.setTTL(TTL);
            // Persistence decides whether the server keeps the event on disk across a restart.
            res.setPersistant(isPersistent);
            return res;
        }
		
		/// <summary>
		/// Creates an nConsumeEvent
		/// <para>
		/// Remember to keep your tag array to a minimum due to it being used
		/// when matching.
		/// </para>
		/// </summary>
		/// <param name="tag">The tag for the event, this will be used by filters to match events.</param>
		/// <param name="data">The event payload</param>
		/// <param name="TTL">Time To Live in milliseconds, 0 implies forever</param>
		/// <param name="isPersistent">Whether the event should be persisted to disk for recovery if the server restarts</param>
		/// <returns>The generated event</returns>
        public static nConsumeEvent create(string tag, byte[] data, long TTL, Boolean isPersistent){
            nConsumeEvent res = new nConsumeEvent(tag, data);
            res.setTTL(TTL);
            res.setPersistant(isPersistent);
            return res;
        }
        
		/// <summary>
		/// Creates an nConsumeEvent
		/// <para>
		/// Remember to keep your tag array to a minimum due to it being used
		/// when matching.
		/// </para>
		/// </summary>
		/// <param name="tag">The tag for the event, this will be used by filters to match events.</param>
        /// <param name="props">
		/// The event properties, these will be added to any already in the event. The
		/// keys should not be null; they should also be valid Objects -- this is not
		/// checked -- an invalid Object will cause subscribers using selectors to
		/// fail. Invalid types are Collection types.
		/// </param>
		/// <param name="data">The event payload</param>
		/// <param name="TTL">Time To Live in milliseconds, 0 implies forever</param>
		/// <param name="isPersistent">Whether the event should be persisted to disk for recovery if the server restarts</param>
		public static nConsumeEvent create(string tag, nEventProperties props, byte[] data, long TTL, Boolean isPersistent){
            // The given properties are merged into the event; their keys and values are not
            // checked here.
            nConsumeEvent res = new nConsumeEvent(tag, props, data);
            res.setTTL(TTL);
            res.setPersistant(isPersistent);
            return res;
        }
		
		/// <summary>
		/// Creates an nConsumeEvent
		/// <para>
		/// Remember to keep your tag array to a minimum due to it being used
		/// when matching.
		/// </para>
		/// </summary>
		/// <param name="tag">The tag for the event, this will be used by filters to match events.</param>
		/// <param name="props">
		/// The event properties, these will be added to any already in the event. The
		/// keys should not be null; they should also be valid Objects -- this is not
		/// checked -- an invalid Object will cause subscribers using selectors to
		/// fail. Invalid types are Collection types.
		/// </param>
		/// <param name="data">The event payload</param>
		/// <param name="TTL">Time To Live in milliseconds, 0 implies forever</param>
		/// <param name="isPersistent">Whether the event should be persisted to disk for recovery if the server restarts</param>
		/// <returns>The generated event</returns>
        public static nConsumeEvent create(byte[] tag, nEventProperties props, byte[] data, long TTL, Boolean isPersistent){
            nConsumeEvent res = new nConsumeEvent(tag, props, data);
            res.setTTL(TTL);
            res.setPersistant(isPersistent);
            return res;
        }
		
		/// <summary>
		/// Creates an nConsumeEvent
		/// <para>
		/// Remember to keep data and tag arrays to the minimum due to their being used
		/// when matching.
		/// </para>
		/// </summary>
		/// <param name="props">
		/// The event properties, these will be added to any already in the event. The
		/// keys should not be null; they should also be valid Objects -- this is not
		/// checked -- an invalid Object will cause subscribers using selectors to
		/// fail. Invalid types are Collection types.
		/// </param>
		/// <param name="data">The event payload</param>
		/// <param name="TTL">Time To Live in milliseconds, 0 implies forever</param>
		/// <param name="isPersistent">Whether the event should be persisted to disk for recovery if the server restarts</param>
		/// <returns>The generated event</returns>
        public static nConsumeEvent create(nEventProperties props, byte[] data, long TTL, Boolean isPersistent){
            // This overload has no tag, so filters can match only on the properties.
            nConsumeEvent res = new nConsumeEvent(props, data);
            res.setTTL(TTL);
            res.setPersistant(isPersistent);
            return res;
        }
		
		/// <summary>
		/// Creates an nConsumeEvent
		/// <para>
		/// Remember to keep data and tag arrays to the minimum due to their being used
		/// when matching.
		/// </para>
		/// </summary>
		/// <param name="props">
		/// The event properties, these will be added to any already in the event. The
		/// keys should not be null; they should also be valid Objects -- this is not
		/// checked -- an invalid Object will cause subscribers using selectors to
		/// fail. Invalid types are Collection types.
		/// </param>
		/// <param name="tag">The tag for the event, this will be used by filters to match events.</param>
		/// <param name="TTL">Time To Live in milliseconds, 0 implies forever</param>
		/// <param name="isPersistent">Whether the event should be persisted to disk for recovery if the server restarts</param>
		/// <returns>The generated event</returns>
        public static nConsumeEvent create(nEventProperties props, string tag, long TTL, Boolean isPersistent){
            // The argument order here is props then tag, unlike the overloads that take a byte
            // payload, so there is no data payload.
            nConsumeEvent res = new nConsumeEvent(props, tag);
            res.setTTL(TTL);
            res.setPersistant(isPersistent);
            return res;
        }

    }
}
