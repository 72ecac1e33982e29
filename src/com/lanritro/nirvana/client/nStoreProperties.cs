using System;

using com.lanritro.foundation;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// This class is used to manipulate the store attributes of a channel
    /// </summary>
    public class nStoreProperties
    {
        /// <summary>
        /// Returns if the channel should honour the specified max storage and size when the channel is full
        /// </summary>
        public bool getHonorCapacityWhenFull()
        {
            // An absent key reads as false, not as whatever getBoolean returns for a missing key.
            return this.myParameters.containsKey(nbase.nChannelAttributes.sHonorCapacity) && this.myParameters.getBoolean(nbase.nChannelAttributes.sHonorCapacity);
        }

        /// <summary>
        /// Set if the channel should honor the specified max storage and size when the channel is full
        /// </summary>
        /// <param name="flag">true to honor the settings, false to allow writes</param>
        public void setHonorCapacityWhenFull(bool flag)
        {
            this.myParameters.put(nbase.nChannelAttributes.sHonorCapacity, flag);
        }

        /// <summary>
        /// Returns if the channel is set to sync on each write
        /// Syncing on each write can have a significant impact on performance but gurantees that if a published successed it will be persisted to disk
        /// </summary>
        public bool canSyncOnEachWrite()
        {
            return this.myParameters.getBoolean(nbase.nChannelAttributes.sSyncOnWrite);
        }

        /// <summary>
        /// Set if the channel should sync on each write
        /// Syncing on each write can have a significant impact on performance but gurantees that if a publish successes it will be safely persisted to disk
        /// </summary>
        /// <param name="flag">true to sync on each write</param>
        public void setSyncOnEachWrite(bool flag)
        {
            // false removes the key rather than storing false.
            if (flag)
            {
                this.myParameters.put(nbase.nChannelAttributes.sSyncOnWrite, true);
            }
            else
            {
                this.myParameters.remove(nbase.nChannelAttributes.sSyncOnWrite);
            }
        }

        /// <summary>
        /// Returns the maximum batch size for syncing to disk if the channel is set to sync on each write
        /// </summary>
        public int getSyncMaxBatchSize()
        {
            return this.myParameters.getInt(nbase.nChannelAttributes.sSyncBatchSize);
        }

        /// <summary>
        /// Sets the maximum batch size for syncing to disk if the channel is set to sync on each write
        /// </summary>
        /// <param name="size">The batch size in bytes, maximum value 1000 minimum value 1. Setting this value to zero will set the default behaviour</param>
        public void setSyncMaxBatchSize(int size)
        {
            // Only values 1 to 999 are stored; anything else, including 0, removes the setting to
            // restore the default.
            if (size >= 1 && size < 1000)
            {
                this.myParameters.put(nbase.nChannelAttributes.sSyncBatchSize, size);
            }
            else
            {
                this.myParameters.remove(nbase.nChannelAttributes.sSyncBatchSize);
            }
        }

        /// <summary>
        /// Returns the maximum time between syncing to disk when syncing on each write is enabled
        /// </summary>
        public int getSyncBatchTime()
        {
            return this.myParameters.getInt(nbase.nChannelAttributes.sSyncTime);
        }

        /// <summary>
        /// Sets the maximum time when syncing on each write is enabled
        /// </summary>
        /// <param name="time">The time between batched writes, must be > 1 less than 1000</param>
        public void setSyncBatchTime(int time)
        {
            // Only values 2 to 999 are stored. 1, 0, negatives and 1000 or more remove the
            // setting.
            if (time > 1 && time < 1000)
            {
                this.myParameters.put(nbase.nChannelAttributes.sSyncTime, time);
            }
            else
            {
                this.myParameters.remove(nbase.nChannelAttributes.sSyncTime);
            }
        }

        /// <summary>
        /// Returns if the channel should perform its own maintenance operations
        /// </summary>
        public bool getPerformAutomaticMaintenance()
        {
            return this.myParameters.containsKey(nbase.nChannelAttributes.sPerformMaint) && this.myParameters.getBoolean(nbase.nChannelAttributes.sPerformMaint);
        }

        /// <summary>
        /// Sets if the channels can perform its own maintenance operations
        /// </summary>
        /// <param name="flag">true to allow the channel to perform self maintenance operations</param>
        public void setPerformAutomaticMaintenance(bool flag)
        {
            this.myParameters.put(nbase.nChannelAttributes.sPerformMaint, flag);
        }

        /// <summary>
        /// Gets the Archive target name
        /// </summary>
        /// <returns>the target archive name</returns>
        [Obsolete("This method is deprecated since 10.5. The Archive functionality is not complete and has various limitations. It will be removed from the product in the next releases")]
        public virtual string getFanoutArchiveTarget()
        {
            return this.myParameters.getString(nbase.nChannelAttributes.sFanoutArchiveTarget);
        }

        /// <summary>
        /// Sets the target archive name, This can only be set on a channel when the channel is unpublished. The archive will archive events from this channel if the archive flags are also set accordingly.
        /// </summary>
        /// <param name="name">the name of the target archive</param>
        [Obsolete("This method is deprecated since 10.5. The Archive functionality is not complete and has various limitations. It will be removed from the product in the next releases")]
        public virtual void setFanoutArchiveTarget(string name)
        {
            // null clears the setting rather than storing null.
            if (name != null)
            {
                this.myParameters.put(nbase.nChannelAttributes.sFanoutArchiveTarget, name);
            }
            else
            {
                this.myParameters.remove(nbase.nChannelAttributes.sFanoutArchiveTarget);
            }
        }

        /// <summary>
        /// Returns the classname implementing nMergeHandler or null if no classname/handler is present.
        /// </summary>
        /// <returns>the merge classname/handler of this channel, or null</returns>
        public string getClientMergeEngineClassname()
        {
            return this.myParameters.getString(nbase.nChannelAttributes.sMergeClassname);
        }

        /// <summary>
        /// Sets the client named of the merge handler for this channel.
        /// The classname must implement nMergeHandler or a publish will fail.
        /// Note: The named merge handler must be present on all clients that publish to this channel.
        /// </summary>
        /// <param name="name">the name of the merge handler (class that implements nMergeHandler) to use</param>
        public void setClientMergeEngineClassname(string name)
        {
            // null removes the merge handler setting.
            if (name != null)
            {
                this.myParameters.put(nbase.nChannelAttributes.sMergeClassname, name);
            }
            else
            {
                this.myParameters.remove(nbase.nChannelAttributes.sMergeClassname);
            }
        }

        /// <summary>
        /// Returns if caching is enabled for this channel
        /// </summary>
        public bool getEnableCaching()
        {
            return this.myParameters.getBoolean(nbase.nChannelAttributes.sEnableCaching);
        }

        /// <summary>
        /// Set if caching should be enabled on this channel
        /// </summary>
        /// <param name="flag">true to enable caching</param>
        public void setEnableCaching(bool flag)
        {
            this.myParameters.put(nbase.nChannelAttributes.sEnableCaching, flag);
        }

        /// <summary>
        /// Returns if caching is enabled for this channel on reload
        /// </summary>
        public bool getCacheOnReload()
        {
            return this.myParameters.getBoolean(nbase.nChannelAttributes.sCacheOnReload);
        }

        /// <summary>
        /// Set if caching should be enabled on this channel on reload
        /// </summary>
        /// <param name="flag">true to enable caching</param>
        public void setCacheOnReload(bool flag)
        {
            this.myParameters.put(nbase.nChannelAttributes.sCacheOnReload, flag);
        }

        /// <summary>
        /// Returns if store buffering is enabled for this channel
        /// </summary>
        /// <remarks>This method is deprecated since 10.3. Read buffering is always enabled.</remarks>
        [Obsolete("This method is deprecated since 10.3. Read buffering is always enabled.")]
        public bool getEnableReadBuffering()
        {
            return this.myParameters.getBoolean(nbase.nChannelAttributes.sEnableStoreBuffering);
        }

        /// <summary>
        /// Set if store buffering is enabled on this channel
        /// </summary>
        /// <param name="flag">true to enable store buffering, false to disable</param>
        /// <remarks>This method is deprecated since 10.3. Read buffering is always enabled.</remarks>
        [Obsolete("This method is deprecated since 10.3. Read buffering is always enabled.")]
        public void setEnableReadBuffering(bool flag)
        {
            this.myParameters.put(nbase.nChannelAttributes.sEnableStoreBuffering, flag);
        }

        /// <summary>
        /// Returns the size of the read buffer used by this store
        /// </summary>
        /// <remarks>
        /// This method is deprecated since 10.3. Stores will always use the global <tt>StoreReadBufferSize</tt> realm configuration.
        /// </remarks>
        [Obsolete("This method is deprecated since 10.3. Stores will always use the global 'StoreReadBufferSize' realm configuration.")]
        public long getReadBufferSize()
        {
            return this.myParameters.getLong(nbase.nChannelAttributes.sStoreBufferSize);
        }

        /// <summary>
        /// Set the size of the read buffer for this store
        /// </summary>
        /// <param name="bufferSize">the size of the read buffer to be used by this store</param>
        /// <remarks>
        /// This method is deprecated since 10.3. Stores will always use the global <tt>StoreReadBufferSize</tt> realm configuration.
        /// </remarks>
        [Obsolete("This method is deprecated since 10.3. Stores will always use the global 'StoreReadBufferSize' realm configuration.")]
        public void setReadBufferSize(long bufferSize)
        {
            // A buffer of 1024 or less removes the setting rather than storing it.
            if (bufferSize > 1024)
            {
                this.myParameters.put(nbase.nChannelAttributes.sStoreBufferSize, bufferSize);
            }
            else
            {
                this.myParameters.remove(nbase.nChannelAttributes.sStoreBufferSize);
            }
        }

        internal nStoreProperties(fEventDictionary dic)
        {
            this.myParameters = dic;
        }

        internal fEventDictionary myParameters;

        /// <summary>
        /// Set the priority of this channel
        /// </summary>
        /// <param name="newPriority">The priority this channel should be 0->9</param>
        public void setPriority(int newPriority)
        {
            // Valid priorities run from 0 to 9 inclusive. Values outside that range throw before
            // anything is stored.
            if (newPriority < 0 || newPriority > 9) throw new ArgumentOutOfRangeException("Priority must be between " + 0 + " and " + 9);
            myParameters.put(nbase.nChannelAttributes.sPriority, newPriority);
        }

        /// <summary>
        /// Get the priority of this channel
        /// </summary>
        /// <returns>The channel priority</returns>
        public int getPriority()
        {
            // 4 is returned when the key is absent or holds a value outside 0 to 9, for example a
            // stored 12 reads as 4.
            int priority = 4;
            if (myParameters.containsKey(nbase.nChannelAttributes.sPriority))
            {
                priority = myParameters.getInt(nbase.nChannelAttributes.sPriority);
                if (priority < 0 || priority > 9) priority = 4;
            }
            return priority;
        }

        /// <summary>
        /// Set the stamp dictionary mode for this channel.
        /// NOTE: Changing this value on a channel that already contains data will result in data inconsistency!
        /// </summary>
        /// <param name="stampDictionary">Local, none or global stamp dictionary</param>
        public void setStampDictionary(int stampDictionary)
        {
            // Only 1, -1 and 0 are accepted. Any other value throws without changing the stored
            // setting.
            if (stampDictionary == 1 ||
                stampDictionary == -1 ||
                stampDictionary == 0)
            {
                myParameters.put(nbase.nChannelAttributes.sStampDictionary, stampDictionary);
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("StampDictionary must have one of the following values: [{0}, {1}, {2}].", 1, -1, 0));
            }
        }

        /// <summary>
        /// Get the stamp dictionary mode of this channel.
        /// </summary>
        public int getStampDictionary()
        {
            return myParameters.getInt(nbase.nChannelAttributes.sStampDictionary);
        }

        /// <summary>
        /// Get the number of events per spindle (file) if this channels events are stored in multi-file mode.
        /// </summary>
        public int getMultiFileEventsPerSpindle()
        {
            // An absent setting reads as 0.
            if (myParameters.containsKey(nbase.nChannelAttributes.sMultiFileEventsPerSpindle))
                return myParameters.getInt(nbase.nChannelAttributes.sMultiFileEventsPerSpindle);
            return 0;
        }

        /// <summary>
        /// Set the number of events per spindle (file) if this channels events are stored in multi-file mode.
        /// </summary>
        public void setMultiFileEventsPerSpindle(int count)
        {
            // No range check is made on count.
            myParameters.put(nbase.nChannelAttributes.sMultiFileEventsPerSpindle, count);
        }
    }
}
