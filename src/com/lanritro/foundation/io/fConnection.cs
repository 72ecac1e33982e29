using System;
using com.lanritro.foundation.fbase;

namespace com.lanritro.foundation.io {
/// <summary>
/// Wraps a driver with event streams and a write queue. Writes are pushed onto the queue and reach
/// the wire through the write handler calling actualWrite; reads are done directly by the caller
/// through read().
/// </summary>
public class fConnection : fBaseConnection, fExternalable, fQueueHandler {

    public bool alive;

    public long blockedFor;

    /** Reference to Event In stream */
    public fEventInputStream eventIn;

    /** Reference to Event Out stream */
    public fEventOutputStream eventOut;

    /** UID of the connected client/server/blank */
    public String id;

    public long inWriteTime;

    public long inWriteLastEventRXCount;

    public bool _inWrite;

    public  bool isBlocked;

    public fConnectionQueueListener listener;

    public String localId;

    public int myAccessWaitLimit;

    protected com.lanritro.foundation.io.fCloseListener myCloseListener;

    protected Object myCloseObject;

    private int myCurrentResponseTime;

    /** Reference to thread manager for this connection */
    protected com.lanritro.foundation.drivers.fDriver myDriver;

    /** Event RX Count */
    public long myEventRxCount;

    /** Event TX count */
    public long myEventTxCount;

    /** event factory */
    public fBaseEventFactory myFactory;

    protected fConnectionHandler myHandler;

    /** Reference to the manager dealing with Keep-Alives & Max. Times */
    public fConnectionKeepAlive myKeepAlive;

    public long myLastBytesIn;

    public long myLastBytesOut;

    public int myLastRxEventId;

    /** Time of previous event read */
    public long myLastRxTime;

    /** EVENT ID Written*/
    public int myLastTxEventId;

    /** Time of previous event write */
    public long myLastTxTime;

    private int myMaxResponseTime;

    private int myMinResponseTime;

    public int myPushWaitLimit;

    public int myQueueBlockLimit;

    public int myQueueBlockWeighting;

    private com.lanritro.foundation.security.fSubject myRemoteSubject;

    protected long myUniqueId;

    protected com.lanritro.foundation.fbase.fQueueHandler myWriteHandler;

    public com.lanritro.foundation.fbase.fProcessQueue queue;

    private bool recvAcc;

    private bool recvBlock;

    public bool recvHWM;

    public bool recvLWM;

    private bool recvPush;

    private bool supportThreadPools;

    public bool pauseWrites;

    private fOutOfBandEventHandler[] myOOBHandlers;

    /// <summary>
    /// Reading this property while a write is in progress turns inWriteTime from the start tick
    /// into the elapsed ticks. A second read while still in a write then subtracts an elapsed value
    /// rather than a start tick, so the result is only meaningful on the first read.
    /// </summary>
    public bool inWrite
    {
        get
        {
            if (_inWrite)
            {
                inWriteTime = fTimer.getTicks() - inWriteTime;
            }
            return _inWrite;
        }
        set
        {
            _inWrite = value;
            // Setting true stamps the start tick and the receive count at that moment. Setting
            // false zeroes both so a stale start is never reused.
            if (value)
            {
                inWriteTime = fTimer.getTicks();
                inWriteLastEventRXCount = myEventRxCount;
            }
            else
            {
                inWriteTime = 0;
                inWriteLastEventRXCount = 0;
            }
        }
    }

    /// <summary>
    /// Shared by every connection; createConnection always goes through this factory.
    /// </summary>
    public static fConnectionFactory myConnectionFactory = new fDefaultConnectionFactory();

    public fConnection()
    {
    }

    public fConnection(
        com.lanritro.foundation.drivers.fDriver aDriver,
        fBaseEventFactory factory,
        bool doThreadedQueue)
        : this(aDriver, factory, doThreadedQueue, true)
    {
    }

