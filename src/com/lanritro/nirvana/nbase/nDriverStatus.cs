/*
 * Carries a driver's configuration, a status code and an error message, written as config, status
 * int, then message, the order readExternal reads them back.
 */
namespace com.lanritro.nirvana.nbase
{
	/// <summary> A data structure that provides information about the current status of
	/// a driver
	/// 
	/// </summary>
	
    using System;
    using com.lanritro.foundation.drivers.configuration;
    using com.lanritro.foundation.fbase;
    using com.lanritro.foundation.io;

    public class nDriverStatus:fExternalable
	{
		/// <summary>
		/// setStatus accepts any int; these four codes are the named states, and a status built
		/// from a configuration starts at s_stopped.
		/// </summary>
		public const int s_stopped = 0;
		public const int s_started = 1;
		public const int s_paused = 2;
        public const int s_error = 3;

		private fDriverConfig myConfig;
		private int myStatus;
		private string myErrMsg;
		
		/// <summary>
		/// Leaves every field unset; readExternal fills them.
		/// </summary>
		public nDriverStatus()
		{


		}
		
		public nDriverStatus(fDriverConfig cfg)
		{
			myConfig = cfg;
			myStatus = s_stopped;
			myErrMsg = "";
		}
		
		public virtual int getStatus()
		{
			return myStatus;
		}
		
		public virtual void  setStatus(int status)
		{
			myStatus = status;
		}
		
		public virtual fDriverConfig getConfig()
		{
			return myConfig;
		}
		
		public virtual string getErrorMessage()
		{
			return myErrMsg;
		}
		
		public virtual void  setErrorMessage(string msg)
		{
			myErrMsg = msg;
		}
		
		/// <summary>
		/// The long overloads always answer false; only the Object overloads compare anything.
		/// </summary>
		public virtual bool lessThan(long aLong)
		{
			return false;
		}
		
		public bool Equals(long aLong)
		{
			return false;
		}

        /// <summary>
        /// A string is compared with the configuration directly, another nDriverStatus by its
        /// configuration; any other type gives false.
        /// </summary>
        public virtual bool lessThan(Object item)
		{
			if (item is string)
			{
				return myConfig.lessThan(item);
			}
			return (item is nDriverStatus) && myConfig.lessThan(((nDriverStatus)item).getConfig());
		}

        public override bool Equals(Object item)
		{
			if (item is string)
			{
				return myConfig.Equals(item);
			}
			return (item is nDriverStatus) && myConfig.Equals(((nDriverStatus)item).getConfig());
		}

        public virtual void writeExternal(com.lanritro.foundation.io.fEventOutputStream eos)
		{
			fStreamHelper.write(myConfig, eos);
			eos.writeInt(myStatus);
			eos.writeString(myErrMsg);
		}

        public virtual void readExternal(com.lanritro.foundation.io.fEventInputStream eis)
		{
			myConfig = fStreamHelper.read(eis);
			myStatus = eis.readInt();
			myErrMsg = eis.readString();
		}
	}
}
