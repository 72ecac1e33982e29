/*
 * Base for durables, holding the owning channel and the list of open viewers. Viewers add and
 * remove themselves through viewerAdded and viewerDeleted, which lock the list. close closes every
 * viewer registered at the time of the call.
 */
using System;
using System.Collections.Generic;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Supertype for durable implementations.
	/// </summary>

    public abstract class nDurable : nNamedObject
	{
        public const long DEFAULT_START_EID = -1;
        protected internal List<nDurableViewer> durableViewers;
        protected internal nChannelImpl channel;
        public abstract void remove(long eid);
        public abstract void remove(long start, long end);
        public abstract void removeAll();
        public abstract void remove(String filter);
        public abstract nDurableViewer createViewer();
        public abstract void acknowledge(nConsumeEventToken eventToken, bool isSynchronous);
        public abstract void rollback(nConsumeEventToken eventToken, bool isSynchronous);

        /// <summary>
        /// The base arguments take eid before id, and priority is passed as false.
        /// </summary>
        internal nDurable(nChannelImpl channel, String name, long id, long eid, bool persistent, bool clusterWide, long length, String selector) :
			base(name, eid, id, persistent, clusterWide, false, length, selector)
		{
			this.channel = channel;
            this.durableViewers = new List<nDurableViewer>();
		}
        internal nChannelImpl getChannel()
        {
            return channel;
        }

        internal void viewerAdded(nDurableViewer viewer)
        {
            lock (durableViewers)
            {
                durableViewers.Add(viewer);
            }
        }

        internal void viewerDeleted(nDurableViewer viewer)
        {
            lock (durableViewers)
            {
                durableViewers.Remove(viewer);
            }
        }

        internal void close()
        {
            // The list is copied under the lock and the viewers are closed outside it. Closing a
            // viewer such as nBaseTopicDurableViewer calls viewerDeleted, which removes it from
            // the list and would break a foreach over that list.
            List<nDurableViewer> v = new List<nDurableViewer>();
            lock (durableViewers)
            {
                foreach (nDurableViewer durableViewer in durableViewers)
                {
                    v.Add(durableViewer);
                }
            }
            foreach (nDurableViewer durableViewer in v)
            {
                durableViewer.close();
            }
            v.Clear();
        }
	}
}
