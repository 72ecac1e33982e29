/*
 * Manages the durables of one channel by passing each request to the channel it was built with.
 * Arguments are checked for null first. Durables backed by a queue are left out of getAll and are
 * refused by get, unbind and delete with an nIllegalStateException.
 */
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
	public class nDurableManager
	{
		private nChannelImpl channel;

		internal nDurableManager(nChannelImpl channel)
		{
			this.channel = channel;
		}

		public nDurable add(nDurableAttributes durableAttributes)
		{
			if (durableAttributes == null)
			{
				throw new nIllegalArgumentException("Must supply valid durable attributes. Null values are not allowed.");
			}

			return channel.createDurable(durableAttributes, true);
		}

		public void unbind(nDurable durable)
		{
			if (durable == null)
			{
				throw new nIllegalArgumentException("Must supply a valid durable. Null value can not be unbind.");
			}

			if (durable.isQueued())
			{
				throw new nIllegalStateException(string.Format(SHARED_QUEUED_OPERATION_NOT_SUPPORTED_MSG, "Unbinding"));
			}

			channel.unbindDurable(durable);
		}

		public void delete(nDurable durable)
		{
			if (durable == null)
			{
				throw new nIllegalArgumentException("Must supply a valid durable. Null value can not be deleted.");
			}

			if (durable.isQueued())
			{
				throw new nIllegalStateException(string.Format(SHARED_QUEUED_OPERATION_NOT_SUPPORTED_MSG, "Deleting"));
			}

			// The durable is closed before the channel is asked to delete it; if close throws, no
			// delete is sent.
			durable.close();
			channel.deleteDurable(durable);
		}

		public void delete(string name)
		{
			if (name == null)
			{
				throw new nIllegalArgumentException("Must supply a valid durable name. Null value can not be deleted.");
			}
			// The lookup result goes straight to delete(nDurable), so if the name lookup yields
			// null, that overload's null check throws.
			delete(channel.getDurable(name));
		}

		public nDurable[] getAll()
		{
			List<nDurable> durables = channel.getDurables();
			// Queued durables are filtered out; for example three durables with one queued give an
			// array of two.
			return durables.Where(durable => !durable.isQueued()).ToArray();
		}

		public nDurable get(string name)
		{
			if (name == null)
			{
				throw new nIllegalArgumentException("Invalid argument supplied. Name must not be null.");
			}
			
			nDurable durable = channel.getDurable(name);
			if (durable.isQueued())
			{
				throw new nIllegalStateException(string.Format(SHARED_QUEUED_OPERATION_NOT_SUPPORTED_MSG, "Retrieving"));
			}

			return durable;
		}

		/// <summary>
		/// The {0} placeholder takes the operation, giving for example "Deleting durables with
		/// backed queue is not supported...".
		/// </summary>
		private const string SHARED_QUEUED_OPERATION_NOT_SUPPORTED_MSG = "{0} durables with backed queue is not supported. Use shared durables instead.";
	}
}
