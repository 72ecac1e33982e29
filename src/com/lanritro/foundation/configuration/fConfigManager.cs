using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace com.lanritro.foundation.configuration
{
	/// <summary>
	/// Process-wide registry of configuration groups keyed by name. All state and public methods
	/// are static; the constructor is protected internal.
	/// </summary>
	public class fConfigManager
	{
        /// <summary>
        /// Holds fConfigObject instances typed as object, so every access casts back. No locking is
        /// done in this class.
        /// </summary>
        private static com.lanritro.foundation.collections.fSortedList<string,object> groups = new com.lanritro.foundation.collections.fSortedList<string,object>();

        protected internal fConfigManager()
		{
		}

        /// <summary> Match the specified string to a group
        /// </summary>
        /// <param name="group">string matching on this name
        ///
        /// </param>
        /// <returns> fConfigObject
        /// </returns>
        public static fConfigObject getGroup(System.String group)
        {
            try
            {
                // Any failure in the lookup or the cast is rethrown as fConfigException carrying
                // only the message.
                object value = groups.ElementAt(groups.IndexOfKey(group)).Value;
                // A stored null is logged and returned as null rather than thrown.
                if (value == null)
                    com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sInformative, "fConfigManager: Returned null fConfigObject for " + group);
                return((fConfigObject) value);
            }
			catch (System.Exception e)
			{
                throw new fConfigException(e.Message);
            }
        }

        /// <summary> Returns an enumerator to the group names
        ///
        /// </summary>
        /// <returns> Enumeration
        /// </returns>
        public static System.Collections.IEnumerator getGroups()
        {
            return groups.Keys.GetEnumerator();
        }
		
		/// <summary> Creates a new group
		/// 
		/// </summary>
		/// <param name="group">Name of the group 
		/// </param>
		/// <param name="description">Description of the group
		/// </param>
		/// <param name="readOnlyFlag">true if the group should be read only
		/// </param>
		/// <param name="globalFlag">true if config is global (anyone can write)
		/// 
		/// </param>
		/// <exception cref="fConfigException">if the group has already been added to the manager 
		/// </exception>
		public static void  createGroup(System.String group, System.String description, bool readOnlyFlag, bool globalFlag)
		{
			// This only checks for a duplicate name. The object constructed below is not added to
			// groups here; only addGroup adds entries.
			if (groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " already bound");
			}
			else
			{
				new fConfigObject(group, description, readOnlyFlag, globalFlag);
			}
		}
		
		/// <summary> Creates a new group
		/// 
		/// </summary>
		/// <param name="group">Name of the group 
		/// </param>
		/// <param name="description">Description of the group 
		/// 
		/// </param>
		/// <exception cref="fConfigException">if the group has already been added to the manager 
		/// </exception>
		public static void  createGroup(System.String group, System.String description)
		{
			if (groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " already bound");
			}
			else
			{
				new fConfigObject(group, description);
			}
		}
		
		/// <summary> Removes a group
		/// 
		/// </summary>
		/// <param name="group">The name of the group to remove
		/// 
		/// </param>
		public static void  removeGroup(string group)
		{
            if (!groups.ContainsKey(group))
            {
                throw new fConfigException("Group : " + group + " is not bound");
            }

            // The cast runs before removal, so an entry that is not an fConfigObject is reported
            // and left in place. Listeners of the group are not called here.
            try
            {
                object value = groups.ElementAt(groups.IndexOfKey(group)).Value;
                fConfigObject fco = ((fConfigObject)value);
            }
			catch (System.Exception ex)
			{
                throw new fConfigException(ex.Message);
			}
			try
			{
				groups.Remove(group);
			}
			catch (System.Exception e)
			{
				throw new fConfigException(e.Message);
			}
		}

        /// <summary> Adds new config data to an existing group
        /// 
        /// </summary>
        /// <param name="group">The name of the group 
        /// </param>
        /// <param name="key">The key for the value (e.g. TCP.PORT)
        /// </param>
        /// <param name="value">The value of the key
        /// </param>
        /// <param name="type">Group.INTVAL, Group.STRING, or Group.LONGVAL specifies the data type
        /// </param>
        /// <param name="min">the minimum value allowed or Long.MIN_VALUE to indicate no min
        /// </param>
        /// <param name="max">the maximum value allowed or Long.MAX_VALUE to indicate no max
        /// 
        /// </param>
        /// <exception cref="fConfigException">if the group does not exist in the manager 
        /// </exception>
        public static void  addGroupConfig(System.String group, System.String key, System.String value, int type, long min, long max)
		{
			if (!groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " is not bound");
			}
			// Errors from addKeyValuePair surface as fConfigException with the original message.
			try
			{
                object thegroup = groups.ElementAt(groups.IndexOfKey(group)).Value;
				((fConfigObject) thegroup).addKeyValuePair(key, value, type, min, max);
			}
			catch (System.Exception e)
			{
				throw new fConfigException(e.Message);
			}
		}
		
		/// <summary> Adds new config data to an existing group
		/// 
		/// </summary>
		/// <param name="group">The name of the group 
		/// </param>
		/// <param name="key">The key for the value (e.g. TCP.PORT)
		/// </param>
		/// <param name="value">The value of the key  
		/// </param>
		/// <param name="type">Group.INTVAL, Group.STRING, or Group.LONGVAL specifies the data type
        ///            
        /// </param>
        /// <param name="description">A user description of what this configs purpose is</param> 
        /// <param name="warning">A warning about changeing this configuration</param>
		/// <param name="min">the minimum value allowed or Long.MIN_VALUE to indicate no min
		/// </param>
		/// <param name="max">the maximum value allowed or Long.MAX_VALUE to indicate no max
		/// 
		/// </param>
		/// <exception cref="fConfigException">if the group does not exist in the manager 
		/// </exception>
		public static void  addGroupConfig(System.String group, System.String key, System.String value, System.String description, System.String warning, int type, long min, long max)
		{
			if (!groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " is not bound");
			}
			try
			{

                object thegroup = groups.ElementAt(groups.IndexOfKey(group)).Value;
                
                ((fConfigObject)thegroup).addKeyValuePair(key, value, description, warning, type, min, max);
			}
			catch (System.Exception e)
			{
				// Unlike the other methods, this wraps the full ToString text, so the message
				// includes the inner exception type and stack trace.
				throw new fConfigException(e.ToString());
			}
		}
		
		/// <summary> Updates a group with a new value
		/// 
		/// </summary>
		/// <param name="group">The name of the group
		/// </param>
		/// <param name="key">The key to update (e.g. TCP.PORT)
		/// </param>
		/// <param name="value">The new value
		/// </param>
		/// <param name="notifyListeners">When true all interested listeners are informed that the value is changing.
		///            Set this value to false if you do not want any listeners notified
		/// 
		/// </param>
		/// <exception cref="fConfigException">if the group does not exist in the manager 
		/// </exception>
		public static void  updateGroupConfig(System.String group, System.String key, System.String value, bool notifyListeners)
		{
			if (!groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " is not bound");
			}
			try
			{
                object thegroup = groups.ElementAt(groups.IndexOfKey(group)).Value;
			
				// A read-only group ignores the update silently. No exception is thrown.
				if (!((fConfigObject) thegroup).isReadOnly())
				{
					((fConfigObject) thegroup).changeKeyValuePair(key, value, notifyListeners);
				}
			}
			catch (System.Exception e)
			{
				throw new fConfigException(e.Message);
			}
		}
		
		/// <summary> Updates a group with a new value
		/// 
		/// </summary>
		/// <param name="newgroup">fConfigObject representing the new group
		/// </param>
		/// <param name="notifyListeners">True to notify listeners of updates, false to keep silent
		/// 
		/// </param>
		/// <exception cref="fConfigException">if the group does not exist in the manager 
		/// </exception>
		public static void  updateGroupConfig(fConfigObject newgroup, bool notifyListeners)
		{
			if (!groups.ContainsKey(newgroup.getGroupName()))
			{
				throw new fConfigException("Group : " + newgroup.getGroupName() + " is not bound");
			}
            // Each key goes through the single-key update, which looks the group up again. There
            // is no rollback: if one key fails, the keys applied before it stay changed.
            System.Collections.IEnumerator en = newgroup.getKeys();
            while (en.MoveNext())
			{
				System.String key = (System.String) en.Current;
				System.String value_Renamed = newgroup.getValue(key);
				updateGroupConfig(newgroup.getGroupName(), key, value_Renamed, notifyListeners);
			}
		}
		
		/// <summary> Forces a group to update
		/// 
		/// </summary>
		/// <param name="group">the name of the group to update
		/// 
		/// </param>
		/// <exception cref="fConfigException">if the group does not exist in the manager 
		/// </exception>
        public static void updateGroup(String group)
		{
			if (!groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " is not bound");
			}
			try
			{
                object thegroup = groups.ElementAt(groups.IndexOfKey(group)).Value;
                fConfigObject fco = (fConfigObject)thegroup;
				// Read-only groups are skipped silently, as in updateGroupConfig.
				if (!fco.isReadOnly())
				{
					fco.update(null);
				}
			}
			catch (System.Exception e)
			{
				throw new fConfigException(e.Message);
			}
		}
		
		/// <summary> Adds an interested listener to a config group
		/// 
		/// </summary>
		/// <param name="group">The group to listen 
		/// </param>
		/// <param name="cl">A class that implements fConfigurationListener
		/// 
		/// </param>
		/// <exception cref="fConfigException">if the group does not exist in the manager 
		/// </exception>
		public static void  addConfigListener(System.String group, fConfigurationListener cl)
		{
			if (!groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " is not bound");
			}
			try
			{
                object thegroup = groups.ElementAt(groups.IndexOfKey(group)).Value;
                fConfigObject fco = (fConfigObject)thegroup;
				fco.addListener(cl);
			}
			catch (System.Exception e)
			{
				throw new fConfigException(e.Message);
			}
		}
		
		/// <summary> Removes the specified listenr from a config group
		/// 
		/// </summary>
		/// <param name="group">The group to reference 
		/// </param>
		/// <param name="cl">the class to remove
		/// 
		/// </param>
		/// <exception cref="fConfigException">if the group does not exist in the manager 
		/// </exception>
		public static void  removeConfigListener(System.String group, fConfigurationListener cl)
		{
			if (!groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " is not bound");
			}
			try
			{
                object thegroup = groups.ElementAt(groups.IndexOfKey(group)).Value;
                fConfigObject fco = (fConfigObject)thegroup;
				fco.removeListener(cl);
			}
			catch (System.Exception e)
			{
				throw new fConfigException(e.Message);
			}
		}
		
		/// <summary> Protected method which adds a fConfigObject to the fConfigManager</summary>
		/// <param name="group">name of the fConfigObject
		/// </param>
		/// <param name="fco">
		/// </param>
		protected internal static void  addGroup(System.String group, fConfigObject fco)
		{
			// Second duplicate check, so a name can be bound only once whichever path registers
			// it. A failure in Add is wrapped with its full ToString text.
			if (groups.ContainsKey(group))
			{
				throw new fConfigException("Group : " + group + " already bound");
			}
			else
			{
				try
				{
					groups.Add(group, fco);
                    // Logged only after the group is stored.
                    com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sInformative, "fConfigManager: Config group " + group + " registered itself with config manager.");
				}
				catch (System.Exception e)
				{
					throw new fConfigException(e.ToString());
				}
			}
		}
	}
}