    public fConnection(
        com.lanritro.foundation.drivers.fDriver aDriver,
        fBaseEventFactory factory,
        bool doThreadedQueue,
        bool enablePriority)
    {
        alive = true;
        myFactory = factory;
        id = aDriver.getId();
        localId = aDriver.getLocalId();
        myDriver = aDriver;
        // Seeded at construction so getLastTxTime measures from creation rather than returning 0
        // before the first write.
        myLastTxTime = fTimer.getTicks();
        // Any failure here is logged and marks the connection as not alive; streams, queue or
        // keep-alive may then be null. Later calls that touch them will then throw.
        try
        {
            eventOut =
                new fEventOutputStream(aDriver.getOutputStream(), myFactory);
            eventIn = new fEventInputStream(aDriver.getInputStream(), myFactory);
            // This constructor never enables thread pooling and always registers no out-of-band
            // handlers.
            setupQueue(
                doThreadedQueue,
                false,
                fConnectionSettings.sMyWriteHandlerType,
                enablePriority);
            setupKeepAlive();
            myAccessWaitLimit = fConnectionSettings.getAccessWaitLimit();
            myPushWaitLimit = fConnectionSettings.getPushWaitLimit();
            myQueueBlockLimit = fConnectionSettings.getBlockLimit();
            myQueueBlockWeighting = fConnectionSettings.getBlockWeighting();
        }
        catch (System.Exception exception)
        {
            alive = false;
            fLogger.println(fLogger.sSuccess, "IO Exception " + exception.Message);
        }
    }

    public fConnection(
        com.lanritro.foundation.drivers.fDriver aDriver,
        fEventOutputStream ostream,
        fEventInputStream istream,
        fBaseEventFactory factory,
        bool doThreadedQueue)
        : this(aDriver, ostream, istream, factory, doThreadedQueue, false)
    {
    }

    /// <summary>
    /// Unlike the driver-stream constructor, this one takes prebuilt streams, always enables
    /// priority queuing, and registers the multicast handler on out-of-band id 121.
    /// </summary>
    public fConnection(
        com.lanritro.foundation.drivers.fDriver aDriver,
        fEventOutputStream ostream,
        fEventInputStream istream,
        fBaseEventFactory factory,
        bool doThreadedQueue,
        bool threadPooling)
    {
        alive = true;
        myFactory = factory;
        id = aDriver.getId();
        localId = aDriver.getLocalId();
        myDriver = aDriver;
        myLastTxTime = fTimer.getTicks();
        try
        {
            eventOut = ostream;
            eventIn = istream;
            supportThreadPools = threadPooling;
            setupQueue(
                doThreadedQueue,
                threadPooling,
                fConnectionSettings.sMyWriteHandlerType,
                true);
            setupKeepAlive();
            myAccessWaitLimit = fConnectionSettings.getAccessWaitLimit();
            myPushWaitLimit = fConnectionSettings.getPushWaitLimit();
            myQueueBlockLimit = fConnectionSettings.getBlockLimit();
            myQueueBlockWeighting = fConnectionSettings.getBlockWeighting();
            // Id 121 must not already be an event id in myFactory, or registerOOBHandler throws
            // and the catch below swallows it.
            registerOOBHandler(
                121,
                com.lanritro.foundation.drivers.multicast.fMulticastManager.getInstance());
        }
        catch (System.Exception exception)
        {
            fLogger.println(fLogger.sSuccess, "IO Exception " + exception.Message);
        }
    }

    /**
     * Returns the number of bytes written.
     */
    public long getOutputByteCount()
    {
        return eventOut.getByteCount();
    }

    /**
     * Returns the number of bytes read.
     */
    public long getInputByteCount()
    {
        return eventIn.getByteCount();
    }

    /**
     * Returns the number of bytes written since the last call to this
     * method or to getByteCount.
     */
    public long getLastOutputByteCount()
    {
        // Returns the bytes written since the total recorded at the previous call.
        long current = eventOut.getByteCount();
        long lRet = current - myLastBytesOut;
        myLastBytesOut = current;
        return lRet;
    }

    /**
     * Returns the number of bytes read since the last call to this
     * method or to getByteCount.
     */
    public long getLastInputByteCount()
    {
        long current = eventIn.getByteCount();
        long lRet = current - myLastBytesIn;
        myLastBytesIn = current;
        return lRet;
    }

    /**
     * Returns the number of events written
     */
    public long getEventTxCount()
    {
        return myEventTxCount;
    }

    /**
     * Returns the number of events read
     */
    public long getEventRxCount()
    {
        return myEventRxCount;
    }

