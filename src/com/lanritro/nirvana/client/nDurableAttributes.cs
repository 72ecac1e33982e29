/*
 * Holds the settings for one durable subscription: its type, name, selector, start event id and
 * two older flags. The static create method checks the name and then picks the class by type, so
 * Shared and Serial get their own subclasses and Named gets this base class. Selector access
 * depends on the type: for a Named durable the getter returns null and the setter throws. A new
 * instance starts with the default start id, with persistent set to true and clustered set to
 * false.
 */
using System;

namespace com.lanritro.nirvana.client
{

	public class nDurableAttributes
	{
		public enum nDurableType {Shared, Named, Serial}

		private const long DEFAULT_START_EID = -2L;

		private nDurableType type;
		private string name;
		private string selector;
		private long startEid;
		private bool clustered;
		private bool persistent;

		/// <summary>
		/// A null name or one made only of spaces is rejected before any object is built; for
		/// example "  " trims to "" and throws.
		/// </summary>
		public static nDurableAttributes create(nDurableType type, string name)
		{
			if (name == null || name.Trim().Equals(""))
			{
				throw new nIllegalArgumentException("Durable name is invalid. Null values or empty names are not allowed.");
			}

			// Shared and Serial each map to their own subclass; any other value, Named included,
			// falls through to the base class.
			if (nDurableType.Shared.Equals(type))
			{
				return new nSharedDurableAttributes(type, name);
			}
			else if (nDurableType.Serial.Equals(type))
			{
				return new nSerialDurableAttributes(type, name);
			}
			else
			{
				return new nDurableAttributes(type, name);
			}
		}

		/// <summary>
		/// Internal, so outside callers must go through create and its name check.
		/// </summary>
		internal nDurableAttributes(nDurableType type, string name)
		{
			this.type = type;
			this.name = name;
			this.startEid = DEFAULT_START_EID;
			this.persistent = true;
			this.clustered = false;
		}

		public string getSelector()
		{
			// Only Shared and Serial durables carry a selector, so the check here matches the one
			// in setSelector.
			bool selectorSupportedType = nDurableType.Shared.Equals(type) || nDurableType.Serial.Equals(type);
			if (!selectorSupportedType)
			{
				return null;
			}
			return selector;
		}

		public void setSelector(string selector)
		{
			if (!nDurableType.Shared.Equals(type) && !nDurableType.Serial.Equals(type))
			{
				throw new nIllegalArgumentException("Selector is not supported for non-shared durable types.");
			}
			this.selector = selector;
		}

		public long getStartEid()
		{
			return startEid;
		}

		/// <summary>
		/// Any long is stored without a range check.
		/// </summary>
		public void setStartEid(long startEid)
		{
			this.startEid = startEid;
		}


		[Obsolete("The persistent flag is deprecated since 10.5. Persistence of the durable will be defined by the persistence support of the parent channel")]
		public bool isPersistent()
		{
			return persistent;
		}

		[Obsolete("The persistent flag is deprecated since 10.5. Persistence of the durable will be defined by the persistence support of the parent channel")]
		public virtual void setPersistent(bool persistent)
		{
			this.persistent = persistent;
		}

		[Obsolete("The cluster-wide flag is deprecated since 10.5. The durable will be treated as cluster-wide if its parent channel is a cluster-wide one.")]
		public bool isClustered()
		{
			return clustered;
		}

		[Obsolete("The cluster-wide flag is deprecated since 10.5. The durable will be treated as cluster-wide if its parent channel is a cluster-wide one.")]
		public void setClustered(bool clustered)
		{
			this.clustered = clustered;
		}

		public string getName()
		{
			return name;
		}

		public nDurableType getType()
		{
			return type;
		}
	}
}
