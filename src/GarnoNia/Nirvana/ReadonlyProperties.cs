/*
 * Empty, immutable IProperties that Message uses when a received event carries no properties. It
 * holds no state. Every typed getter and the indexer's get throw KeyNotFoundException because no
 * key can exist, every Set overload and the indexer's set throw NotSupportedException, and Keys
 * and both enumerators yield nothing. Callers that read a property must check Keys or catch the
 * exception; no default value is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GarnoNia.Nirvana
{
    class ReadOnlyProperties : IProperties
    {
        #region IProperties Members

        /// <summary>
        /// Always true, so callers can test it before a write that would throw.
        /// </summary>
        public bool IsReadonly => true;

        public object this[string key]
        {
            // A read behaves as a missing key instead of returning null, the same as Get and the
            // typed getters.
            get => throw new KeyNotFoundException();
            // Writes through the indexer are rejected with the same exception type as the Set
            // overloads, but without their message.
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Throws like the indexer; an absent key gets no null or default fallback.
        /// </summary>
        public object Get(string key) => throw new KeyNotFoundException();

        public string GetString(string key) => throw new KeyNotFoundException();

        public byte GetByte(string key) => throw new KeyNotFoundException();

        public long GetLong(string key) => throw new KeyNotFoundException();

        public int GetInt(string key) => throw new KeyNotFoundException();

        public bool GetBoolean(string key) => throw new KeyNotFoundException();

        public float GetFloat(string key) => throw new KeyNotFoundException();

        public double GetDouble(string key) => throw new KeyNotFoundException();

        public char GetChar(string key) => throw new KeyNotFoundException();

        /// <summary>
        /// Nested and array getters throw too; none returns an empty array or empty properties.
        /// </summary>
        public IProperties GetProperties(string key) => throw new KeyNotFoundException();

        public string[] GetStringArray(string key) => throw new KeyNotFoundException();

        public byte[] GetByteArray(string key) => throw new KeyNotFoundException();

        public long[] GetLongArray(string key) => throw new KeyNotFoundException();

        public int[] GetIntArray(string key) => throw new KeyNotFoundException();

        public bool[] GetBooleanArray(string key) => throw new KeyNotFoundException();

        public float[] GetFloatArray(string key) => throw new KeyNotFoundException();

        public double[] GetDoubleArray(string key) => throw new KeyNotFoundException();

        public char[] GetCharArray(string key) => throw new KeyNotFoundException();

        public IProperties[] GetPropertiesArray(string key) => throw new KeyNotFoundException();

        /// <summary>
        /// Remove reports a missing key rather than a read-only violation, since no key is ever
        /// present.
        /// </summary>
        public void Remove(string key) => throw new KeyNotFoundException();

        /// <summary>
        /// Every Set overload uses this message, so the failure reads the same whatever value type
        /// was passed.
        /// </summary>
        public void Set(string key, object val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, string val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, int val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, long val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, byte val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, bool val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, char val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, IProperties val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, float val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, double val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, string[] val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, int[] val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, long[] val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, byte[] val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, bool[] val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, char[] val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, IProperties[] val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, float[] val) => throw new NotSupportedException("read-only properties");

        public void Set(string key, double[] val) => throw new NotSupportedException("read-only properties");

        /// <summary>
        /// Iterator with an immediate yield break: Keys is an empty sequence that never throws,
        /// unlike the getters.
        /// </summary>
        public IEnumerable<string> Keys { get { yield break; } }

        #endregion

        #region IEnumerable<KeyValuePair<string,object>> Members

        /// <summary>
        /// Enumerating the set gives zero pairs, consistent with Keys.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            yield break;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator is also empty, so a non-generic foreach behaves the same.
        /// </summary>
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            yield break;
        }

        #endregion
    }
}