    /**
     * Gets the time since the last write of the connection
     * @return The time since the last write of the connection
     */
    public long getLastTxTime()
    {
        // A zero stamp means nothing has been recorded yet; 0 is returned instead of the current
        // tick count.
        if (myLastTxTime != 0)
            return fTimer.getTicks() - myLastTxTime;
        return 0;
    }

    /**
     * Gets the time since the last read of the connection
     * @return The time since the last read of the connection
     */
    public long getLastRxTime()
    {
        if (myLastRxTime != 0)
            return fTimer.getTicks() - myLastRxTime;
        return 0;
    }

    public int getLastTxEventId()
    {
        return myLastTxEventId;
    }

    public int getLastRxEventId()
    {
        return myLastRxEventId;
    }

    /**
     * Sets the maximum/initial buffer size of the input stream.
     *
     * @param size New maximum/initial buffer size in bytes.
     */
    public void setBufferSize(int size)
    {
        eventIn.setMaxBufferSize(size);
    }

    /**
     * Gets the output queue size for the connection. This includes
     * all queues
     */
    public long getQueueSize()
    {
        return queue.size();
    }

    /**
     * Gets the input Stream of the underlying driver
     */

    public System.IO.Stream getSockInputStream()
    {
        try
        {
            return (myDriver.getInputStream());
        }
        catch (System.Exception e)
        {
            throw new System.Exception(e.Message);
        }
    }

    /**
     * Gets the Output Stream of the underlying driver
     */

    public System.IO.Stream getSockOutputStream()
    {
        try
        {
            return (myDriver.getOutputStream());
        }
        catch (System.Exception e)
        {
            throw new System.Exception(e.Message);
        }
    }

    /**
     * Get the current subject for the remote and our local _engine
     * both sent into the driver when we established the connection
     *
     * @return fSubject subject represending., user, server
     */
    public com.lanritro.foundation.security.fSubject getSubject()
    {
        // Fetched lazily from the driver once, then cached. readExternal replaces it with the
        // deserialised subject.
        if (myRemoteSubject == null)
        {
            myRemoteSubject = myDriver.getSubject();
        }

        return myRemoteSubject;
    }

    /**
     * Gets the uid of the remote realm server.
     * @return The UID
     */
    public String getID()
    {
        return id;
    }

    public String getLocalID()
    {
        return localId;
    }

    /**
     * Closes the connection instance, stopping the engine or server, cleaning up
     * @see com.lanritro.nirvana.base.io.fConnection
     */
    public void close()
    {
        close(true);
    }

    /**
     * Query function to test if associated socket active
     * @return True if the connection is operational
     */
    public bool isAlive()
    {
        return alive;
    }

    /**
     * Writes an object to the output stream. Always returns true.
     *
     * @param e Fully formed event for writing
     * @exception Exception when the connection is closed.
     * @see com.lanritro.nirvana.base.io.fConnection
     * @see	fEventInputStream#readEvent
     */
    public bool write(fBaseEvent e)
    {
        // This overload pushes without the lock, suspension checks or listener alerts used by
        // write(e, block, notify).
        if (alive)
            queue.push(e);
        else
            throw new System.Exception("Connection closed");
        return true;
    }

    /**
     * Writes an object to the output stream. With the block attribute set
     * to true this call waits while the connection queue is full. If you
     * set it to false then writes fail in the event of a full connection queue.
     *
     * @param e Fully formed event for writing
     * @see com.lanritro.nirvana.base.io.fConnection
     * @see	fEventInputStream#readEvent
     * @return true if the write was succesful
     */
    public bool write(fBaseEvent e, bool block)
    {
        return write(e, block, true);
    }

