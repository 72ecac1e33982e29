/*
 * A property bag keyed by strings that can be enumerated as key/value pairs. Values can be read
 * untyped through Get or the indexer, or through typed getters for scalars, arrays and nested
 * property sets. Every typed getter has a matching Set overload, and Set with object covers any
 * other value. IsReadonly reports whether the bag is read-only.
 */
using System.Collections.Generic;
namespace GarnoNia.Nirvana
{
    public interface IProperties : IEnumerable<KeyValuePair<string, object>>
    {
        object Get(string key);
        /// <summary>
        /// The indexer gives untyped access like Get, and it also has a setter.
        /// </summary>
        object this[string key] { get; set; }
        bool IsReadonly { get; }
        IEnumerable<string> Keys { get; }
        string GetString(string key);
        byte GetByte(string key);
        long GetLong(string key);
        int GetInt(string key);
        bool GetBoolean(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        char GetChar(string key);
        /// <summary>
        /// Properties can nest: GetProperties and GetPropertiesArray return inner bags stored under
        /// a key.
        /// </summary>
        IProperties GetProperties(string key);

        string[] GetStringArray(string key);
        byte[] GetByteArray(string key);
        long[] GetLongArray(string key);
        int[] GetIntArray(string key);
        bool[] GetBooleanArray(string key);
        float[] GetFloatArray(string key);
        double[] GetDoubleArray(string key);
        char[] GetCharArray(string key);
        IProperties[] GetPropertiesArray(string key);

        void Remove(string key);

        /// <summary>
        /// The object overload takes any value; the typed overloads that follow mirror the typed
        /// getters one for one.
        /// </summary>
        void Set(string key, object val);
        void Set(string key, string val);
        void Set(string key, int val);
        void Set(string key, long val);
        void Set(string key, byte val);
        void Set(string key, bool val);
        void Set(string key, char val);
        void Set(string key, IProperties val);
        void Set(string key, float val);
        void Set(string key, double val);
        void Set(string key, string[] val);
        void Set(string key, int[] val);
        void Set(string key, long[] val);
        void Set(string key, byte[] val);
        void Set(string key, bool[] val);
        void Set(string key, char[] val);
        void Set(string key, IProperties[] val);
        void Set(string key, float[] val);
        void Set(string key, double[] val);
        
        
    }
}
