/*
 * Holds a string-keyed map of typed values and moves it to and from a binary stream or a
 * line-based text form; the values can be strings, numbers, booleans, chars, bytes, nested
 * dictionaries and arrays of these. All typed put overloads go through putObjectInHash, and the
 * typed getters go through getObjectFromHash. When a key is present but holds null,
 * getObjectFromHash asks an optional missing-key handler. writeExternal writes an entry count and
 * then, through writeItem and writeArray, each key followed by a one-byte type tag and its
 * payload; readExternal and readArray read the same layout back, recursing for nested
 * dictionaries. The string constructor instead parses newline-separated key/value lines split on a
 * shared delimiter and stores every value as a string.
 */
using System;
using System.Text;
using System.Collections.Generic;
using com.lanritro.foundation.io;
using com.lanritro.foundation.collections;
using System.Collections;

namespace com.lanritro.foundation.fbase
{
	/// <summary>
	/// isValid reports whether construction or text parsing succeeded; the no-argument constructor
	/// and both copy methods always mark the dictionary valid.
	/// </summary>
	public class fEventDictionary:fBaseTransportObject
	{
		
		/// <summary>
		/// Shared UTF-8 encoder for keys and scalar string values on the wire, and for turning
		/// byte[] keys into the string keys kept in myHash, so a byte[] key and its decoded string
		/// address the same entry.
		/// </summary>
		private static readonly UTF8Encoding encoding = new UTF8Encoding();
		/// <summary>
		/// Type tags written before each value: scalars use 0 to 9 and 100 marks an array, whose
		/// element tag reuses the scalar codes. writeItem and writeArray must agree with
		/// readExternal and readArray on these numbers, and changing one stops earlier streams from
		/// reading back.
		/// </summary>
		private const byte c_Array = 100;
		private const byte c_Boolean = 3;
		private const byte c_Byte = 7;
		private const byte c_Char = 6;
		private const byte c_Dictionary = 9;
		private const byte c_Double = 2;
		private const byte c_Float = 5;
		private const byte c_Integer = 4;
		private const byte c_Long = 1;
		private const byte c_Short = 8;
		private const byte c_String = 0;
		/// <summary>
		/// Static, so this flag is shared by every instance in the process; in this class it is
		/// only read and set through useStringEncoding and setStringEncoding.
		/// </summary>
		private static bool sUseStringConversion = false;
		/// <summary>
		/// Separator between key and value, used by ToString when rendering and by extractKeyPair
		/// when parsing, so both sides depend on this one text.
		/// </summary>
		private static String sMyDelimiter = "<delimiter>";
		private bool isValidDictionary = false;
		/// <summary>
		/// Defaults to on and, in this class, is only read and set through isEnableCaching and
		/// setEnableCaching.
		/// </summary>
		private bool enableCaching = true;
		/// <summary>
		/// Holds the last string key looked up or removed; every lookup overwrites it and the
		/// byte[] lookup sets it to null.
		/// </summary>
		private string myLookup = "";
		protected fSortedList<String, Object> myHash;
		/// <summary>
		/// Optional fallback asked for a value only when a key is present but holds null; absent
		/// keys never reach it.
		/// </summary>
		protected fMissingKeyHandler myMissingHandler = null;
		/// <summary>
		/// Pushed onto nested dictionaries and dictionary arrays before they are written, so one
		/// setting governs a whole tree.
		/// </summary>
		private bool mySortOnWrite = false;

		public fEventDictionary()
		{
			myHash = new fSortedList<String, Object>();
			isValidDictionary = true;
		}

		/// <summary>
		/// Only text containing the marker EventDictionaryFlag is parsed; any other input yields an
		/// empty dictionary with isValid false, and a null argument throws at IndexOf.
		/// </summary>
		public fEventDictionary(string serialized)
		{
			if (serialized.IndexOf("EventDictionaryFlag") != -1)
			{
				myHash = new fSortedList<String, Object>();
				isValidDictionary = true;
				deserialize(serialized);
			}
			else
			{
				myHash = new fSortedList<String, Object>();
				isValidDictionary = false;
			}
		}

		public static bool useStringEncoding()
		{
			return sUseStringConversion;
		}

		public static void setStringEncoding(bool flag)
		{
			sUseStringConversion = flag;
		}

