using System;
using System.Collections;
using System.Collections.Generic;

namespace com.lanritro.foundation.configuration
{
	/// <summary>
	/// A named group of typed configuration values. A group registers itself with fConfigManager
	/// when it is made, and tells its listeners when its values change.
	/// </summary>
	public class fConfigObject
	{
		// The number types among those that fConfigManager's callers pass (Group.STRING 0,
		// INTVAL, LONGVAL); a string takes any value.
		private const int INTVAL = 1;
		private const int LONGVAL = 2;

		private readonly string myGroupName;
		private readonly bool myReadOnly;
		private readonly com.lanritro.foundation.collections.fSortedList<string, Entry> myEntries = new com.lanritro.foundation.collections.fSortedList<string, Entry>();
		private readonly List<fConfigurationListener> myListeners = new List<fConfigurationListener>();

		private class Entry
		{
			public string value;
			public string description;
			public string warning;
			public int type;
			public long min;
			public long max;
		}

		public fConfigObject(string group, string description, bool readOnly, bool global)
		{
			myGroupName = group;
			myReadOnly = readOnly;
		}

		public fConfigObject(string group, string description) : this(group, description, false, false)
		{
		}

		public string getGroupName()
		{
			return myGroupName;
		}

		public bool isReadOnly()
		{
			return myReadOnly;
		}

		public void addKeyValuePair(string key, string value, int type, long min, long max)
		{
			addKeyValuePair(key, value, null, null, type, min, max);
		}

		/// <summary>
		/// Adds a key; a value of the wrong type or out of [min, max] is refused.
		/// </summary>
		public void addKeyValuePair(string key, string value, string description, string warning, int type, long min, long max)
		{
			lock (myEntries)
			{
				if (myEntries.ContainsKey(key))
				{
					throw new fConfigException("Key : " + key + " already exists in group " + myGroupName);
				}
				Entry entry = new Entry { description = description, warning = warning, type = type, min = min, max = max };
				entry.value = check(entry, key, value);
				myEntries.Add(key, entry);
			}
		}

		/// <summary>
		/// Changes the value of a key, checked as when it was added, and passes the group to the
		/// listeners when notify is true.
		/// </summary>
		public void changeKeyValuePair(string key, string value, bool notify)
		{
			lock (myEntries)
			{
				Entry entry = myEntries.find(key);
				if (entry == null)
				{
					throw new fConfigException("Key : " + key + " does not exist in group " + myGroupName);
				}
				entry.value = check(entry, key, value);
			}
			if (notify)
			{
				update(null);
			}
		}

		private static string check(Entry entry, string key, string value)
		{
			if (entry.type == INTVAL || entry.type == LONGVAL)
			{
				long number;
				if (!long.TryParse(value, out number) || (entry.type == INTVAL && (number < int.MinValue || number > int.MaxValue)))
				{
					throw new fConfigException("Key : " + key + " value " + value + " is not a number of its type");
				}
				if (number < entry.min || number > entry.max)
				{
					throw new fConfigException("Key : " + key + " value " + value + " is outside " + entry.min + " to " + entry.max);
				}
			}
			return value;
		}

		public IEnumerator getKeys()
		{
			lock (myEntries)
			{
				return new List<string>(myEntries.Keys).GetEnumerator();
			}
		}

		public string getValue(string key)
		{
			lock (myEntries)
			{
				Entry entry = myEntries.find(key);
				return entry == null ? null : entry.value;
			}
		}

		/// <summary>
		/// Passes this group to every listener; the argument names no one to leave out when null.
		/// </summary>
		public void update(fConfigurationListener source)
		{
			fConfigurationListener[] listeners;
			lock (myListeners)
			{
				listeners = myListeners.ToArray();
			}
			foreach (fConfigurationListener listener in listeners)
			{
				if (listener != source)
				{
					listener.configure(this);
				}
			}
		}

		public void addListener(fConfigurationListener listener)
		{
			lock (myListeners)
			{
				myListeners.Add(listener);
			}
		}

		public void removeListener(fConfigurationListener listener)
		{
			lock (myListeners)
			{
				myListeners.Remove(listener);
			}
		}
	}
}