    /**
     * Writes an object to the output stream. With the block attribute set
     * to true this call waits while the connection queue is full. If you
     * set it to false then writes fail in the event of a full connection queue.
     *
     * @param e Fully formed event for writing
     * @see com.lanritro.nirvana.base.io.fConnection
     * @see    fEventInputStream#readEvent
     * @return true if the write was succesful
     */
    public bool write(fBaseEvent e, bool block, bool notifyImmediatly)
    {
        // With a listener attached, all blocking, timing and alert logic is handled by
        // writeWithListener instead.
        if (listener != null)
        {
            return writeWithListener(e, block, notifyImmediatly);
        }

        if (!alive)
            throw new System.Exception("Connection closed");
        bool lockTaken = false;
        com.lanritro.foundation.fbase.fProcessQueue obj = null;

        try
        {
            // The queue object doubles as the monitor. The write handler and close() wait or pulse
            // on the same object.
            System.Threading.Monitor.Enter(obj = queue, ref lockTaken);

            // The event is always enqueued first; a full queue only decides whether this call
            // waits or throws afterwards. A "Full Queue" exception therefore still leaves the
            // event queued.
            queue.push(e, notifyImmediatly);
            if (queue.isSuspended()) {
                if (block)
                {
                    while (queue.isSuspended() && alive)
                    {
                        try
                        {
                            // Short 5 ms waits re-check both suspension and alive, so a close()
                            // from another thread ends the wait within one interval.
                            System.Threading.Monitor.Wait(queue, 5);
                        }
                        catch (System.Exception) { }
                    }
                }
                else
                    throw new System.Exception("Full Queue");
            }
        }
        finally
        {
            if (lockTaken)
                System.Threading.Monitor.Exit(obj);
        }

        return true;
    }

    /**
     * Reads an event from the input stream. This method is NOT thread
     * safe. It should only be called from inside a
     * fConnectionHandler eventReceived callback.
     *
     * @return the event read from the input stream or null if an error occurred.
     */
    public fBaseEvent read()
    {

        // bytesRead is computed but never used or stored.
        long bytesRead = eventIn.getByteCount();
        // Out-of-band ids are dispatched to myOOBHandlers inside the factory read. The array is
        // null until a handler is registered.
        fBaseEvent lRet = myFactory.read(this,myOOBHandlers);
        bytesRead = eventIn.getByteCount() - bytesRead;

        if(lRet!=null)
        myLastRxEventId = lRet.getId();
        // Counted even when the read returned null, so the receive count also includes failed
        // reads.
        myEventRxCount++;

        myLastRxTime = fTimer.getTicks();
        return lRet;
    }

    /**
     * Reads the details of the fConnection from the input stream
     *
     * @param ois The input stream
     * @exception Exception exception in reading external data
     */
    public void readExternal(fEventInputStream ois)
    {
        id = ois.readString();
        alive = ois.readBoolean();
        myRemoteSubject = new com.lanritro.foundation.security.fSubject();
        myRemoteSubject.readExternal(ois);
    }

    /**
     * Writes the current details of the fConnection out to the output stream
     *
     * @param oos            The output stream
     * @exception Exception if it can't write to the stream
     */
    public void writeExternal(fEventOutputStream oos)
    {
        oos.writeString(id);
        oos.writeBoolean(alive);
        getSubject().writeExternal(oos);
    }

    public void addConnectionQueueListener(fConnectionQueueListener p_listener)
    {
        // This overload turns on every alert type. Only one listener is held, and a later call
        // replaces it.
        listener = p_listener;
        recvHWM = true;
        recvLWM = true;
        recvAcc = true;
        recvPush = true;
        recvBlock = true;
    }

    public void addConnectionQueueListener(
        fConnectionQueueListener p_listener,
        bool hwm,
        bool lwm,
        bool access,
        bool push,
        bool blocked)
    {
        listener = p_listener;
        recvHWM = hwm;
        recvLWM = lwm;
        recvAcc = access;
        recvPush = push;
        recvBlock = blocked;
    }

    public void processObject(Object anObject, long queueSize, bool allowClose)
    {
    }

    public void reachedHWM()
    {
    }
    public void reachedLWM()
    {
    }

    public static void setupKeepAliveThreadPool()
    {
        fConnectionKeepAlive.setupKeepAliveThreadPool();
    }

    public static fConnection createConnection(
        com.lanritro.foundation.drivers.fDriverFactory driverFactory,
        fBaseEventFactory eventFactory,
        int bufSize,
        bool enableCompression,
        int version)
    {
        return myConnectionFactory.establishConnection(
            driverFactory,
            eventFactory,
            bufSize,
            enableCompression,
            version);
    }

    public static long getKeepAlive()
    {
        return fConnectionKeepAlive.sKeepAliveTimer;
    }

