/*
 * Holds what a subscription needs: channel name, selector, starting event id and named subscriber
 * id. writeExternal writes the two strings and then the two longs, and readExternal reads them
 * back in that order. Any field added to one method must be added to the other at the same
 * position, or every field after it is read wrongly.
 */
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase
{
    public class nSubscriptionAttributes : fExternalable
    {
        private string myChannelName;
        private string mySelector;
        private long myEID;
        private long myNamedSubscriberID;


        /// <summary>
        /// Used before readExternal fills the fields; until then both ids are 0 and both strings
        /// are null.
        /// </summary>
        public nSubscriptionAttributes()
        {
        }


        public nSubscriptionAttributes(string name, string selector, long eid)
        {
            myEID = eid;
            mySelector = selector;
            myChannelName = name;
            // Without a named subscriber id this constructor stores -1, while the parameterless
            // constructor leaves 0.
            myNamedSubscriberID = -1;
        }


        public nSubscriptionAttributes(string name, string selector, long eid, long namedSubscriberID)
        {
            myEID = eid;
            mySelector = selector;
            myChannelName = name;
            myNamedSubscriberID = namedSubscriberID;
        }


        public virtual string getChannelName()
        {
            return myChannelName;
        }


        public virtual string getSelector()
        {
            return mySelector;
        }


        public virtual long getEID()
        {
            return myEID;
        }


        public virtual long getNamedSubscriberID()
        {
            return myNamedSubscriberID;
        }


        public virtual void writeExternal(fEventOutputStream oos)
        {
            oos.writeString(myChannelName);
            oos.writeString(mySelector);
            oos.writeLong(myEID);
            oos.writeLong(myNamedSubscriberID);
        }


        public virtual void readExternal(fEventInputStream ois)
        {
            myChannelName = ois.readString();
            mySelector = ois.readString();
            myEID = ois.readLong();
            myNamedSubscriberID = ois.readLong();
        }
    }
}
