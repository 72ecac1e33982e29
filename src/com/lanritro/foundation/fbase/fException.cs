/*
 * Exception base that only passes its message to System.Exception.
 */
using System;

namespace com.lanritro.foundation.fbase
{
	public class fException:System.Exception
	{
        public fException(System.String msg):base(msg)
        {
        }
	}
}
