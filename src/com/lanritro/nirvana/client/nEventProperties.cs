/*
 * Wraps an fEventDictionary so that named attributes, nested property sets and arrays of them can
 * be stored and read through typed put and get overloads. Each put first tells the optional
 * registered listener the key, the new value and the value already stored under that key, and only
 * then writes to the dictionary. Nested values are stored as the inner dictionary of each
 * nEventProperties. get(string) wraps such values in new nEventProperties objects on the way out.
 * nEventPropertiesIterator copies a sorted key/value list into an array of DictionaryEntry and
 * walks it by index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// The Event Properties object allows users to associate additional named attributes with a specific event. These additional attributes can be added to events when they are published 
    /// (nChannel.publish(nInterestEvent nev, nEventProperties attributes)) and sent to a consumer along with the message. Subscribers can then use those additional attributes for local client side filtering to coalesce or 
    /// modify messages after they are received on the client. nEventProperties feature the ability to send string, long and int values. Please see the Event Properties section of the Java Client API documentation for full description and examples.
	/// </summary>
	public class nEventProperties
	{
		/// <summary>
		/// Mode codes for nEventPropertiesIterator; getEntrySet passes SET as the iterator's type.
		/// </summary>
		internal const int KEY = 0;
		internal const int VAL = 1;
		internal const int SET = 2;
		
		/// <summary>
		/// Backing store that every accessor delegates to; the non-copying constructors and
		/// setBaseDictionary can make several instances point at the same object.
		/// </summary>
		internal fEventDictionary myDictionary;
		/// <summary> USED FOR EXTERNAL TESTERS</summary>
		internal nEventPropertyChangeListener myListener;
		
		public nEventProperties()
		{
			myDictionary = new fEventDictionary();
		}
		
		/// <summary>
		/// Makes a new dictionary and copies ed's entries into it, so this instance never holds
		/// ed's dictionary object itself.
		/// </summary>
		public nEventProperties(nEventProperties ed)
		{
			myDictionary = new fEventDictionary();
			myDictionary.copy(ed.myDictionary);
		}

		/// <summary>
		/// With copyNew false the two instances share one dictionary object, so a put through
		/// either is visible through both; with true the flag is also passed on to copy.
		/// </summary>
		public nEventProperties(nEventProperties ed, bool copyNew)
		{
			if (copyNew)
			{
				myDictionary = new fEventDictionary();
				myDictionary.copy(ed.myDictionary, copyNew);
			}
			else
			{
				myDictionary = ed.myDictionary;
			}
		}

		/// <summary>
		/// The dictionary is built by parsing the given serialized text.
		/// </summary>
		public nEventProperties(String serializedString)
		{
			myDictionary = new fEventDictionary(serializedString);
		}
		
		/// <summary>
		/// Wraps an existing dictionary without copying it.
		/// </summary>
		internal nEventProperties(fEventDictionary ed)
		{
			myDictionary = ed;
		}
		
		public bool containsKey(String key)
		{
			return myDictionary.containsKey(key);
		}
		
		/// <summary>
		/// The listener's deleted callback runs whether or not the key was present.
		/// </summary>
		public void remove(String key)
		{
			myDictionary.remove(key);
			if (myListener != null)
				myListener.deleted(key);
		}
		
		/// <summary>
		/// Unlike the put overloads, merge and copy write to the dictionary without notifying
		/// myListener.
		/// </summary>
		public void merge(nEventProperties props, bool overwrite)
		{
			myDictionary.merge(props.myDictionary, overwrite);
		}
		
		public void copy(nEventProperties p_dictionary)
		{
			myDictionary.copy(p_dictionary.myDictionary);
		}
		
		public IEnumerator<string> getKeys()
		{
			return myDictionary.getKeyIterator();
		}

        /// <summary>
        /// Returns the same key iterator as getKeys.
        /// </summary>
        public IEnumerator<string> getKeysAsStrings()
        {
            return myDictionary.getKeyIterator();
        }
		
		public IEnumerator<object> getValues()
		{
			return myDictionary.getValueIterator();
		}
		
		/// <summary>
		/// The entries are copied into the iterator when it is built, so later puts do not show up
		/// in an iterator that already exists.
		/// </summary>
		public nEventPropertiesIterator getEntrySet()
		{
			return new nEventPropertiesIterator(myDictionary.getEntrySet(), SET);
		}

		/// <summary>
		/// Get the type of the object for a selector key
		/// </summary>
		/// <param name="key">selector key</param>
		/// <returns></returns>
		public String getClass(String key)
		{
			return myDictionary.getClass(key);
		}
		
		public object get(String key)
		{
			// The cast selects the object overload; without it this call would resolve to this
			// same method and recurse without end.
			object rvalue = get((System.Object) key);
			// A nested dictionary is fetched again with getDictionary and wrapped in a fresh
			// nEventProperties, so callers get the public type instead of the internal one.
			if (rvalue is fEventDictionary)
			{
				var dict = new nEventProperties();
				dict.myDictionary = myDictionary.getDictionary(key);
				return dict;
			}
			// Each element of a nested array is wrapped separately, so three stored dictionaries
			// come back as an array of three nEventProperties.
			if (rvalue is fEventDictionary[])
			{
				fEventDictionary[] ed_array = myDictionary.getDictionaryArray(key);
				var ed_array_int = new nEventProperties[ed_array.Length];
				for (int i = 0; i < ed_array_int.Length; i++)
				{
					ed_array_int[i] = new nEventProperties();
					ed_array_int[i].myDictionary = ed_array[i];
				}
				return ed_array_int;
			}
			return rvalue;
		}
		
		/// <summary>
		/// Any key that is not a string yields null; an int key of 5, for example, returns null
		/// without touching the dictionary.
		/// </summary>
		public object get(System.Object key)
		{
			if (key is System.String)
				return myDictionary.get((System.String) key);
			return null;
		}
		
		/// <summary>
		/// The listener receives the nEventProperties argument, but the dictionary stores only its
		/// inner fEventDictionary; the old value passed along is the raw dictionary value.
		/// </summary>
		public void  put(String key, nEventProperties value)
		{
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, value.myDictionary);
		}
		
		public void  put(String key, nEventProperties[] value)
		{
			// A null element throws NullReferenceException here, before the listener or the
			// dictionary is touched.
			var foo = new fEventDictionary[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				foo[i] = value[i].myDictionary;
			}
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, foo);
		}
		
		/// <summary>
		/// Never returns null: a missing key gives a new empty nEventProperties, while
		/// getDictionaryArray returns null for a missing key.
		/// </summary>
		public nEventProperties getDictionary(String key)
		{
			var ed = new nEventProperties();
			fEventDictionary foo = myDictionary.getDictionary(key);
			if (foo != null)
				ed.myDictionary = foo;
			return ed;
		}
		
		public nEventProperties[] getDictionaryArray(String key)
		{
			fEventDictionary[] foo = myDictionary.getDictionaryArray(key);
			if (foo == null)
				return null;
			var ed_array = new nEventProperties[foo.Length];
			for (int i = 0; i < ed_array.Length; i++)
			{
				ed_array[i] = new nEventProperties();
				ed_array[i].myDictionary = foo[i];
			}
			return ed_array;
		}
		
		public int getSize()
		{
			return myDictionary.getSize();
		}
		
		/// <summary>
		/// Like the other scalar and array overloads below, it looks up the previous value only
		/// when a listener is registered, and notifies before writing.
		/// </summary>
		public void put(String key, String value)
		{
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, value);
		}
		
		public void put(String key, String[] value)
		{
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, value);
		}
		
		public void put(String key, short s)
		{
			if (myListener != null)
				myListener.added(key, s, myDictionary.get(key));
			myDictionary.put(key, s);
		}
		
		public void put(String key, short[] s)
		{
			if (myListener != null)
				myListener.added(key, s, myDictionary.get(key));
			myDictionary.put(key, s);
		}
		
		public void put(String key, byte b)
		{
			if (myListener != null)
				myListener.added(key, b, myDictionary.get(key));
			myDictionary.put(key, b);
		}
		
		public void put(String key, byte[] b)
		{
			if (myListener != null)
				myListener.added(key, b, myDictionary.get(key));
			myDictionary.put(key, b);
		}
		
		public byte getByte(String key)
		{
			return myDictionary.getByte(key);
		}

		public byte[] getByteArray(String key)
		{
			return myDictionary.getByteArray(key);
		}

		public short getShort(String key)
		{
			return myDictionary.getShort(key);
		}

		public short[] getShortArray(String key)
		{
			return myDictionary.getShortArray(key);
		}
		
		public void put(String key, char c)
		{
			if (myListener != null)
				myListener.added(key, c, myDictionary.get(key));
			myDictionary.put(key, c);
		}
		
		public void put(String key, char[] c)
		{
			if (myListener != null)
				myListener.added(key, c, myDictionary.get(key));
			myDictionary.put(key, c);
		}
		
		public char getChar(String key)
		{
			return myDictionary.getChar(key);
		}
		
		public char[] getCharArray(String key)
		{
			return myDictionary.getCharArray(key);
		}

		public void put(String key, bool value)
		{
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, value);
		}

		public void put(String key, bool[] value)
		{
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, value);
		}
		
		public void put(String key, int value)
		{
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, value);
		}
		
		public void put(String key, int[] value)
		{
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, value);
		}
		
		public int getInt(String key)
		{
			return myDictionary.getInt(key);
		}

        public int[] getIntArray(String key)
		{
			return myDictionary.getIntArray(key);
		}


		public void put(String key, long value)
		{
			if (myListener != null)
			{
				myListener.added(key, value, myDictionary.get(key));
			}
			myDictionary.put(key, value);
		}
		
		public void put(String key, long[] value)
		{
			if (myListener != null)
				myListener.added(key, value, myDictionary.get(key));
			myDictionary.put(key, value);
		}

        public void put(String key, float value)
        {
            if (myListener != null)
            {
                myListener.added(key, value, myDictionary.get(key));
            }
            myDictionary.put(key, value);
        }

        public void put(String key, float[] value)
        {
            if (myListener != null)
                myListener.added(key, value, myDictionary.get(key));
            myDictionary.put(key, value);
        }
		
		public float getFloat(String key)
        {
			return myDictionary.getFloat(key);
        }

        public float[] getFloatArray(String key)
        {
			return myDictionary.getFloatArray(key);
		}

        public void put(String key, double value)
        {
            if (myListener != null)
            {
                myListener.added(key, value, myDictionary.get(key));
            }
            myDictionary.put(key, value);
        }

        public void put(String key, double[] value)
        {
            if (myListener != null)
                myListener.added(key, value, myDictionary.get(key));
            myDictionary.put(key, value);
        }

		public String getString(String key)
		{
			return myDictionary.getString(key);
		}
		
		public String[] getStringArray(String key)
		{
			// This getter alone guards against a missing backing dictionary, which only the
			// internal constructor or setBaseDictionary could leave null.
			if (myDictionary == null)
				return null;
			return myDictionary.getStringArray(key);
		}
		
		public long getLong(String key)
		{
			return myDictionary.getLong(key);
		}
		
		public long[] getLongArray(String key)
		{
			return myDictionary.getLongArray(key);
		}
		
		public bool getBoolean(String key)
		{
			return myDictionary.getBoolean(key);
		}
		
		public bool[] getBooleanArray(String key)
		{
			return myDictionary.getBooleanArray(key);
		}

        public double getDouble(String key)
        {
            return myDictionary.getDouble(key);
        }

        public double[] getDoubleArray(String key)
        {
            return myDictionary.getDoubleArray(key);
        }
		
		public bool isValid()
		{
			return myDictionary.isValid();
		}
		
		/// <summary>
		/// Shares prop's dictionary instead of copying it; the current listener stays registered.
		/// </summary>
		internal void setBaseDictionary(nEventProperties prop)
		{
			this.myDictionary = prop.myDictionary;
		}
		
		/// <summary>
		/// Overrides Object.ToString, so callers such as string concatenation reach it.
		/// </summary>
		public override String ToString()
		{
			// Builds one "key:value " chunk per flat entry, so keys a=5 and b=x give "a:5 b:x ".
			var rValue = new StringBuilder();
			IEnumerator<string> keys = getKeys();
			while (keys.MoveNext())
			{
                object key = keys.Current;
				// key is typed object here, so this calls get(object), which returns the
				// dictionary's value without the wrapping that get(string) does.
				var value = get(key);
				if (value is nEventProperties)
				{
					rValue.Append("[" + value + "]");
				}
				else if (value is nEventProperties[])
				{
					var incrValue = (nEventProperties[]) value;
					for (int i = 0; i < incrValue.Length; i++)
					{
						rValue.Append(i + "[ " + i + " " + value + "]");
					}
				}
				else
				{
					rValue.Append(key + ":" + get(key) + " ");
				}
			}
			return rValue.ToString();
		}
		
		/// <summary>
		/// Register the listener for events of this instance
		/// </summary>
		/// <param name="updateListener"></param>
		internal void  registerListener(nEventPropertyChangeListener updateListener)
		{
			// Only one listener is kept: registering replaces any earlier one, and passing null
			// turns notifications off.
			myListener = (updateListener);
		}
		
		internal object getBaseDictionary()
		{
			return myDictionary;
		}
	} // end class nEventProperties

	/// <summary>
	/// Read-only enumerator over a snapshot of entries; Current, Key and Value throw until MoveNext
	/// has returned true once.
	/// </summary>
	public sealed class nEventPropertiesIterator: System.Collections.IDictionaryEnumerator
	{
	    protected const int KEY = 0;
	    protected const int VAL = 1;
	    protected const int SET = 2;
	    private readonly System.Collections.DictionaryEntry[] items;
	    /// <summary>
	    /// -1 means the enumerator is before the first entry, which is also the state Reset
	    /// restores.
	    /// </summary>
	    private int index = -1;
	    protected int type;

	    internal nEventPropertiesIterator(com.lanritro.foundation.collections.fSortedList<string, object> list,int _type)
	    {
	        items = new System.Collections.DictionaryEntry[list.Count];
	        int idx=0;
	        foreach (var pair in list)
	        {
	            // Array elements of a struct type are changed in place, so setting Key and Value
	            // on items[idx] fills the stored entry directly.
	            items[idx].Key = pair.Key;
	            items[idx].Value = pair.Value;
	            ++idx;
	        }
	        type = _type;
	    }

	    /// <summary>
	    /// Returns the DictionaryEntry boxed as object; Entry unboxes it again.
	    /// </summary>
	    public object Current
	    {
	        get
	        {
	            this.ValidateIndex();
	            return items[index];
	        }
	    }

	    public System.Collections.DictionaryEntry Entry
	    {
	        get
	        {
	            return (System.Collections.DictionaryEntry)this.Current;
	        }
	    }

	    public object Key
	    {
	        get
	        {
	            this.ValidateIndex();
	            return items[index].Key;
	        }
	    }

	    public object Value
	    {
	        get
	        {
	            this.ValidateIndex();
	            return items[index].Value;
	        }
	    }

	    /// <summary>
	    /// With two items, index goes from -1 to 0 to 1 and then MoveNext returns false, leaving
	    /// index at 1, so Current still yields the last entry. With no items, the first call
	    /// returns false at once.
	    /// </summary>
	    public bool MoveNext()
	    {
	        if (index < items.Length - 1)
	        {
	            ++index;
	            return true;
	        }
	        return false;
	    }

	    public void Reset()
	    {
	        this.index = -1;
	    }

	    private void ValidateIndex()
	    {
	        // Covers both before the first MoveNext (index -1) and an index past the end.
	        if (index < 0 || index >= items.Length)
	        {
	            throw new System.InvalidOperationException("Enumerator is before or after the collection.");
	        }
	    }
	}

	/// <summary>Used when a method doesn't receive valid arguments</summary>
	public class nIllegalArgumentException:nBaseClientException
	{
	    public nIllegalArgumentException(string msg)
	        : base(msg)
	    {
	    }
	}
}