		public void setMissingKeyHandler(fMissingKeyHandler handler)
		{
			myMissingHandler = handler;
		}

		public bool hasMissingKeyHandler()
		{
			return (myMissingHandler != null);
		}

		public void setSortOnWrite(bool flag)
		{
			mySortOnWrite = flag;
		}

		public bool getSortOnWrite()
		{
			return mySortOnWrite;
		}

		/// <summary>
		/// A key that exists but holds null counts as absent unless the missing-key handler returns
		/// a non-null value for it.
		/// </summary>
		public bool containsKey(string key)
		{
			return (getObjectFromHash(key) != null);
		}

		public void remove(string key)
		{
			removeObjectFromHash(key);
		}

		/// <summary>
		/// Keys found only in p_dictionary are added with the same value object. For a shared key,
		/// a nested dictionary on this side is merged into recursively, so the incoming value must
		/// then also be a dictionary or the cast throws; otherwise the old value stays unless
		/// overwrite is set. Example: this {a:1} merged with {a:2, b:3} and overwrite false gives
		/// {a:1, b:3}.
		/// </summary>
		public void merge(fEventDictionary p_dictionary, bool overwrite)
		{
			fSortedList<String, Object> newHash = p_dictionary.myHash;
			foreach (KeyValuePair<string, object> newEntry in newHash)
			{
				if ((myHash.ContainsKey(newEntry.Key) == false))
				{
					myHash.Add(newEntry.Key, newEntry.Value);
				}
				else
				{
					// Read through get, so a stored null may be replaced by the missing-key
					// handler's answer before the type check.
					Object oldValue = get(newEntry.Key);
					if (oldValue is fEventDictionary)
					{
						((fEventDictionary)oldValue).merge((fEventDictionary) newEntry.Value, overwrite);
					}
					else if (overwrite)
					{
						bool deleted = false;
                        // The marker string removes the key rather than being stored, so with
                        // overwrite an incoming entry can delete a value.
                        if(newEntry.Value is string && newEntry.Value.ToString().Equals("<NRVUPD_KEY_DELETED>"))
                        {
                            myHash.Remove(newEntry.Key);
                            deleted = true;
                        }

                        if (!deleted)
                        {
                            // Removing first keeps the following Add from colliding with the
                            // existing key.
                            myHash.Remove(newEntry.Key);
                            myHash.Add(newEntry.Key, newEntry.Value);
                        }
                    }
				}
			}
		}

		public void copy(fEventDictionary p_dictionary)
		{
			myHash = new fSortedList<String, Object>(p_dictionary.myHash);
			isValidDictionary = true;
		}

		/// <summary>
		/// With copyNew false this is copy(p_dictionary). With it true, a fresh list is filled
		/// entry by entry, and its values are the same objects the source holds.
		/// </summary>
		public void copy(fEventDictionary p_dictionary, bool copyNew)
		{
			if (!copyNew)
			{
				copy(p_dictionary);
			}
			else
			{
				myHash = new fSortedList<String, Object>();
				fSortedList<String, Object> newHash = p_dictionary.myHash;
				foreach (KeyValuePair<string, object> newEntry in newHash)
				{
					if ((myHash.ContainsKey(newEntry.Key) == false))
					{
						myHash.Add(newEntry.Key, newEntry.Value);
					}
				}
				isValidDictionary = true;
			}
		}

		/// <summary>
		/// Return storage caching
		/// </summary>
		/// <returns> boolean - returns the current caching setting </returns>
		public bool isEnableCaching()
		{
			return enableCaching;
		}

		/// <summary>
		/// Use this method to switch on and off fEventDictionary storage caching.
		/// By default caching is switched on.
		/// </summary>
		/// <param name="caching"> boolean - sets the caching flag </param>
		public void setEnableCaching(bool caching)
		{
			enableCaching = caching;
		}

		/// <summary>
		/// Get an iterator of keys in this dictionary </summary>
		/// <returns> set of keys in this dictionary </returns>
		public IEnumerator<string> getKeyIterator()
		{
			return myHash.Keys.GetEnumerator();
		}

		/// <summary>
		/// Returns the live list, not a snapshot, so changes made through it change this
		/// dictionary.
		/// </summary>
		public fSortedList<string, object> getEntrySet()
		{
			return myHash;
		}

