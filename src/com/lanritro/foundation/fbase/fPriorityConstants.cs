namespace com.lanritro.foundation.fbase
{
	/// <summary>
	/// fPriorityConstants contains  the constant values
	/// used by the Event Priority methods
	/// </summary>
    public abstract class fPriorityConstants
    {
        /// <summary>
        /// Holds constants only and cannot be instantiated. Priorities run 0 to 9 with 4 as the
        /// default. Synchronous data uses the maximum, 9.
        /// </summary>
        private fPriorityConstants()
        {
        }

		/// <summary>
		/// The priority value of Synchronous Data
		/// </summary>
        public const int sSynchronousPriority = 9;


		/// <summary>
		/// The priority value of Default Data
		/// </summary>
        public const int sDefaultPriority = 4;

		/// <summary>
		/// The maximum priority value of Data
		/// </summary>
        public const int sMaxPriority = 9;

		/// <summary>
		/// The minimum priority value of Data
		/// </summary>
        public const int sMinPriority = 0;
    }
}