    /**
      * Set the time between keep alives
      * @param time The time between keep alives
      */
    public static void setKeepAlive(long time)
    {
        fConnectionKeepAlive.sKeepAliveTimer = time;
    }

    public void setUniqueId(long id)
    {
        myUniqueId = id;
    }

    public long getUniqueId()
    {
        return myUniqueId;
    }

    /// <summary>
    /// A threaded queue gets either the adapted priority queue or a plain queue presized to the
    /// high water mark. Both queue kinds take the same low and high water marks from
    /// fConnectionSettings.
    /// </summary>
    private void setupQueue(
        bool doThreadedQueue,
        bool threadPooling,
        int writeHandler,
        bool doPriority)
    {
        myWriteHandler = createWriteHandler(writeHandler);

        if (doThreadedQueue)
        {
            com.lanritro.foundation.collections.fQueue<Object> q = null;
            if (doPriority)
                q = com.lanritro.foundation.collections.multiq.
                fPriorityQueueFactory.createAdaptedPriorityQueue();
            else
                q = new com.lanritro.foundation.collections.Queue<Object>(fConnectionSettings.getHWMark());
            queue =
                new com.lanritro.foundation.fbase.fProcessThreadedQueue(
                    myWriteHandler,
                    q,
                    fConnectionSettings.getLWMark(),
                    fConnectionSettings.getHWMark());
        }
        else
            queue =
                new com.lanritro.foundation.fbase.fProcessQueue(
                    myWriteHandler,
                    fConnectionSettings.getLWMark(),
                    fConnectionSettings.getHWMark());
    }

    private fConnectionWriteHandler createWriteHandler(int writeHandler)
    {
        // Unknown handler types fall back to direct writing, the same as type 2.
        switch (writeHandler)
        {
            case 2 :
                return new fConnectionDirectWriteHandler(this);
            case 1 :
                return new fConnectionPeakWriteHandler(this);
            case 3 :
                return new fConnectionFlushWriteHandler(this);
            case 4 :
                return new fConnectionQueueWriteHandler(this);
            default :
                return new fConnectionDirectWriteHandler(this);
        }
    }

    private void setupKeepAlive()
    {
        myKeepAlive = new fConnectionKeepAlive(this);
    }

    public void registerHandler(fConnectionHandler handler, Object closeObject)
    {
        // Only one handler is allowed per connection. It receives closeObject when the connection
        // closes.
        if (myHandler != null)
        {
            throw new System.Exception("Handler has already been registered for this connection");
        }

        myHandler = handler;
        myCloseObject = closeObject;
    }

    public int getMaxResponseTime()
    {
        return myMaxResponseTime;
    }

    public int getMinResponseTime()
    {
        return myMinResponseTime;
    }

    public int getCurrentResponseTime()
    {
        return myCurrentResponseTime;
    }

    /**
     * Sets the keepalive for this connection
     */
    public void setCurrentKeepAliveTime(long time)
    {
        myKeepAlive.setKeepAliveTime(time);
    }

    /**
     * Gets the keepalive time for the connection
     */
    public long getcurrentKeepAlive()
    {
        return myKeepAlive.getKeepAliveTime();
    }

    public void setCurrentResponseTime(int myCurrentResponseTime)
    {
        this.myCurrentResponseTime = myCurrentResponseTime;
        // Min starts at 0 and the response time is never set below it unless negative, so the
        // minimum stays 0 for non-negative inputs.
        if (this.myCurrentResponseTime < myMinResponseTime)
        {
            myMinResponseTime = this.myCurrentResponseTime;
        }
        if (this.myCurrentResponseTime > myMaxResponseTime)
        {
            myMaxResponseTime = this.myCurrentResponseTime;
        }
    }

    public com.lanritro.foundation.drivers.fConnectionDetails getConnectionDetails()
    {
        return myDriver.getConnectionDetails();
    }

