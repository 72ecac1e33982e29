/*
 * A SortedList whose Add overwrites an existing key instead of throwing, with find returning the
 * default value for a missing key, and merge bringing this list to the key set of another list
 * while reporting each added, merged and deleted value to a MergeManager.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace com.lanritro.foundation.collections
{

    public class fSortedList<TKey, TValue> : SortedList<TKey, TValue> 
    {
        public fSortedList()
        {
            
        }

        public fSortedList(fSortedList<TKey, TValue> rhs)
            : base(rhs)
        {
        }

        /// <summary>
        /// Removing first turns a duplicate key into a replacement, where SortedList.Add would
        /// throw.
        /// </summary>
        public new void Add(TKey key, TValue value)
        {
            if (ContainsKey(key))
                Remove(key);

            base.Add(key, value);
        }

        /// <summary>
        /// Returns the default value (null for references) when the key is absent. A key stored with
        /// a null value gives the same result as a missing key.
        /// </summary>
        public TValue find(TKey k)
        {
            int idx = IndexOfKey(k);
            if(idx < 0)
                return default;
            return Values[idx];
        }


        public void merge(fSortedList<TKey, TValue> changes, MergeManager manager)
        {
            for (int x = 0;x<changes.Count;x++)
            {
                // A key stored with a null value counts as absent here, so it is added again and
                // Add replaces the entry.
                if (find(changes.Keys[x]) == null)
                {
                    Add(changes.Keys[x], changes.Values[x]);
                    manager.added(changes.Values[x]);
                }
                else
                {
                    manager.merge(find(changes.Keys[x]),changes.Values[x]);
                }
            }
            // Every key of changes is now present, so this pass deletes only keys missing from
            // changes; merging {a,b} with {b,c} adds c, merges b and deletes a.
            for (int x = 0; x < Count; x++)
            {
                if (changes.find(Keys[x]) == null)
                {
                    manager.deleted(Values[x]);
                    Remove(Keys[x]);
                    // Stay on this index, which now holds the entry that followed the removed one.
                    x--;
                }
            }
        }
    }

    
}
