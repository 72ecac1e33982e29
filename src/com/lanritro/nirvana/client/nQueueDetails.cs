using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Status class for a single queue that holds details about its current state, 
    /// e.g. number of events stored, lowest event time held and highest event time held.
    /// </summary>
    public class nQueueDetails
    {
        readonly long myFirstEventTime;

        readonly long myLastEventTime;

        readonly int myNoEvents;

        readonly int myNoOfReaders;

        readonly long myTotalSize;

        /// <summary>
        /// This is a snapshot taken from one server response; its values do not change after
        /// construction.
        /// </summary>
        internal nQueueDetails(nGetDetails resp)
        {
            myNoOfReaders = resp.getNoOfReaders();
            myNoEvents = resp.getNoOfEvents();
            myFirstEventTime = resp.getFirstEventTime();
            myLastEventTime = resp.getLastEventTime();
            // The total size is the memory size in bytes as reported by the server.
            myTotalSize = resp.getTotalMemorySize();
        }

        /// <summary>
        /// Gets the current number of readers connected to the queue.
        /// <para>
        /// The current Nirvana servers maintain a queue series per connected subscriber, this will be removed in future versions.
        /// </para>
        /// </summary>
        /// <returns>the number of current readers on the queue</returns>
        public int getNoOfReaders()
        {
            return myNoOfReaders;
        }

        /// <summary>
        /// Gets the number fo events currently stored by the queue
        /// </summary>
        /// <returns>the number of events</returns>
        public int getNoOfEvents()
        {
            return myNoEvents;
        }

        /// <summary>
        /// Gets the total memory size of the queue in bytes
        /// </summary>
        /// <returns>total size in bytes</returns>
        public long getTotalMemorySize()
        {
            return myTotalSize;
        }

        /// <summary>
        /// Gets the timestamp of the oldest event on the queue
        /// </summary>
        /// <returns>currently a timestamp in milliseconds</returns>
        public long getFirstEventTime()
        {
            return myFirstEventTime;
        }

        /// <summary>
        /// Gets the timestamp of the newest event on the queue
        /// </summary>
        /// <returns>currently a timestamp in milliseconds</returns>
        public long getLastEventTime()
        {
            return myLastEventTime;
        }
    }
}
