using System;
using com.lanritro.foundation.fbase;
using System.Threading;
namespace com.lanritro.foundation.io
{

    /// <summary>
    /// This class is a task that will attempt to keep the connection alive.
    /// If its inactive for more than the KeepAliveTimer time then it will
    /// write a keep alive event to the connection.
    /// </summary>
    public class fConnectionKeepAlive
    {
        private readonly fConnection myConnection;
        /// <summary>
        /// Default interval shared by every keep-alive instance created afterwards.
        /// </summary>
        public static long sKeepAliveTimer = 60000;
        private long myKeepAliveTimer;
        private readonly Timer timer;
        private long myNextHeartBeat = 0;
        protected long lastEventCount = 0;
        protected int missedKeepAlives = 0;
        // ~ Constructors ================================================================================================


        /// <summary>
        /// Create a new fKeepAlive task and start its timer.
        /// </summary>
        /// <param name="connection">the connection to keep alive.</param> 
        public fConnectionKeepAlive(fConnection connection)
        {
            this.myConnection = connection;

            myKeepAliveTimer = sKeepAliveTimer;
            // An IPC connection uses its own interval of 10 seconds.
            if (myConnection.getDriver().isIPC())
            {
                /*
                 * Reduced timer for IPC connections as the connection.close() doesn't run unless a KeepAlive is triggered
                 * in the local case. Thus a connection can be left open for a minute or more if a client dies.
                 */
                myKeepAliveTimer = 10000;
            }

            // Start the KeepAlive Task
            timer = new Timer(CheckStatus, null, myKeepAliveTimer, myKeepAliveTimer);
            fLogger.println(fLogger.sInformative, "IO : [" + myConnection.id + "] KeepAlive> Scheduling initial keep alive in " + myKeepAliveTimer + " ms");
        }

        public static void setupKeepAliveThreadPool()
        {

        }

        /// <summary>
        /// Get the id of the connection
        /// </summary>
        /// <returns>the ID of the underlying connection</returns>
        public String getID()
        {
            return myConnection.getID();
        }

        /// <summary>
        /// Get the human readable id of the task
        /// </summary>
        /// <returns>String human readable id</returns>
        public String getName()
        {
            return "I/O Keep Alive for " + myConnection.getID();
        }

        /// <summary>
        /// Set the Keep Alive Timer to a new value
        ///
        /// </summary>
        /// <param name="newTime">
        /// long the time in ms
        /// </param>
        public void setKeepAliveTime(long newTime)
        {
            sKeepAliveTimer = newTime;
            myKeepAliveTimer = newTime;
            if (myConnection.getDriver().isIPC())
            {
                myKeepAliveTimer = 10000;
            }
            // Adds 2 seconds to the first due time only. Later ticks use the plain interval.
            timer.Change(myKeepAliveTimer + 2000, myKeepAliveTimer);
        }

        /// <summary>
        /// Return the Keep Alive Timer value in ms.
        /// </summary>
        /// <returns>the Keep Alive Timer value in ms</returns>
        public long getKeepAliveTime()
        {
            return myKeepAliveTimer;

        }

        /// <summary>
        /// Get the current state of the receiving thread, this will check to
        /// make sure that if we are receiving events from the server what our
        /// keep alive setting tells us
        /// </summary>
        /// <returns>boolean false if we are not receiving anything from the server otherwise true</returns>

        public bool stillReceivingEvents()
        {
            if ((myConnection.getEventRxCount() == lastEventCount) && (myNextHeartBeat != 0))
            {
                missedKeepAlives++;

                if (missedKeepAlives >= fConnectionSettings.sPermittedMissedKeepAlives)
                {
                    return false;
                }
                lastEventCount = myConnection.getEventRxCount();
            }
            else
            {
                lastEventCount = myConnection.getEventRxCount();
                missedKeepAlives = 0;
            }

            return true;
        }

        /// <summary>
        /// Stop the keep alive timer
        /// </summary>
        public void close()
        {
            timer.Dispose();
        }

        /// <summary>
        /// reSchedule the task to be ran after the described keep alive timer elapses
        /// </summary>
        /// <param name="sentKA">true is we just sent keep alive otherwise false</param>
        public void reSchedule(bool sentKA)
        {
            if (myConnection.isAlive())
            {
                // The first call sets the initial heartbeat; every call re-arms the timer.
                if (myNextHeartBeat == 0)
                {
                    if (myKeepAliveTimer != 0)
                    {
                        myNextHeartBeat = myKeepAliveTimer;
                    }
                    else
                    {
                        // A zero interval falls back to 60 seconds for the first heartbeat.
                        myNextHeartBeat = 60000;
                    }
                }
                timer.Change(myNextHeartBeat, myKeepAliveTimer);

                if (sentKA)
                {
                    fLogger.println(fLogger.sSuccess, "IO : [" + myConnection.id + "] KeepAlive> Scheduling keep alive in " + myNextHeartBeat + " ms");
                }

                if (sentKA)
                {
                    fLogger.println(fLogger.sInformative, "IO : [" + myConnection.id + "] KeepAlive> Scheduling keep alive in " + myKeepAliveTimer + " ms");
                }

            }
            else
            {
                fLogger.println(fLogger.sInformative, "IO : [" + myConnection.id + "] KeepAlive> Terminating KeepAlive task connection has been closed");
                // Connection has been closed - stop task running
                close();
            }
        }

