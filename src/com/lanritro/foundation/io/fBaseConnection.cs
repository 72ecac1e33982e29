using System.IO;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.security;

namespace com.lanritro.foundation.io
{
    /// <summary>
    /// A single connection: its streams, subject and ids, reading and writing events, traffic
    /// counters, and listeners on the output queue. As an fExternalable, its state can also be
    /// written and read. write comes in three forms. block chooses whether to wait, and
    /// notifyImmediatly chooses between notifying at once and queuing the notice for the next read.
    /// Each form returns false when the event could not be posted. The Tx and Rx counters, times
    /// and byte counts report traffic; the Last variants hold the latest values. The long
    /// addConnectionQueueListener form chooses which kinds of notice the listener gets.
    /// </summary>
    public interface fBaseConnection : fExternalable
    {
        /// <summary>
        /// 	This method should return a reference to the input stream from the socket
        /// 	or fPipedInputStream where appropriate
        /// 	@return fInputStream valid input stream
        /// 	@see fPipedInputStream
        /// </summary>
        Stream getSockInputStream();

        /// <summary>
        /// 	This method should return a reference to the output stream from the socket
        /// 	or fPipedTransmitInputStream where appropriate
        /// 	@return fOutputStream valid output stream
        /// 	@see fPipedOutputStream
        /// </summary>
        Stream getSockOutputStream();

        /// <summary>
        /// 	Attaches this connection to a subject.
        /// 	@return the subject for this connection
        /// </summary>
        fSubject getSubject();

        /// <summary>
        /// 	Returns the Name given to the connection
        /// 	@return name
        /// </summary>
        string getID();

        /// <summary>
        /// Read separately from getID; the two are distinct strings.
        /// </summary>
        string getLocalID();

        /// <summary>
        /// 	This method closes the connection and cleans up its resources
        /// </summary>
        void close();

        /// <summary>
        /// 	Is the connection active
        /// 	@return boolean alive?
        /// </summary>
        bool isAlive();

        /// <summary>
        /// 	Write this event to this connection.
        /// 	@param e event
        /// 	@return true if it was succesfully posted
        /// </summary>
        bool write(fBaseEvent e);

        /// <summary>
        /// 	Write this event to this connection and control the blocking characteriscs
        /// 	@param e the event object to send
        /// 	@param block should this function be blocking or not
        /// 	@return true if its posted otherwise false
        /// </summary>
        bool write(fBaseEvent e, bool block);

        /// <summary>
        /// 	Writes to this connection and controls the blocking flags and notifies this
        /// 	object immediatly or to put it into an array for notification on the next
        /// 	read.
        /// 	@param e the event to send
        /// 	@param block blocking based
        /// 	@param notifyImmediatly if true will notify the responder otherwise will
        /// 	just put the notification on an array to be sent on the next read.
        /// 	@return boolean true if it was able to post the object
        /// </summary>
        bool write(fBaseEvent e, bool block, bool notifyImmediatly);

        /// <summary>
        /// 	Gets an event from this connection
        /// 	@return Object
        /// </summary>
        fBaseEvent read();

        /// <summary>
        /// 	@return
        /// </summary>
        int getLastTxEventId();

        /// <summary>
        /// 	@return
        /// </summary>
        int getLastRxEventId();

        /// <summary>
        /// 	@return
        /// </summary>
        long getQueueSize();

        /// <summary>
        /// 	@return
        /// </summary>
        long getEventTxCount();

        /// <summary>
        /// 	@return
        /// </summary>
        long getEventRxCount();

        /// <summary>
        /// 	@return
        /// </summary>
        long getLastTxTime();

        /// <summary>
        /// 	@return
        /// </summary>
        long getLastRxTime();

        /// <summary>
        /// 	@return
        /// </summary>
        long getOutputByteCount();

        /// <summary>
        /// 	@return
        /// </summary>
        long getInputByteCount();

        /// <summary>
        /// 	@return
        /// </summary>
        long getLastOutputByteCount();

        /// <summary>
        /// 	@return
        /// </summary>
        long getLastInputByteCount();

        /// <summary>
        /// 	Adds a listener to the output queue that will provide notification of
        /// 	limits being breached, such as LWM, HWM, time thresholds on write and
        /// 	stalled reads
        /// 	@param listener listener to receive notifications
        /// </summary>
        void addConnectionQueueListener(fConnectionQueueListener listener);

        /// <summary>
        /// 	Adds a listener to the output queue that will provide notification of
        /// 	limits being breached, such as LWM, HWM, time thresholds on write and
        /// 	stalled reads
        /// 	@param listener listener to receive notifications
        /// 	@param hwm notify of push limits
        /// 	@param lwm notify of lwm limits
        /// 	@param access notify of time since last read time threshold
        /// 	@param push notify of time since last write threshold
        /// 	@param blocked notify of
        /// </summary>
        void addConnectionQueueListener(fConnectionQueueListener listener, bool hwm, bool lwm, bool access, bool push,
                                        bool blocked);

        /// <summary>
        /// Sets the size of this connection's buffer. establishConnection also takes a bufSize when
        /// the connection is made.
        /// </summary>
        void setBufferSize(int size);
    }
}
