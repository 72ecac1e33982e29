using System;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Container for Event Conflation Constants
	/// </summary>

	public class nConflationAttributes
	{
		
		/// <summary> Possible conflation action of drop</summary>
		public const int sDropEvents = 0;
		/// <summary>  Possible conflation action of merge</summary>
		public const int sMergeEvents = 1;

		/// <summary>
		/// The actions under the names the data groups compare getAction with.
		/// </summary>
		public static class nAction
		{
			public const int DROP = sDropEvents;
			public const int MERGE = sMergeEvents;
		}
		/// <summary>
		/// Action is always 0 (drop) or 1 (merge); the constructor and setAction enforce this, but
		/// the interval is never range-checked.
		/// </summary>
		private int myAction;	private long myInterval;	/// <summary>
		/// Creates a new conflation attributes object (MERGE)
		/// </summary>
		/// <param name="interval">The time interval of event conflation (ms)</param>
		public nConflationAttributes(long interval)
		{
			myInterval = interval;
			myAction = sMergeEvents;
		}
		/// <summary>
		/// Creates a new conflation attributes object
		/// </summary>
		/// <param name="action">Action (drop or merge)</param>
		/// <param name="interval">The time interval of event conflation (ms)</param>
		public nConflationAttributes(int action, long interval)
		{
			if (action != sDropEvents && action != sMergeEvents)
			{
				throw new nIllegalArgumentException("Conflation action must be either drop or merge");
			}
			myInterval = interval;
			myAction = action;
		}
		/// <summary>
		/// Returns the conflation action
		/// </summary>
		/// <returns>(drop or merge) </returns>
		public virtual int getAction()
		{
			return myAction;
		}
		/// <summary>
		/// Returns the conslation interval
		/// </summary>
		/// <returns>The conslation interval</returns>
		public virtual long getInterval()
		{
			return myInterval;
		}

        /// <summary>
        /// Set the action for the conflation.
        /// </summary>
        /// <param name="action">The action to set the value to.</param>
        protected internal virtual void setAction(int action)
        {
            if (action != sDropEvents && action != sMergeEvents)
            {
                throw new nIllegalArgumentException("Conflation action must be either drop or merge");
            }
            myAction = action;
        }

        /// <summary>
        /// Set the interval.
        /// </summary>
        /// <param name="interval">The interval to set the value to.</param>
        protected internal virtual void setInterval(long interval)
        {
            this.myInterval = interval;
        }

	}
}