    public void close(bool wait)
    {
        // alive is cleared first so repeated or concurrent close calls return here. Writers that
        // are blocked see alive false and stop waiting.
        if (!alive)
            return;
        alive = false;
        try
        {
            int count = 0;
            fLogger.log.report(fLogger.sSuccess, "IO : [" + id + "] Closing connection with queue size = " + queue.size());
            if (wait) {

                // This drains for at most 20 waits of 10 ms, about 200 ms, before closing. It
                // stops once one entry or fewer remains.
                while ((queue.size() > 1 && count < 20))
                {
                    bool lockTaken = false;
                    com.lanritro.foundation.fbase.fProcessQueue obj = null;

                    try
                    {
                        System.Threading.Monitor.Enter(obj = queue, ref lockTaken);
                        System.Threading.Monitor.Wait(queue, 10);
                    }
                    finally
                    {
                        if (lockTaken)
                            System.Threading.Monitor.Exit(obj);
                    }

                        count++;
                }
            }
            alive = false;
            try
            {
                myDriver.close();
            } catch (System.Exception)
            {
            }

            try {
                myKeepAlive.close();
            } catch (System.Exception)
            {
                // Ignore
            }
        }
        catch (System.Exception exception)
        {
            fLogger.println(fLogger.sSuccess, "IO Exception " + exception.Message);
        }

        // The queue is closed and listeners are notified even if the driver or keep-alive close
        // failed.
        queue.close();
        if (myCloseListener != null) {
            myCloseListener.closed();
        }
        if (myHandler != null)
        {
            myHandler.closeHandler(myCloseObject);
        }
        if (myWriteHandler != null && myWriteHandler is fConnectionWriteHandler) {
            ((fConnectionWriteHandler) myWriteHandler).close();
        }
    }

    /// <summary>
    /// Pushes with notify false, so the writer is not woken immediately.
    /// </summary>
    public bool writeDelay(fBaseEvent e)
    {
        if (alive)
            queue.push(e,false);
        else
            throw new System.Exception("Connection closed");
        return true;
    }

    public bool wouldBlock()
    {
        return queue.isSuspended();
    }

    public String getSelector()
    {
        return null;
    }

    public bool writeWithListener(
        fBaseEvent e,
        bool block,
        bool notifyImmediatly)
    {
        // This time covers the whole call, including lock acquisition and any blocking. It is
        // compared against myPushWaitLimit after the lock is released.
        long initialWaitTime = fTimer.currentTimeMillis();
        long queueWait = 0;
        if (!alive)
            throw new System.Exception("Connection closed");
        bool lockTaken = false;
        com.lanritro.foundation.fbase.fProcessQueue obj = null;
        try
        {
            System.Threading.Monitor.Enter(obj = queue, ref lockTaken);

            // queueWait times only the push itself, once the lock is held, and is compared against
            // myAccessWaitLimit.
            queueWait = fTimer.currentTimeMillis();
            queue.push(e, notifyImmediatly);
            queueWait = fTimer.currentTimeMillis() - queueWait;
            if (queue.isSuspended())
            {
                if (block)
                {
                    long blockStart = fTimer.currentTimeMillis();
                    bool hwmSend = false;
                    bool blockSend = false;
                    blockedFor = 0;
                    long waitTime = 10;
                    long hwmCounter = 0;
                    long listenerCounter = 0;
                    // Waits start at 10 ms. hwmCounter adds up that nominal wait time, not the
                    // measured time, for the weighting check.
                    while (queue.isSuspended() && alive)
                    {
                        listenerCounter = myEventTxCount;
                        System.Threading.Monitor.Wait(queue, (int) waitTime);
                            hwmCounter += waitTime;
                        // The high water mark alert fires at most once per blocked write.
                        if (!hwmSend && recvHWM)
                        {
                            try
                            {
                                listener.reachedHWM(
                                    queue.getHighWaterMark(),
                                    queue.length());
                            } catch (System.Exception) { }
                            hwmSend = true;
                        }
                        blockedFor = fTimer.currentTimeMillis() - blockStart;

                        // This is read before each wait, so the equality below holds only if no
                        // event was sent during the wait.
                        // The first time the limit is passed only an alert is raised. On later
                        // waits the write throws once the weighted wait has also passed. For
                        // example, with a limit of 1000 and a weighting of 3, it throws after
                        // about 3000 ms of accumulated waits.
                        if (blockedFor > myQueueBlockLimit)
                        {
                            if (!blockSend && recvBlock)
                            {
                                if (listenerCounter == myEventTxCount)
                                {
                                    try
                                    {
                                        listener.reachedQueueBlockLimit(
                                            blockedFor,
                                            queue.length(),
                                            myEventTxCount,
                                            myEventRxCount);
                                        isBlocked = true;
                                    } catch (System.Exception) { }
                                }
                                blockSend = true;
                            } else
                            {
                                // Check for blocked w/Weighting
                                if (queue.isSuspended() && blockedFor > myQueueBlockLimit && recvBlock && (hwmCounter >= (myQueueBlockWeighting * myQueueBlockLimit)) && recvBlock && listenerCounter == myEventTxCount)
                                {
                                    isBlocked = true;
                                    
                                    System.Exception e1 = new System.Exception("Queue blocked and not sending events");
                                    throw (e1);
                                }
                                
                            }
                        }
                    }
                }
                else
                    throw new System.Exception("Full Queue");
            }
        }
        finally
        {
            if (lockTaken)
                System.Threading.Monitor.Exit(obj);
        }
        try
        {
          
            initialWaitTime = fTimer.currentTimeMillis() - initialWaitTime;
            // The alerts below run outside the lock, and any exception a listener throws is
            // swallowed.
            if ((queueWait > myAccessWaitLimit) && recvAcc)
            {
                listener.reachedAccessWaitLimit(
                    queueWait,
                    queue.length(),
                    myEventTxCount,
                    myEventRxCount);
            }
            if ((initialWaitTime > myPushWaitLimit) && recvPush)
            {
                listener.reachedPushWaitLimit(
                    initialWaitTime,
                    queue.length(),
                    myEventTxCount,
                    myEventRxCount);
            }
            else if (initialWaitTime < 0)
            {
                listener.reachedPushWaitLimit(
                    initialWaitTime,
                    queue.length(),
                    myEventTxCount,
                    myEventRxCount);
            }
        }
        catch (System.Exception)
        {
        }
        return true;
    }

