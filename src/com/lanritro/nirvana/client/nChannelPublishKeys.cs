using System;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Represents a publisher Identifier on a channel
	/// Channels with millions of messages in them may be able to benefit from publisher keys 
	/// if the subscriber can perform sequence number checking.
	/// </summary>

	public class nChannelPublishKeys
	{
		
		private string myName;
		private int myDepth = -2;

		/// <summary>
		/// Sets the name and client depth of the client defined channel publish keys. If depth is set to 1 the system will not serialize the event
		/// </summary>
		/// <param name="name">Arbitrary name of published keys, unique to the ch</param>
		/// <param name="depth">The total number of publish keys sent to the server with the event. 
		/// Publish keys are sent by realm on the server therefore using a depth of 2 or greater will send the event to 
		/// that number of realms in the cluster.  Setting depth to 1 will send the event to one realm but will not serialize publishes on that channel.</param>
		public nChannelPublishKeys(string name, int depth)
		{
			// The name must be non-null, must not be the single character U+0000, must not be
			// empty and must contain no space; these checks run in that order.
			if (name == null)
			{
				throw new nIllegalArgumentException("Cannot pass null string");
			}
			if (name.Equals("\x0000"))
			{
				throw new nIllegalArgumentException("Cannot pass unicode zero");
			}
			if ("".Equals(name))
			{
				throw new nIllegalArgumentException("Empty name passed");
			}
			if (name.IndexOf(" ") != - 1)
			{
				throw new nIllegalArgumentException("Illegal space character found in name");
			}
			// Depth must be at least 1; with depth 1, publishes on the channel are not serialized.
			if (depth < 1)
			{
				throw new nIllegalArgumentException("depth less than 1");
			}
			myName = name;
			myDepth = depth;
		}

		/// <summary>
		/// Returns the name of the publisher
		/// </summary>
		/// <returns>Name of the publisher client</returns>
		public string getName()
		{
			return myName;
		}

		/// <summary>
		/// Returns depth of the publisher on the channel
		/// </summary>
		/// <returns>Depth of the publisher client</returns>
		public int getDepth()
		{
			return myDepth;
		}

        /// <summary>
        /// Defuault no-arg constructor
        /// </summary>
        protected nChannelPublishKeys()
        {
        }
    }
}
