namespace com.lanritro.nirvana.nbase
{
    using com.lanritro.foundation.fbase;
    using com.lanritro.foundation.io;

    /// <summary>
    /// Exposes information about the currently connected sessions on the channel
    /// </summary>
    public class nJoinDetails : fExternalable
    {
        /// <summary>
        /// Create a default nJoinDetails 
        /// </summary>
        public nJoinDetails()
        {
        }

        /// <summary>
        /// Create a nJoinDetails with settings
        /// </summary>
        /// <param name="realm">
        ///            Realm name </param>
        /// <param name="name">
        ///            Channel name </param>
        /// <param name="eid">
        ///            Current eid </param>
        /// <param name="selector">
        ///            Selector </param>
        public nJoinDetails(string realm, string name, long eid, string selector)
        {
            myRealmName = realm;
            myChannelName = name;
            myCurrentEid = eid;
            mySelector = selector;
        }

        /// <returns> Realm </returns>
        public virtual string getRealmName()
        {
            return myRealmName;
        }

        /// <returns> Channel </returns>
        public virtual string getChannelName()
        {
            return myChannelName;
        }

        /// <returns> The current eid </returns>
        public virtual long getCurrentEid()
        {
            return myCurrentEid;
        }

        /// <returns> The selector </returns>
        public virtual string getSelector()
        {
            return mySelector;
        }

        /// <returns> infomation about this </returns>
        public override string ToString()
        {
            return "Realm: " + myRealmName + ", Channel: " + myChannelName + ", Eid: " + myCurrentEid;
        }

        /// <param name="ois"> Reads object from the stream </param>
        public virtual void readExternal(fEventInputStream ois)
        {
            // Field order must match writeExternal: realm, channel, selector, then EID.
            myRealmName = ois.readString();
            myChannelName = ois.readString();
            mySelector = ois.readString();
            myCurrentEid = ois.readLong();
        }

        /// <param name="oos"> Writes oject to the stream </param>
        public virtual void writeExternal(fEventOutputStream oos)
        {
            oos.writeString(myRealmName);
            oos.writeString(myChannelName);
            oos.writeString(mySelector);
            oos.writeLong(myCurrentEid);
        }

        /// <returns> calculates the size of this object </returns>
        public virtual int getSize()
        {
            // Estimate counts characters, not encoded bytes, so multibyte names are undercounted.
            // Realm and channel names must be non-null here; only the selector may be null.
            int size = 3 * 4; // 3 INts for the lengths
            size += myRealmName.Length;
            size += myChannelName.Length;
            if (mySelector != null)
            {
                size += mySelector.Length;
            }
            size += 8; // LOng for current eid
            return size;
        }

        private string myRealmName;
        private string myChannelName;
        private string mySelector;
        private long myCurrentEid;
    }
}
