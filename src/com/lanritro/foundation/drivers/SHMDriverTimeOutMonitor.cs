/*
 * Keeps one process-wide list of shared-memory drivers and, once a second, closes each listed
 * driver whose hasTimedOut reports true. Drivers join and leave through add and remove on the
 * single instance from getInstance.
 */
using System.Collections.Generic;
using System.Threading;
using com.lanritro.foundation.fbase;
namespace com.lanritro.foundation.drivers
{
    /// <summary>
    /// Watches the shared-memory drivers and closes each one whose input has timed out.
    /// </summary>
    internal class SHMDriverTimeOutMonitor
    {
        private static readonly SHMDriverTimeOutMonitor sInstance = new SHMDriverTimeOutMonitor();
        private readonly List<fSHMDriver> myDrivers = new List<fSHMDriver>();
        private readonly Timer myTimer;

        private SHMDriverTimeOutMonitor()
        {
            // The first check runs 1000 ms after the instance is made, then every 1000 ms on a
            // timer thread.
            myTimer = new Timer(check, null, 1000, 1000);
        }

        public static SHMDriverTimeOutMonitor getInstance()
        {
            return sInstance;
        }

        public void add(fSHMDriver driver)
        {
            lock (myDrivers)
            {
                myDrivers.Add(driver);
            }
        }

        public void remove(fSHMDriver driver)
        {
            lock (myDrivers)
            {
                myDrivers.Remove(driver);
            }
        }

        private void check(object state)
        {
            List<fSHMDriver> timedOut;
            lock (myDrivers)
            {
                // Timed-out drivers are collected under the lock and closed after it, so add and
                // remove never wait on a slow close.
                timedOut = myDrivers.FindAll(d => d.hasTimedOut());
            }
            foreach (fSHMDriver driver in timedOut)
            {
                fLogger.println(fLogger.WARNING, "SHM> Driver " + driver.getId() + " timed out, closing");
                // A failing close is logged, and the loop goes on to the next driver.
                try
                {
                    driver.close();
                }
                catch (System.Exception e)
                {
                    fLogger.println(fLogger.WARNING, e);
                }
            }
        }
    }
}
