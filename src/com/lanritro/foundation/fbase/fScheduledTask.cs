namespace com.lanritro.foundation.fbase
{

    using System;
    using System.Threading;


    /// <summary>
    /// I am responsible for managing recurring scheduled tasks.  After every
    /// run of the task, there is a delay before the task is launched again. This
    /// delay is provided by the scheduler and can be dynamically changed after every
    /// execution.
    /// </summary>
    public abstract class fScheduledTask
    {
        private Timer timer;
        private long myTime;

        /// <summary>
        /// Default task constructor.
        /// </summary>
        public fScheduledTask()
        {
        }

        /// <summary>
        /// Set up the schedule.  The method that makes the call to this object has to
        /// be a synchronized one, to preserev thread safety.
        /// </summary>
        public void setup(long time)
        {
            this.myTime = time;
            // The first run comes one period after setup, and then the task repeats at the same
            // interval.
            timer = new Timer(new TimerCallback(CheckStatus), null, myTime, myTime);
        }

        private void CheckStatus(Object state)
        {

            execute();
            long time = reSchedule();
            // A return of -1 leaves the timer as it is; any other value becomes the new delay
            // and period of the timer.
            if (time != -1)
            {
                timer.Change(time, time);
            }
           
        }

        public abstract void execute();
        public abstract long reSchedule();
    }

}