    /**
     * Registers an out of band event handler that is multiplexed
     * across the connection. There can be a maximum of 128
     * out of band event handlers
     * @param id the id of the event you want to receive
     * @param handler the handler to deal with the event
     */
    public void registerOOBHandler(int id, fOutOfBandEventHandler handler) {
        // Ids range from 0 to 127. A negative id is not checked here and would fail on the array
        // access.
        if (id >= 128) {
            throw new System.Exception("OOB Handler id exceeded limit");
        }
        if (myOOBHandlers == null) {
            myOOBHandlers = new fOutOfBandEventHandler[128];
        }
        if (myOOBHandlers[id] != null) {
            throw new System.Exception("OOB handler already registered for " + id);
        }
        // An id cannot serve both as an out-of-band handler and as a normal event type in the
        // factory.
        if (myFactory.getEvent(id) != null) {
            throw new System.Exception("OOB ID allocated to event stream and can not be used");
        }
        myOOBHandlers[id] = handler;
    }
    
    public void initialiseMultipexedDriver(com.lanritro.foundation.drivers.fMultiplexManager manager)
    {
        if (myDriver is com.lanritro.foundation.drivers.fMultiplexDriver) 
        {
            return;
        }

        try
        {
            bool lockTaken = false;
            fEventOutputStream obj = null;

            try
            {
                // Holding the eventOut monitor stops other writes while the link is switched.
                // pauseWrites marks the switch for other code.
                System.Threading.Monitor.Enter(obj = eventOut, ref lockTaken);

                pauseWrites = true;
                // This sends the 120 marker on the old stream, then waits up to 100 s for a pulse
                // on eventOut before continuing regardless.
                eventOut.writeInt(120);
                eventOut.flush();
                System.Threading.Monitor.Wait(eventOut, 100 * 1000);
                if (manager == null) {
                    manager = new com.lanritro.foundation.drivers.fMultiplexManager(myDriver);
                }
                myDriver = manager.create(0);
                // The receive buffer limit is carried over to the new input stream. Factory and
                // compression settings are copied from the old streams.
                int rxBufferSize = eventIn.myMaxBufferSize;
                eventOut = new fEventOutputStream(myDriver.getOutputStream(), eventOut.getFactory(), eventOut.isCanCompressBinary());
                eventIn = new fEventInputStream(myDriver.getInputStream(), eventIn.getFactory(), eventIn.isCanCompressBinary());
                eventIn.setMaxBufferSize(rxBufferSize);
                manager.start();
                // This pulse goes to the monitor of the old output stream, which is the one other
                // threads may be waiting on.
                System.Threading.Monitor.Pulse(obj);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(obj);
            }
        }finally
        {
            pauseWrites = false;            
        }
    }