        /// <summary>
        /// Closes the connection when nothing has been received for the permitted misses times the
        /// interval, plus 5 seconds of grace. For example, with 3 misses and 60000 ms, a silence of
        /// 185 seconds closes it, while 180 seconds only shortens the next heartbeat to 5 seconds.
        /// </summary>
        private bool checkStillReceivingEvents()
        {
            // Zero or a negative value disables the silence check entirely.
            if (fConnectionSettings.sPermittedMissedKeepAlives <= 0)
            {
                // PermittedMissedKeepAlives is off - we don't care here
                return true;
            }

            long currentTicks = fTimer.getTicks();


            // We only care about allowing a bit of extra drift at the end of the KeepAlive
            long drift = (currentTicks - myConnection.myLastRxTime) + 1000;

            long timeFrame = fConnectionSettings.sPermittedMissedKeepAlives * myKeepAliveTimer;

            if (drift >= timeFrame)
            {
                if (drift >= (timeFrame + 5000))
                {
                    // We been turned off at source - terminate connection
                    fLogger.println(fLogger.sWarning, "IO : [" + myConnection.id + "] KeepAlive> Still not received any events from the server after allowing time for drift. Closing connection.");
                    myConnection.close();
                    return false;
                }
                else
                {
                    // Server has stopped sending events - but we are still being
                    // actively being told that the server is alive
                    fLogger.println(fLogger.sWarning, "IO : [" + myConnection.id + "] KeepAlive> No longer receiving any events from the server checking again in 5000ms");
                    myNextHeartBeat = 5000;
                }
            }

            return true;
        }

        /// <summary>
        /// Timer callback. It sends a keep-alive when the queue is idle, or when a write has not
        /// progressed for a full interval and nothing has arrived meanwhile.
        /// </summary>
        private void CheckStatus(Object state)
        {
            // After close the timer can still fire once, so a dead connection is ignored here.
            if (!myConnection.isAlive())
            {
                return;
            }
            if ((myConnection.getQueueSize() == 0 && !myConnection.inWrite)
                || (myConnection.inWrite && myConnection.inWriteLastEventRXCount == myConnection.getEventRxCount() && myConnection.inWriteTime >= myKeepAliveTimer))
            {
                // If connection queue is empty (or the write is stuck) we will send a keep alive

                long currentTicks = fTimer.getTicks();

                // Calculate the time has passed since the last keep alive was sent (+1 second for drift)
                long s = (currentTicks - myConnection.myLastTxTime) + 1000;

                bool sentKA = false;

                // if its longer than out keep alive time then we should time out since its a good idea to send a
                // keep alive else we just schedule it again for the remainder of the KeepAlive Interval
                if (s >= myKeepAliveTimer)
                {
                    myNextHeartBeat = myKeepAliveTimer;
                    fLogger.println(fLogger.sSuccess, "IO : [" + myConnection.id + "] KeepAlive> Sending keep alive packet");
                    fBaseEvent keepAlive = myConnection.myFactory.getKeepAlive(myConnection);

                    try
                    {
                        // Send failures are swallowed so that rescheduling and the silence check
                        // below still run.
                        myConnection.write(keepAlive);
                    }
                    catch (Exception)
                    {
                        // Ignore exception - Make sure that we reschedule properly
                    }
                    sentKA = true;
                }
                else
                {
                    // Re-schedule the task to be run at KeepAlive timer value
                    s = myKeepAliveTimer - s;
                    if (s < 0)
                    {
                        myNextHeartBeat = 1000;
                    }
                    else
                    {
                        // Waits of 120 seconds or more leave myNextHeartBeat unchanged.
                        if (s < 120000)
                        {
                            myNextHeartBeat = s;
                        }
                        else
                        {
                            s = 120000;
                        }
                    }

                }
                reSchedule(sentKA);
            }
            else
            {
                myNextHeartBeat = myKeepAliveTimer;
                fLogger.println(fLogger.sInformative, "IO : [" + myConnection.id + "] KeepAlive> Not required, setting next heart beat time to be " + myNextHeartBeat + " ms");
                reSchedule(false);
            }

            // Runs on every live tick, whether or not a keep-alive was sent.
            checkStillReceivingEvents();
        }
    }
}