		/// <summary>
		/// Get an iterator of values in this dictionary </summary>
		/// <returns> set of values in this dictionary </returns>
		public IEnumerator<object> getValueIterator()
		{
			return myHash.Values.GetEnumerator();
		}

		/// <summary>
		/// Returns the runtime type name of the value, for example System.Int32 for an int, or null
		/// when getObjectFromHash yields null.
		/// </summary>
		public string getClass(string key)
		{
			object o = getObjectFromHash(key);
			if (o == null)
			{
				return null;
			}
			else
			{
				return o.GetType().ToString();
			}
		}

		public object get(string key)
		{
			Object obj = getObjectFromHash(key);
			if ((obj is string))
			{
				obj = (string)obj;
			}
			return obj;
		}

		public object get(byte[] key)
		{
			Object obj = getObjectFromHash(key);
			if ((obj is string))
			{
				obj = (string)obj;
			}
			return obj;
		}

		public object getRaw(string key)
		{
			Object obj = getObjectFromHash(key);
			if ((obj is string))
			{
				obj = (string)obj;
			}
			return obj;
		}

		public void put(string key, fEventDictionary value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, Object value)
		{
			putObjectInHash(key, value);
		}

		public void put(byte[] key, Object value)
		{
			putObjectInHash(key, value);
		}

		//arrays

		public void put(string key, fEventDictionary[] value)
		{
			putObjectInHash(key, value);
		}

