/*
 * Keeps a coarse process-wide clock in which a background thread advances a tick count by roughly
 * tickSize milliseconds per wait and caches epoch milliseconds, so callers rarely read the system
 * clock. Every tenth cycle it notifies minute listeners once a minute boundary passes, and it
 * corrects the tick count for drift. All state is reached through the static sMyTimer and
 * myActualTimer, and getTicks recreates both if the thread has stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace com.lanritro.foundation.fbase
{
	public class fTimer
	{
		private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly List<fMinuteListener> myMinuteListeners = new List<fMinuteListener>();
		private static fTimer.fInternalTimer myActualTimer;
		private static bool sIsRunning = false;
		private static fTimer sMyTimer = new fTimer();
		/// <summary>
		/// Milliseconds per wait of the tick thread; it also sets how far myTicks advances each
		/// cycle.
		/// </summary>
		private static long tickSize = 50;
		private long myAdjustment;
		private long myCheckLong;
		private long myLastCheck = 0;
		private long myLastLong;
		private long myLastMilliseconds = 0;

		private fTimer()
		{
			myActualTimer = new fInternalTimer(this);
		}

		public static long getAdjustment()
		{
			return sMyTimer.myAdjustment;
		}

		/// <summary>
		/// Update the internal tick size if the value lies within the allowed range.
		/// </summary>
		public static void setTickDuration(long time)
		{
			// Accepts 6 to 100 inclusive, e.g. 5 is ignored and 100 is used; other values leave
			// the tick size unchanged.
			if (time > 5 && time <= 100)
			{
				tickSize = time;
			}
		}

		/// <summary>
		/// Get the current tick count, restarting the timer if it has stopped
		/// </summary>
		public static long getTicks()
		{
			// sIsRunning turns false when the tick thread ends, and a new fTimer starts a fresh
			// thread and replaces myActualTimer.
			if (!sIsRunning)
			{
				sMyTimer = new fTimer();
			}
			return myActualTimer.getTickCount();
		}

		/// <summary>
		/// Calculate the number of millis for a given tick
		/// </summary>
		public static long convertTickToMillis(long tick)
		{
			// Ticks run at about one per millisecond, e.g. current ticks 10000, cached time
			// 1,000,000 and tick 9800 give 999,800.
			var ticksSince = myActualTimer.myTicks - tick;
			return sMyTimer.myLastMilliseconds - ticksSince;
		}

		/// <summary>
		/// Convert a timestamp into ticks using the timer object
		/// </summary>
		public static long convertMillisToTick(long millis)
		{
			var t = sMyTimer.myLastMilliseconds - millis;
			return myActualTimer.myTicks - t;
		}

		public static long currentTimeMillis()
		{
			// The system clock is read at most once per tick value; later calls within the same
			// tick return the cached time.
			if (sMyTimer.myLastCheck < myActualTimer.myTicks)
			{
				sMyTimer.myLastCheck = myActualTimer.myTicks;
				sMyTimer.myLastMilliseconds = (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
			}
			return sMyTimer.myLastMilliseconds;
		}

		public static long currentLong()
		{
			if (sMyTimer.myCheckLong < myActualTimer.myTicks)
			{
				sMyTimer.myCheckLong = myActualTimer.myTicks;
				// Copies the cached milliseconds without reading the system clock.
				sMyTimer.myLastLong = sMyTimer.myLastMilliseconds;
			}
			return sMyTimer.myLastLong;
		}

		public static void addMinuteListener(fMinuteListener listener)
		{
			myMinuteListeners.Add(listener);
		}

		public static void delMinuteListener(fMinuteListener listener)
		{
			myMinuteListeners.Remove(listener);
		}

		private class fInternalTimer
		{
			public static fTimer.fInternalTimer myInternalTimer;
			public static fTimer myTimer;
			public long myTicks;

			public fInternalTimer(fTimer timer)
			{
				myTicks = 0;
				myTimer = timer;
				myTimer.myLastMilliseconds = (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
				sIsRunning = true;
				myInternalTimer = this;
				var tock = new Thread(tickTock);
				tock.IsBackground = true;
				tock.Start();
			}

			public long getTickCount()
			{
				return myTicks;
			}

			public static void tickTock()
			{
				try
				{
					var lock_ = new Object();
					var last = (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
					var lastAdj = 0L;
					var cnt = 0;
					var lastMin = (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
					// Rounds up to the next minute boundary, e.g. 125,000 ms becomes 180,000.
					lastMin = lastMin - (lastMin % 60000) + 60000;
					while (true)
					{
						try
						{
							lock (lock_)
							{
								// Nothing pulses lock_, so the wait always times out and acts as a
								// sleep of tickSize milliseconds.
								Monitor.Wait(lock_, (int)tickSize);
								myInternalTimer.myTicks += tickSize + myTimer.myAdjustment;
							}
							cnt++;
							myTimer.myLastMilliseconds = (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
							if (cnt == 10)
							{
								cnt = 0;
								if (lastMin < myTimer.myLastMilliseconds)
								{
									// Listeners run on the timer thread and receive the boundary
									// that was passed.
									for (var i = 0; i < myMinuteListeners.Count; i++)
									{
										myMinuteListeners[i].tick(lastMin);
									}
									lastMin = myTimer.myLastMilliseconds - (myTimer.myLastMilliseconds % 60000) + 60000;
								}
								myTimer.myLastCheck = myInternalTimer.myTicks;
								// Real elapsed time minus expected time for ten cycles, e.g.
								// tickSize 50, adjustment 0 and 530 ms elapsed give 30, which is
								// added to myTicks; if 30 repeats on the next check, the
								// adjustment becomes 3, so each cycle then adds 53.
								var newtime = myTimer.myLastMilliseconds - last - ((tickSize + myTimer.myAdjustment) * 10);
								if (newtime > 0 && newtime < 200)
								{
									myInternalTimer.myTicks += newtime;
									if (lastAdj == newtime)
									{
										myTimer.myAdjustment = newtime / 10;
									}
								}
								lastAdj = newtime;
								last = myTimer.myLastMilliseconds;
								cnt = 0;
							}
						}
						catch (ThreadAbortException)
						{
							// A thread abort is rethrown and ends the loop; any other exception is
							// dropped and the loop continues.
							throw;
						}
						catch (Exception)
						{
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					// Marks the timer as stopped so the next getTicks builds a new one.
					sIsRunning = false;
				}
			}
		}
	}
}
