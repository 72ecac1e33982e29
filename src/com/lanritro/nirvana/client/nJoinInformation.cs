using System;
using System.Linq;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Defines class that holds information on the nJoinNode, whether it is the source or the destination, etc.
    /// </summary>
    public sealed class nJoinInformation
    {
        private readonly bool MYallowPurgeRequests;
        private readonly String myChannel;
        private readonly int myHopCount;
        private readonly bool MYisSource;
        private readonly long myLastEID;
        private readonly String mySelector;
        private readonly bool isArchivalFlag;

        /// <summary>
        /// All fields are readonly, so a join information object never changes after it is built.
        /// </summary>
        public nJoinInformation( String channelName, int hopCount, 
            String selector, bool source, long lastEID, bool allowPurge, 
            bool archival)
        {
            this.myChannel = channelName;
            this.myHopCount = hopCount;
            this.mySelector = selector;
            this.MYisSource = source;
            this.myLastEID = lastEID;
            this.MYallowPurgeRequests = allowPurge;
            this.isArchivalFlag = archival;
        }


        /// <summary>
        /// Returns the destination or null if source is false.
        /// </summary>
        public String getDestination()
        {
            // One channel field serves both roles; isSource decides whether it is reported as the
            // destination or as the source.
            if (!this.MYisSource)
            {
                return null;
            }
            return myChannel;
        }


        /// <summary>
        /// Returns the source or null if source is true.
        /// </summary>
        public String getSource()
        {
            // This is the mirror of getDestination, so exactly one of the two methods returns
            // null.
            if (MYisSource == true)
            {
                return null;
            }
            return myChannel;
        }


        /// <summary>
        /// Returns the selector of the node as set on the destination.
        /// </summary>
        public String getSelector()
        {
            return mySelector;
        }

        /// <summary>
        /// Returns the number of hops from the source of this join node.
        /// </summary>
        public int getHopCount()
        {
            return myHopCount;
        }

        /// <summary>
        /// Returns the last event id from which data was read or
        /// was to start being read.
        /// </summary>
        public long getLastEID()
        {
            return myLastEID;
        }


        /// <summary>
        /// Returns whether the node is the source or destination.
        /// </summary>
        public bool isSource()
        {
            return MYisSource;
        }

        /// <summary>
        /// Returns whether this join mode will allow purge requests to be sent
        /// from the destination.
        /// </summary>
        public bool allowPurgeRequests()
        {
            return MYallowPurgeRequests;
        }

        /// <summary>
        /// Returns whether the join node is an archival join - 
        /// a join with last EID = -1 (last EID = last EID on destination, not the source).
        /// </summary>
        public bool isArchival()
        {
            return isArchivalFlag;
        }

    }
}
