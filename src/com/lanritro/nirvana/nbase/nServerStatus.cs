using System;
using System.Collections;
using System.IO;
using System.Text;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase
{
    /// <summary>
    /// 	The nServerStatus class is a container class which holds a snapshot of the
    /// 	current state of the realm server, it can be retrieved via the realm manager
    /// 	calls in the nSession class. See nSession.getRealmManager for further
    /// 	information. The container classes for Channel,Interface and Connection are
    /// 	stored in arrays
    /// @version 3.0
    /// @see nSession
    /// @since 3.0
    /// </summary>
    public class nServerStatus : fExternalable
    {
        /// <summary>
        /// The one-letter keys name the entries of myData as they travel in the snapshot. Whoever
        /// writes the snapshot must use the same keys, so changing one stops the matching getter
        /// from finding its value.
        /// </summary>
        private static readonly UTF8Encoding encoding = new UTF8Encoding();
        private static readonly byte[] sTotMem = encoding.GetBytes("a");
        private static readonly byte[] sFreeMem = encoding.GetBytes("b");
        private static readonly byte[] sThreads = encoding.GetBytes("c");
        private static readonly byte[] sName = encoding.GetBytes("d");
        private static readonly byte[] sTotCon = encoding.GetBytes("e");
        private static readonly byte[] sTotPub = encoding.GetBytes("f");
        private static readonly byte[] sTotSub = encoding.GetBytes("g");
        private static readonly byte[] sDate = encoding.GetBytes("h");
        private static readonly byte[] sStart = encoding.GetBytes("i");
        private static readonly byte[] sAclCount = encoding.GetBytes("j");
        private static readonly byte[] sRealmCount = encoding.GetBytes("k");
        /// <summary>
        /// setThreadPoolData stores under this key and getThreadPoolData reads under it, so both
        /// must keep using the same value.
        /// </summary>
        private const string sThreadPools = "l";
        /// <summary>
        /// Only readExternal creates this dictionary. Every getter and setThreadPoolData therefore
        /// need readExternal to have run first, or they meet a null reference.
        /// </summary>
        private fEventDictionary myData;
        /// <summary>
        /// Holds nChannelStatus entries only. writeExternal casts each entry to that type, and
        /// getChannelStatus returns this list.
        /// </summary>
        private ArrayList myChannelStatus;
        private ArrayList myConnectionStatus;
        private ArrayList myInterfaceStatus;

        /// <summary>
        /// 	Sets the Interface status for the server
        /// 	@param status The status of the Interfaces
        /// @since 3.0
        /// </summary>
        public virtual void setInterfaceStatus(ArrayList status)
        {
            // The list is kept by reference, not copied, so later changes by the caller show up
            // here. writeExternal casts every entry to nInterfaceStatus and reads Count, so the
            // list must be non-null and hold only that type.
            myInterfaceStatus = status;
        }

        /// <summary>
        /// 	Sets the ThreadPoolStatus for the Realm
        /// 	@param thread The ThreadPoolStatus
        /// @since 3.0
        /// </summary>
        public virtual void setThreadPoolData(fEventDictionary thread)
        {
            // Stored in the same dictionary as the scalar values, so readExternal replaces it
            // along with them.
            myData.put(sThreadPools, thread);
        }

        /// <summary>
        /// 	Retrieves the ThreadPoolStatus for the Realm
        /// 	@return The ThreadPoolStatus
        /// @since 3.0
        /// </summary>
        public virtual fEventDictionary getThreadPoolData()
        {
            return (fEventDictionary) myData.get(sThreadPools);
        }

        /// <summary>
        /// 	Sets the Connection status for the server
        /// 	@param connections The status of the connection
        /// @since 3.0
        /// </summary>
        public virtual void setConnectionStatus(ArrayList connections)
        {
            // Kept by reference. writeExternal needs it non-null and holding only
            // nConnectionStatus entries.
            myConnectionStatus = connections;
        }

        /// <summary>
        /// 	Gets the total memory for the server
        /// 	@return long The total memory amount
        /// @since 3.0
        /// </summary>
        public virtual long getTotalMemory()
        {
            return myData.getLong(sTotMem);
        }

        /// <summary>
        /// 	Gets the free memory on the server
        /// 	@return long The free memory amount
        /// @since 3.0
        /// </summary>
        public virtual long getFreeMemory()
        {
            return myData.getLong(sFreeMem);
        }


        /// <summary>
        /// 	Gets the number of Threads the server has
        /// 	@return int The number of Threads
        /// @since 3.0
        /// </summary>
        public virtual int getNoThreads()
        {
            return myData.getInt(sThreads);
        }


        /// <summary>
        /// 	Gets the Realm name
        /// 	@return String The Realm's Name
        /// @since 3.0
        /// </summary>
        public virtual string getRealmName()
        {
            return myData.getString(sName);
        }


        /// <summary>
        /// 	Gets the number of publishes that the server has received since startup
        /// 	@return long The no. of publishes
        /// @since 3.0
        /// </summary>
        public virtual long getTotalPublishes()
        {
            return myData.getLong(sTotPub);
        }


        /// <summary>
        /// 	Gets the number of subscriptions the server had received since startup
        /// 	@return the no. of subscriptions
        /// @since 3.0
        /// </summary>
        public virtual long getTotalSubscriptions()
        {
            return myData.getLong(sTotSub);
        }


        /// <summary>
        /// 	Gets the total number of connections that made to the server since startup
        /// 	@return the no. of connections
        /// @since 3.0
        /// </summary>
        public virtual long getTotalConnections()
        {
            return myData.getLong(sTotCon);
        }


        /// <summary>
        /// 	Gets the current date on the server
        /// 	@return the current Date
        /// @since 3.0
        /// </summary>
        public virtual DateTime getDate()
        {
            // The date is carried as a millisecond count and turned into a DateTime only on read.
            return nConstants.milliToDateTime(myData.getLong(sDate));
        }


        /// <summary>
        /// 	Gets the time the server was started
        /// 	@return the start time
        /// @since 3.0
        /// </summary>
        public virtual DateTime getStartTime()
        {
            return nConstants.milliToDateTime(myData.getLong(sStart));
        }


        /// <summary>
        /// 	Gets the number of Realms that this server is aware of and conencted to
        /// 	@return number of Realms
        /// @since 3.0
        /// </summary>
        public virtual int getTotalRealms()
        {
            return myData.getInt(sRealmCount);
        }


        /// <summary>
        /// 	Returns the Access Control List change number. This can be used for
        /// 	synchronising the ACL information across multiple realms
        /// 	@return int ACL change number
        /// @since 3.1
        /// </summary>
        public virtual int aclChangeNo()
        {
            return myData.getInt(sAclCount);
        }


        /// <summary>
        /// 	Gets the Status of all the Interfaces
        /// 	@return the Interface status.
        /// @since 3.0
        /// </summary>
        public virtual ArrayList getInterfaceStatus()
        {
            return myInterfaceStatus;
        }


        /// <summary>
        /// 	Gets the status of all the channels
        /// 	@return the channel status
        /// @since 3.0
        /// </summary>
        public virtual ArrayList getChannelStatus()
        {
            return myChannelStatus;
        }


        /// <summary>
        /// 	Gets the status of all the connections for this server
        /// 	@return the Connection Status
        /// @since 3.0
        /// </summary>
        public virtual ArrayList getConnectionStatus()
        {
            return myConnectionStatus;
        }


        /// <summary>
        /// 
        /// 	@param ois
        /// 	@throws IOException
        /// </summary>
        public virtual void readExternal(fEventInputStream ois)
        {
            // A fresh dictionary replaces any earlier one, so reading into a used instance drops
            // its old values rather than merging with them.
            myData = new fEventDictionary();
            myData.readExternal(ois);

            // Each list comes after an int count. The order is channels, then connections, then
            // interfaces, and must match writeExternal exactly. A count of 0 yields an empty list,
            // never null.
            int sz = ois.readInt();
            myChannelStatus = new ArrayList();

            for (int i = 0; i < sz; i++)
            {
                nChannelStatus channelStatus = new nChannelStatus();
                channelStatus.readExternal(ois);
                myChannelStatus.Add(channelStatus);
            }

            sz = ois.readInt();
            myConnectionStatus = new ArrayList();

            for (int i = 0; i < sz; i++)
            {
                nConnectionStatus connStatus = new nConnectionStatus();
                connStatus.readExternal(ois);
                myConnectionStatus.Add(connStatus);
            }

            sz = ois.readInt();
            myInterfaceStatus = new ArrayList();

            for (int i = 0; i < sz; i++)
            {
                nInterfaceStatus iStatus = new nInterfaceStatus();
                iStatus.readExternal(ois);
                myInterfaceStatus.Add(iStatus);
            }
        }


        /// <summary>
        /// 
        /// 	@param oos
        /// 	@throws IOException
        /// </summary>
        public void writeExternal(fEventOutputStream oos)
        {
            // Same order as readExternal: dictionary, then the channel, connection and interface
            // lists, each with its count first.
            myData.writeExternal(oos);

            oos.writeInt(myChannelStatus.Count);
            for (int i = 0; i < myChannelStatus.Count; i++)
            {
                nChannelStatus channelStatus = (nChannelStatus) myChannelStatus[i];
                channelStatus.writeExternal(oos);
            }

            oos.writeInt(myConnectionStatus.Count);
            for (int i = 0; i < myConnectionStatus.Count; i++)
            {
                nConnectionStatus connStatus = (nConnectionStatus) myConnectionStatus[i];
                connStatus.writeExternal(oos);
            }

            oos.writeInt(myInterfaceStatus.Count);
            for (int i = 0; i < myInterfaceStatus.Count; i++)
            {
                nInterfaceStatus iStatus = (nInterfaceStatus) myInterfaceStatus[i];
                iStatus.writeExternal(oos);
            }
        }


        /// <summary>
        /// 	The size of the class
        /// 	@return size
        /// @since 3.0
        /// </summary>
        public virtual int getSize()
        {
            return 0;
        }
    }
}
