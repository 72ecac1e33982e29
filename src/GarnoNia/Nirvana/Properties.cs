/*
 * Wraps an nEventProperties store as a key/value map whose values are strings, primitives, nested
 * property sets, or arrays of these. Every read and write is forwarded to the wrapped Props
 * object. Untyped writes (the indexer, Set(object), and the IProperties overloads) go through a
 * runtime type switch that picks the matching typed put call. Nested Properties values are
 * unwrapped to their inner nEventProperties on the way in. On the way out they are wrapped again
 * in new Properties instances. Enumeration reads keys and values lazily from Props each time it
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public class Properties : IProperties, IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// The single backing store; every member reads or writes through it, and nested Set calls
        /// pass another instance's Props into it.
        /// </summary>
        internal nEventProperties Props;

        /// <summary>
        /// Untyped access: get returns whatever Props.get yields, and set goes through Set(object),
        /// so an unsupported value type throws NotSupportedException.
        /// </summary>
        public object this[string key]
        {
            get { return Get(key); }
            set { Set(key, value); }
        }

        /// <summary>
        /// Used when wrapping a store that already exists, such as a nested dictionary read back by
        /// GetProperties; a null store is rejected here rather than failing later on first use.
        /// </summary>
        internal Properties(nEventProperties props)
        {
            if (props == null) {
                throw new ArgumentNullException("props");
            }
            Props = props;
        }

        /// <summary>
        /// Starts with a new, empty store.
        /// </summary>
        public Properties()
        {
            Props = new nEventProperties();
        }


        /// <summary>
        /// Always false; this wrapper has no read-only mode, and every Set and Remove call goes
        /// through.
        /// </summary>
        public bool IsReadonly {
            get { return false; }
        }

        /// <summary>
        /// An iterator block, so getKeys is called only when enumeration starts, and again on each
        /// new enumeration.
        /// </summary>
        public IEnumerable<string> Keys {
            get
            {
                var keys = Props.getKeys();
                while (keys.MoveNext())
                {
                    yield return keys.Current;
                }
            }
        }

        public object Get(string key) {
            return Props.get(key);
        }
        public string GetString(string key) {
            return Props.getString(key);
        }
        public long GetLong(string key) {
            return Props.getLong(key);
        }
        public int GetInt(string key) {
            return Props.getInt(key);
        }
        public bool GetBoolean(string key) {
            return Props.getBoolean(key);
        }
        public float GetFloat(string key) {
            return Props.getFloat(key);
        }
        public double GetDouble(string key) {
            return Props.getDouble(key);
        }
        public char GetChar(string key) {
            return Props.getChar(key);
        }
        public byte GetByte(string key) {
            return Props.getByte(key);
        }
        /// <summary>
        /// Wraps the nested dictionary in a new Properties; if getDictionary returns null, the
        /// internal constructor throws ArgumentNullException.
        /// </summary>
        public IProperties GetProperties(string key) {
            return new Properties(Props.getDictionary(key));
        }

        public string[] GetStringArray(string key) {
            return Props.getStringArray(key);
        }
        public long[] GetLongArray(string key) {
            return Props.getLongArray(key);
        }
        public int[] GetIntArray(string key) {
            return Props.getIntArray(key);
        }
        public bool[] GetBooleanArray(string key) {
            return Props.getBooleanArray(key);
        }
        public float[] GetFloatArray(string key) {
            return Props.getFloatArray(key);
        }
        public double[] GetDoubleArray(string key) {
            return Props.getDoubleArray(key);
        }
        public char[] GetCharArray(string key) {
            return Props.getCharArray(key);
        }
        public byte[] GetByteArray(string key) {
            return Props.getByteArray(key);
        }
        /// <summary>
        /// Wraps each nested dictionary in its own Properties, keeping the order; a null element
        /// makes the internal constructor throw.
        /// </summary>
        public IProperties[] GetPropertiesArray(string key) {
            var things = Props.getDictionaryArray(key);
            var ret = new Properties[things.Length];
            
            for (int i = 0; i < things.Length; i++) {
                ret[i] = new Properties(things[i]);
            }

            return ret;
        }

        public void Remove(string key) {
            Props.remove(key);
        }

        /// <summary>
        /// Dispatches on the exact runtime type of val, so a boxed int reaches the int branch and
        /// not the long branch; a value matching no branch, null included, falls to the final else.
        /// </summary>
        public void Set(string key, object val) {
            if (val is string) {
                Props.put(key, (string)val);
            } else if (val is long) {
                Props.put(key, (long)val);
            } else if (val is int) {
                Props.put(key, (int)val);
            } else if (val is bool) {
                Props.put(key, (bool)val);
            } else if (val is char) {
                Props.put(key, (char)val);
            } else if (val is byte) {
                Props.put(key, (byte)val);
            } else if (val is float) {
                Props.put(key, (float)val);
            } else if (val is double) {
                Props.put(key, (double)val);
            } else if (val is Properties) {
                Props.put(key, ((Properties)val).Props);
            } else if (val is string[]) {
                Props.put(key, (string[])val);
            } else if (val is long[]) {
                Props.put(key, (long[])val);
            } else if (val is int[]) {
                Props.put(key, (int[])val);
            } else if (val is bool[]) {
                Props.put(key, (bool[])val);
            } else if (val is char[]) {
                Props.put(key, (char[])val);
            } else if (val is byte[]) {
                Props.put(key, (byte[])val);
            } else if (val is float[]) {
                Props.put(key, (float[])val);
            } else if (val is double[]) {
                Props.put(key, (double[])val);
            } else if (val is Properties[]) {
                var things = new nEventProperties[((Properties[])val).Length];
                for (int i = 0; i < things.Length; i++) {
                    things[i] = ((Properties[])val)[i].Props;
                }
                Props.put(key, things);
            } else {
                throw new NotSupportedException(val.GetType().Name);
            }
        }
        public void Set(string key, string val) {
            Props.put(key, val);
        }
        public void Set(string key, int val) {
            Props.put(key, val);
        }
        public void Set(string key, long val) {
            Props.put(key, val);
        }
        public void Set(string key, byte val) {
            Props.put(key, val);
        }
        public void Set(string key, bool val) {
            Props.put(key, val);
        }
        public void Set(string key, char val) {
            Props.put(key, val);
        }
        /// <summary>
        /// Routed through the object switch, so only Properties instances are accepted; any other
        /// IProperties implementation throws NotSupportedException.
        /// </summary>
        public void Set(string key, IProperties val) {
            Set(key, (object)val);
        }
        public void Set(string key, float val) {
            Props.put(key, val);
        }
        public void Set(string key, double val) {
            Props.put(key, val);
        }

        public void Set(string key, string[] val) {
            Props.put(key, val);
        }
        public void Set(string key, int[] val) {
            Props.put(key, val);
        }
        public void Set(string key, long[] val) {
            Props.put(key, val);
        }
        public void Set(string key, byte[] val) {
            Props.put(key, val);
        }
        public void Set(string key, bool[] val) {
            Props.put(key, val);
        }
        public void Set(string key, char[] val) {
            Props.put(key, val);
        }
        /// <summary>
        /// Same routing as the single IProperties overload, so the array's runtime type must be
        /// Properties[].
        /// </summary>
        public void Set(string key, IProperties[] val) {
            Set(key, (object)val);
        }
        public void Set(string key, float[] val) {
            Props.put(key, val);
        }
        public void Set(string key, double[] val) {
            Props.put(key, val);
        }

        #region IEnumerable<KeyValuePair<string,object>> Members

        /// <summary>
        /// Pairs the nth key with the nth value and stops as soon as either sequence runs out. With
        /// three keys and two values, for example, only two pairs are yielded.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() {
            var keys = Props.getKeys();
            var values = Props.getValues();
            while (keys.MoveNext() && values.MoveNext()) {
                yield return new KeyValuePair<string, object>(keys.Current, values.Current);
            }
            
        }

        /// <summary>
        /// Duplicates the generic enumerator so non-generic callers get the same pairs, boxed as
        /// KeyValuePair.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            var keys = Props.getKeys();
            var values = Props.getValues();
            while (keys.MoveNext() && values.MoveNext()) {
                yield return new KeyValuePair<string, object>(keys.Current, values.Current);
            }

        }

        #endregion
    }
}