    public override String ToString()
    {
        return getSubject().ToString() +  ", "+getID();
    }

    /* (non-Javadoc)
     * @see com.lanritro.nirvana.base.session.fExternalable#getSize()
     */
    public int getSize()
    {
        // Counts only the id string plus fixed overhead. It does not count the subject that
        // writeExternal also writes.
        return 4+id.Length+1;
    }

    public void actualWrite(fBaseEvent e)
    {
        if (e.isMarked())
        {
            fLogger.println(fLogger.sLog,"Trace> Writing event " + e.GetType());
        }

        // The factory returns the id of the event it wrote. The transmit time and count are
        // updated only after it returns, so a write that throws leaves them unchanged.
        myLastTxEventId = myFactory.write(e, eventOut);
        myLastTxTime = fTimer.getTicks();
        myEventTxCount++;
        if (e.isMarked())
        {
            fLogger.println(fLogger.sLog,"Trace> Wrote event " + e.GetType());
        }
    }

    /**
     * Removes the listener associated with this connection 
     * @see #addConnectionQueueListener(fConnectionQueueListener)
     * @see #setHWM(int)
     * @see #setLWM(int)
     * @see #setAccessWaitLimit(int)
     * @see #setPushWaitLimit(int)
     * 
     */
    public void removeConnectionQueueListener()
    {
        listener = null;
    }

    /**
     * Sets a new high water mark for this connection. When the connections
     * write queue size goes above this value the listener will be notified
     * @param hwm the new high water mark
     * @see #setLWM(int)
     */
    public void setHWM(int hwm)
    {
        queue.setHighWaterMark(hwm);
    }

    /**
     * Sets a new low water mark for this connection. When the connections
     * write queue falls below his mark the listener will be notified and
     * we will allow reaching the HWM again
     * @param lwm the new low water mark
     * @see #setHWM(int)
     */
    public void setLWM(int lwm)
    {
        queue.setLowWaterMark(lwm);
    }

    /**
     * Sets the amount of time in milliseconds that a write can be blocked for
     * by a full queue before the connection is closed
     * @param blockWait the amount of time that writes can be blocked for
     */
    public void setBlockLimit(int p_blockWait)
    {
        myQueueBlockLimit = p_blockWait;
    }

    /**
     * Sets the amount of time that a write can be out of the write buffer
     * before the access time listener is notified
     * @param p_accessWait time in milliseconds before notification
     */
    public void setAccessWaitLimit(int p_accessWait)
    {
        myAccessWaitLimit = p_accessWait;
    }

    /**
     * Sets the amount of time a thread can block for when pushing onto a
     * full write queue before the block connection is notified
     * @param p_pushWait the amount of time in milliseconds
     */
    public void setPushWaitLimit(int p_pushWait)
    {
        myPushWaitLimit = p_pushWait;
    }

    /**
     * Gets the amount of time a thread can block for when pushing onto a
     * full write queue before the block connection is notified
     * @return the amount of time in milliseconds about notification occurs
     */
    public int getPushWaitLimit()
    {
        return myPushWaitLimit;
    }

    /**
     * Gets the amount of time that a write can be out of the write buffer
     * before the access time listener is notified
     * @return time in milliseconds before notification
     */
    public int getAccessWaitLimit()
    {
        return myAccessWaitLimit;
    }

    /**
     * Gets the amount of time in milliseconds that a write can be blocked for
     * by a full queue before the connection is closed
     * @return blockWait the amount of time in milliseconds that writes can be blocked for
     */
    public int getBlockLimit()
    {
        return myQueueBlockLimit;
    }

    public com.lanritro.foundation.drivers.fDriver getDriver() {
        return myDriver;
    }

    public fEventInputStream getInputStream() {
        return eventIn;
    }
}
}