		public fEventDictionary getDictionary(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is fEventDictionary))
			{
				return null;
			}
			else
			{
				return (fEventDictionary) value;
			}
		}

		public fEventDictionary[] getDictionaryArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is fEventDictionary[]))
			{
				return null;
			}
			else
			{
				return (fEventDictionary[]) value;
			}
		}

		/// <summary>
		/// String.Copy throws on null, so a null string has to be stored through put(string,
		/// Object) instead.
		/// </summary>
		public void put(string key, String value)
		{
			putObjectInHash(key, String.Copy(value));
		}

		/// <summary>
		/// put a string in with a byte[] to string key, the value is not encoded! </summary>
		/// <param name="key"> bytes that make up the key </param>
		/// <param name="value"> the String to store. </param>
		public void put(byte[] key, String value)
		{
			putObjectInHash(key, String.Copy(value));
		}

		/// <summary>
		/// put a byte array in with a byte[] to string key </summary>
		/// <param name="key"> bytes that make up the key </param>
		/// <param name="value"> the byte array to store. </param>
		public void put(byte[] key, byte[] value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, String[] value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, short s)
		{
			putObjectInHash(key, s);
		}

		public void put(string key, short[] s)
		{
			putObjectInHash(key, s);
		}

		public void put(string key, byte b)
		{
			putObjectInHash(key, b);
		}

		public void put(string key, byte[] b)
		{
			putObjectInHash(key, b);
		}

		/// <summary>
		/// Convert.ToByte turns a missing key (null) into 0, parses strings and throws
		/// OverflowException when out of range: a stored long 300 throws, while a stored string
		/// "42" gives 42.
		/// </summary>
		public byte getByte(string key)
		{
			return Convert.ToByte(getObjectFromHash(key));
		}

		public byte[] getByteArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is byte[]))
			{
				return null;
			}
			else
			{
				return (byte[]) value;
			}
		}

		/// <summary>
		/// Same conversion rules as getByte: a missing key gives 0, strings are parsed, and
		/// out-of-range values throw.
		/// </summary>
		public short getShort(string key)
		{
			return Convert.ToInt16(getObjectFromHash(key));
		}

		public short[] getShortArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is short[]))
			{
				return null;
			}
			else
			{
				return (short[]) value;
			}
		}

		public void put(string key, char c)
		{
			putObjectInHash(key, c);
		}

		public void put(string key, char[] c)
		{
			putObjectInHash(key, c);
		}

		/// <summary>
		/// Only a boxed char matches; a missing key or any other type, including a one-letter
		/// string, gives '\0'.
		/// </summary>
		public char getChar(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is char?))
			{
				return '\0';
			}
			else
			{
				return (char) value;
			}
		}

		public char[] getCharArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is char[]))
			{
				return null;
			}
			else
			{
				return (char[]) value;
			}
		}

		public void put(string key, bool value)
		{
			putObjectInHash(key, value);
		}

		public void put(byte[] key, bool value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, bool[] value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, int value)
		{
			putObjectInHash(key, value);
		}

		public void put(byte[] key, int value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, int[] value)
		{
			putObjectInHash(key, value);
		}

		/// <summary>
		/// A missing key gives 0, and a stored double is rounded by Convert to the nearest even
		/// integer on a tie, so 2.5 gives 2 and 3.5 gives 4.
		/// </summary>
		public int getInt(string key)
		{
			return Convert.ToInt32(getObjectFromHash(key));
		}

		public int getInt(byte[] key)
		{
			return Convert.ToInt32(getObjectFromHash(key));
		}

		public int[] getIntArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is int[]))
			{
				return null;
			}
			else
			{
				return (int[]) value;
			}
		}

		public void put(string key, long value)
		{
			putObjectInHash(key, value);
		}

		public void put(byte[] key, long value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, long[] value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, float value)
		{
			putObjectInHash(key, value);
		}

		public void put(byte[] key, float value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, float[] value)
		{
			putObjectInHash(key, value);
		}

		public float getFloat(string key)
		{
			return Convert.ToSingle(getObjectFromHash(key));
		}

		public float getFloat(byte[] key)
		{
			return Convert.ToSingle(getObjectFromHash(key));
		}

		public float[] getFloatArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is float[]))
			{
				return null;
			}
			else
			{
				return (float[]) value;
			}
		}

		public void put(string key, double value)
		{
			putObjectInHash(key, value);
		}

		public void put(string key, double[] value)
		{
			putObjectInHash(key, value);
		}

		/// <summary>
		/// Non-string values become text through concatenation, so an int 5 becomes "5"; only a
		/// null from the lookup gives null.
		/// </summary>
		public String getString(String key)
		{
			Object val = get(key);
			if (val == null)
			{
				return null;
			}
			else if (val is string)
			{
				return (string) val;
			}
			else
			{
				return val + "";
			}
		}

		public string[] getStringArray(String key)
		{
			Object val = getObjectFromHash(key);
			if (val == null)
			{
				return null;
			}
			else if (!(val is string[]))
			{
				return null;
			}
			else
			{
				return (string[]) val;
			}
		}

		public String getString(byte[] key)
		{
			Object val = getObjectFromHash(key);
			if (!(val is string))
			{
				if (val != null)
				{
					return val.ToString();
				}
				return null;
			}
			else
			{
				return (string) val;
			}
		}

		public long getLong(string key)
		{
			return Convert.ToInt64(getObjectFromHash(key));
		}

		public long getLong(byte[] key)
		{
			return Convert.ToInt64(getObjectFromHash(key));
		}

		public long[] getLongArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is long[]))
			{
				return null;
			}
			else
			{
				return (long[]) value;
			}
		}

		/// <summary>
		/// Nothing is parsed: only a stored bool counts, so the string "true" that text
		/// deserialization stores gives false.
		/// </summary>
		public bool getBoolean(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is bool?))
			{
				return false;
			}
			else
			{
				return (bool) value;
			}
		}

		public bool getBoolean(byte[] key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is bool?))
			{
				return false;
			}
			else
			{
				return (bool) value;
			}
		}

		public bool[] getBooleanArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is bool[]))
			{
				return null;
			}
			else
			{
				return (bool[]) value;
			}
		}

		public double getDouble(string key)
		{
			return Convert.ToDouble(getObjectFromHash(key));
		}

		public double getDouble(byte[] key)
		{
			return Convert.ToDouble(getObjectFromHash(key));
		}

		public double[] getDoubleArray(string key)
		{
			Object value = getObjectFromHash(key);
			if (!(value is double[]))
			{
				return null;
			}
			else
			{
				return (double[]) value;
			}
		}

		/// <summary>
		/// Writes key, delimiter, value and a comma for each entry, so {a:1, b:x} gives
		/// a&lt;delimiter&gt;1,b&lt;delimiter&gt;x, with a trailing comma. This is not the newline
		/// format that the string constructor parses.
		/// </summary>
		public override string ToString()
		{
			String result = "";
			foreach (KeyValuePair<string, object> entry in myHash)
			{
				if ((myHash.ContainsKey(entry.Key) == true))
				{
					result = result + entry.Key + sMyDelimiter + entry.Value + ",";
				}
			}
			return result;
		}

		public bool isValid()
		{
			return isValidDictionary;
		}

		public int getSize()
		{
			return myHash.Count;
		}

		/// <summary>
		/// This method allows an fEventDictionary to create itself from a stream. </summary>
		/// <param name="ois"> the input stream to read from. </param>
		public override void readExternal(com.lanritro.foundation.io.fEventInputStream ois)
		{
			// Mirrors writeExternal: an int count, then for each entry a UTF-8 key byte array, a
			// type tag and a payload whose shape the tag decides.
			int mapSize = ois.readInt();
			for (int i = 0; i < mapSize; i++)
			{
				byte[] myKeyOriginal = ois.readByteArray();
				Object value = null;
				byte type = ois.readByte();
				switch (type)
				{
				case c_String:
					// Scalar strings travel as UTF-8 byte arrays, unlike string array elements,
					// which use readString.
					byte[] bytes = ois.readByteArray();
					value = encoding.GetString(bytes, 0, bytes.Length);
					break;
				case c_Long:
					value = ois.readLong();
					break;
				case c_Double:
					value = ois.readDouble();
					break;
				case c_Boolean:
					value = ois.readBoolean();
					break;
				case c_Integer:
					value = ois.readInt();
					break;
				case c_Float:
					value = ois.readFloat();
					break;
				case c_Short:
					value = ois.readShort();
					break;
				case c_Char:
					string str = ois.readString();
					// A char is sent as a one-character string, and only its first char is kept.
					value = str.ToCharArray()[0];
					break;
				case c_Byte:
					value = ois.readByte();
					break;
				case c_Dictionary:
					// The nested dictionary's count and entries follow inline, so the recursive
					// call reads exactly its own part of the stream before this loop goes on.
					value = new fEventDictionary();
					((fEventDictionary) value).readExternal(ois);
					break;
				case c_Array:
					value = readArray(ois);
					break;
				}
				//Add the entry to the hashtable.
				try
				{
					// The key is decoded only after the value has been read, so an Add that throws
					// still leaves the stream at the start of the next entry.
					myHash.Add(encoding.GetString(myKeyOriginal, 0, myKeyOriginal.Length), value);
				}
				catch (Exception)
				{
					// ignore exception as the key already exists
				} //try
			} //for
		} //readExternal

		/// <summary>
		/// Writes the UTF-8 key, then the tag, then the payload. Dictionaries are tested first, and
		/// each boxed test matches only its exact type, so an int is never tagged as a long.
		/// Anything not matched, arrays included, is tagged c_Array and handed to writeArray.
		/// </summary>
		protected void writeItem(fEventOutputStream oos, String key, Object val)
		{
			oos.writeByteArray(encoding.GetBytes(key));
			if (val is fEventDictionary)
			{
				// Sort-on-write is pushed down before the nested dictionary writes itself.
				oos.writeByte(c_Dictionary);
				((fEventDictionary) val).setSortOnWrite(getSortOnWrite());
				((fEventDictionary) val).writeExternal(oos);
			}
			else if (val is string)
			{
				oos.writeByte(c_String);
				oos.writeByteArray(encoding.GetBytes((string)val));
			}
			else if (val is long?)
			{
				oos.writeByte(c_Long);
				oos.writeLong((long) val);
			}
			else if (val is double?)
			{
				oos.writeByte(c_Double);
				oos.writeDouble((double) val);
			}
			else if (val is bool?)
			{
				oos.writeByte(c_Boolean);
				oos.writeBoolean((bool) val);
			}
			else if (val is byte?)
			{
				oos.writeByte(c_Byte);
				oos.writeByte((byte) val);
			}
			else if (val is int?)
			{
				oos.writeByte(c_Integer);
				oos.writeInt((int) val);
			}
			else if (val is float?)
			{
				oos.writeByte(c_Float);
				oos.writeFloat((float) val);
			}
			else if (val is char?)
			{
				oos.writeByte(c_Char);
				oos.writeString("" + (char) val);
			}
			else if (val is short?)
			{
				oos.writeByte(c_Short);
				oos.writeShort((short) val);
			}
			else if (val == null)
			{
				// encode null values stored in the dictionary
				oos.writeByte(c_String);
				oos.writeByteArray(null);
			}
			else
			{
				oos.writeByte(c_Array);
				writeArray(oos, val);
			}
		}

		public override void writeExternal(fEventOutputStream oos)
		{
			// The count goes first so readExternal knows how many entries follow; entries are
			// written in the list's iteration order.
			oos.writeInt(myHash.Count);
			foreach (KeyValuePair<string, object> entry in myHash)
			{
				writeItem(oos, entry.Key, entry.Value);
			}
		}

		protected Object removeObjectFromHash(string key)
		{
			myLookup = key;
			Object result = myHash.Remove(myLookup);
			if (result != null)
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Three outcomes: a present non-null value is returned; a present null goes to the
		/// missing-key handler if one is set; an absent key returns null without asking the
		/// handler.
		/// </summary>
		protected Object getObjectFromHash(string key)
		{
			myLookup = key;
			int index = myHash.IndexOfKey(myLookup);
			if (index >= 0)
			{
				Object result = myHash.Values[index];
				if (result != null)
				{
					return result;
				}
				else if (myMissingHandler != null)
				{
					return myMissingHandler.getObjectFromString(key);
				}
			}
			return null;
		}

		protected Object getObjectFromHash(byte[] key)
		{
			myLookup = null;
			// The byte[] key is decoded as UTF-8 and then looked up like a string key; a null
			// array throws at key.Length.
			int index = myHash.IndexOfKey(encoding.GetString(key, 0, key.Length));
			if (index >= 0)
			{
				Object result = myHash.Values[index];
				if (result != null)
				{
					return result;
				}
				else if (myMissingHandler != null)
				{
					return myMissingHandler.getObjectFromString(encoding.GetString(key, 0, key.Length));
				}
			}
			return null;
		}

		/// <summary>
		/// If Add throws, the entry under that key is removed and the value is added again, so a
		/// put on an existing string key ends with the new value.
		/// </summary>
		protected void putObjectInHash(string key, Object val)
		{
			try
			{
				myHash.Add(String.Copy(key), val);
			}
			catch (Exception)
			{
				myHash.Remove(key);
				myHash.Add(String.Copy(key), val); //re-add
			} //try
		}

		/// <summary>
		/// Unlike the string version, an Add that throws here is swallowed, so a byte[]-keyed put
		/// then leaves any existing value in place.
		/// </summary>
		protected void putObjectInHash(byte[] key, Object val)
		{
			try
			{
				myHash.Add(string.Copy(encoding.GetString(key, 0, key.Length)), val);
			}
			catch (Exception)
			{
				// ignore exception as the key already exists
			} //try
		}

		/// <summary>
		/// Reads the length first and then the element tag, in the same order writeArray writes
		/// them; a tag not listed here leaves the result null.
		/// </summary>
		private Object readArray(fEventInputStream ois)
		{
			int length = ois.readInt();
			byte type = ois.readByte();
			Object result = null;
			switch (type)
			{
			case c_Byte:
				result = new byte[length];
				ois.read((byte[])result);
				break;
			case c_Char:
				result = new char[length];
				for (int i = 0; i < length; i++)
				{
					((char[]) result)[i] = (char) ois.read();
				}
				break;
			case c_Boolean:
				result = new bool[length];
				for (int i = 0; i < length; i++)
				{
					((bool[]) result)[i] = ois.readBoolean();
				}
				break;
			case c_Short:
				result = new short[length];
				for (int i = 0; i < length; i++)
				{
					((short[]) result)[i] = ois.readShort();
				}
				break;
			case c_Integer:
				result = new int[length];
				for (int i = 0; i < length; i++)
				{
					((int[]) result)[i] = ois.readInt();
				}
				break;
			case c_Long:
				result = new long[length];
				for (int i = 0; i < length; i++)
				{
					((long[]) result)[i] = ois.readLong();
				}
				break;
			case c_Float:
				result = new float[length];
				for (int i = 0; i < length; i++)
				{
					((float[]) result)[i] = ois.readFloat();
				}
				break;
			case c_Double:
				result = new double[length];
				for (int i = 0; i < length; i++)
				{
					((double[]) result)[i] = ois.readDouble();
				}
				break;
			case c_String:
				result = new string[length];
				for (int i = 0; i < length; i++)
				{
					((string[]) result)[i] = ois.readString();
				}
				break;
			case c_Dictionary:
				// Each element is a full dictionary block, a count followed by its entries, read
				// into a fresh instance.
				result = new fEventDictionary[length];
				for (int i = 0; i < length; i++)
				{
					fEventDictionary tuple = new fEventDictionary();
					tuple.readExternal(ois);
					((fEventDictionary[]) result)[i] = tuple;
				}
				break;
			}
			return result;
		}

		/// <summary>
		/// Each branch writes the array length, then the element tag, then the elements in index
		/// order, which is the order readArray reads them back.
		/// </summary>
		private void writeArray(fEventOutputStream oos, Object obj)
		{
			if (obj is byte[])
			{
				byte[] array = (byte[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Byte);
				oos.write(array);
			}
			else if (obj is char[])
			{
				char[] array = (char[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Char);
				for (int i = 0; i < array.Length; i++)
				{
					oos.write(array[i]);
				}
			}
			else if (obj is bool[])
			{
				bool[] array = (bool[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Boolean);
				for (int i = 0; i < array.Length; i++)
				{
					oos.writeBoolean(array[i]);
				}
			}
			else if (obj is short[])
			{
				short[] array = (short[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Short);
				for (int i = 0; i < array.Length; i++)
				{
					oos.writeShort(array[i]);
				}
			}
			else if (obj is int[])
			{
				int[] array = (int[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Integer);
				for (int i = 0; i < array.Length; i++)
				{
					oos.writeInt(array[i]);
				}
			}
			else if (obj is long[])
			{
				long[] array = (long[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Long);
				for (int i = 0; i < array.Length; i++)
				{
					oos.writeLong(array[i]);
				}
			}
			else if (obj is float[])
			{
				float[] array = (float[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Double);
				for (int i = 0; i < array.Length; i++)
				{
					oos.writeDouble(array[i]);
				}
			}
			else if (obj is double[])
			{
				double[] array = (double[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Double);
				for (int i = 0; i < array.Length; i++)
				{
					oos.writeDouble(array[i]);
				}
			}
			else if (obj is string[])
			{
				string[] array = (string[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_String);
				for (int i = 0; i < array.Length; i++)
				{
					oos.writeString(array[i]);
				}
			}
			else if (obj is fEventDictionary[])
			{
				fEventDictionary[] array = (fEventDictionary[]) obj;
				oos.writeInt(array.Length);
				oos.writeByte(c_Dictionary);
				for (int i = 0; i < array.Length; i++)
				{
					// Each element takes on this dictionary's sort-on-write setting before writing
					// itself.
					array[i].setSortOnWrite(getSortOnWrite());
					array[i].writeExternal(oos);
				}
			}
		}

		/// <summary>
		/// The first line must equal dbEventFilterTag, ignoring case, and each later line is one
		/// key/value pair. Example: a first line dbEventFilterTag followed by the line
		/// A&lt;delimiter&gt;1 stores A as the string "1".
		/// </summary>
		private void deserialize(string serialized)
		{
			string[] parsed = serialized.Split('\n');
			String tok = parsed[0];
			if (!tok.ToLower().Equals("dbEventFilterTag".ToLower()))
			{
				//legacy support for old messages so we dont fail if anything is broken
				put("TAG", serialized);
				// The whole input is kept under TAG, but the dictionary reports itself invalid.
				isValidDictionary = false;
			}
			else
			{
				for (int i = 1; i < parsed.Length; i++)
				{
					extractKeyPair(parsed[i]);
				}
			}
		}

		private void extractKeyPair(string keyPair)
		{
			// Splits at the first delimiter only, so later delimiters stay in the value:
			// a<delimiter>b<delimiter>c gives key a and value b<delimiter>c. Lines without a
			// delimiter, such as a blank last line, are skipped.
			int start = keyPair.IndexOf(sMyDelimiter);
			if (start != -1)
			{
				string K = keyPair.Substring(0, start);
				string V = keyPair.Substring(start + sMyDelimiter.Length);
				// Values are stored as strings, so Convert-based getters such as getInt parse
				// them, while getBoolean and getChar return their defaults.
				put(K, V);
			}
		}

	}

}
